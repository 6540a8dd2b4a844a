/*
 * Holds one service's totals for a mall and code, with Adj and Total as nullable doubles side by
 * side.
 */
namespace GalvoLin.Models;

public class ServiceSummaryReportModel
{
    public int? Ctr { get; set; }
    public string Mall { get; set; }
    public string Code { get; set; }
    public string Service { get; set; }
    public string ServiceId { get; set; }
    public double? Adj { get; set; }
    public double? Total { get; set; }
}
