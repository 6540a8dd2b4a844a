/*
 * Holds one refund row with store, invoice, customer and employee identifiers, nullable bill and
 * paid totals, and a nullable item count.
 */
namespace GalvoLin.Models;

public class RefundReportModel
{
    /// <summary>
    /// ctr is lower case here while RedoReportModel uses Ctr, so name-based mapping differs between
    /// the two.
    /// </summary>
    public int? ctr { get; set; }
    public string StoreId { get; set; }
    public string BranchName { get; set; }
    public string Date { get; set; }
    public string TimeEntrance { get; set; }
    public string InvoiceId { get; set; }
    public string CusId { get; set; }
    public string CustomerName { get; set; }
    public string EmployeeId { get; set; }
    public string EmployeeName { get; set; }
    public double? TotalBill { get; set; }
    public double? TotalPaid { get; set; }
    public int? TotalItems { get; set; }
    public string Description { get; set; }
}
