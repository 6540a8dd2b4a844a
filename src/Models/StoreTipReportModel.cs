/*
 * Holds tip figures for each store: invoice counts as nullable longs, and the tip amount and
 * average as nullable doubles.
 */
namespace GalvoLin.Models;

public class StoreTipReportModel
{
    public long? NoInv { get; set; }
    public long? TipsNoInv { get; set; }
    public double? TipAmount { get; set; }
    public double? AvgTip { get; set; }
    public string StoreId { get; set; }
    public string StoreName { get; set; }
}
