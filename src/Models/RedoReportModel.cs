/*
 * Holds one redo invoice row: store, customer and employee identifiers, date and time strings,
 * nullable totals and an item count.
 */
namespace GalvoLin.Models;

public class RedoReportModel
{
    public int? Ctr { get; set; }
    public string StoreId { get; set; }
    public string BranchName { get; set; }
    public string CustomerName { get; set; }
    public string CusId { get; set; }
    /// <summary>
    /// The property is spelled CustomeTel, so anything that maps values by name must use that
    /// spelling.
    /// </summary>
    public string CustomeTel { get; set; }
    public string InvoiceId { get; set; }
    public string EmployeeName { get; set; }
    public string EmployeeId { get; set; }
    public string Date { get; set; }
    public string TimeEntrance { get; set; }
    public double? TotalBill { get; set; }
    public double? TotalPaid { get; set; }
    public string Description { get; set; }
    public int? TotalItems { get; set; }
}
