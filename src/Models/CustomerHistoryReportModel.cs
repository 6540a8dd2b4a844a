/*
 * Holds one line of a customer's history, with invoice, item, branch and employee identifiers and
 * with date and time as separate strings.
 */
namespace GalvoLin.Models;

public class CustomerHistoryReportModel
{
    public string BranchId { get; set; }
    public string BranchName { get; set; }
    public string Date { get; set; }
    public string EmployeeId { get; set; }
    public string EmployeeName { get; set; }
    public string Id { get; set; }
    public string InvoiceId { get; set; }
    public string ItemId { get; set; }
    public string ItemName { get; set; }
    /// <summary>
    /// Qty is a nullable double, so fractional quantities are allowed.
    /// </summary>
    public double? Qty { get; set; }
    public string Status { get; set; }
    public string Time { get; set; }
    public double? TotalBill { get; set; }
}
