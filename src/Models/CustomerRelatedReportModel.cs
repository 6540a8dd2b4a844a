/*
 * Holds a bill total for one branch together with its province, region and country names as
 * strings.
 */
namespace GalvoLin.Models;

public class CustomerRelatedReportModel
{
    public double? TotalBill { get; set; }
    public string BranchName { get; set; }
    public string BranchCode { get; set; }
    public string ProvinceName { get; set; }
    public string RegionName { get; set; }
    public string Country { get; set; }
}
