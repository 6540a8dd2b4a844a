/*
 * Holds two separate lists for a chart: string labels and double values.
 */
using System.Collections.Generic;

namespace GalvoLin.Models;

public class SalesSummaryReportModel
{
    public List<string> xaxis { get; set; }
    public List<double> yaxis { get; set; }
}
