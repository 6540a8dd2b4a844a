/*
 * Holds a bill total for each branch and corporate account; TotalBill is nullable, so a missing
 * total stays null.
 */
namespace GalvoLin.Models;

public class CustomerCorporateReportModel
{
    public double? TotalBill { get; set; }
    public string BranchName { get; set; }
    public string BranchCode { get; set; }
    public string CorporateId { get; set; }
    public string CorporateName { get; set; }
    public string AccountType { get; set; }
}
