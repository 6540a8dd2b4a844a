/*
 * Holds one item row for a store listing, with branch, employee, customer and due-date details as
 * strings.
 */
namespace GalvoLin.Models;

/// <summary>
/// Both itemQty and qty are kept because the source sends both.
/// </summary>
public class StoreItemsReportModel
{
    public string branchCode { get; set; }
    public string branchName { get; set; }
    public string employeeId { get; set; }
    public string employeeName { get; set; }
    public string cusId { get; set; }
    public string customer { get; set; }
    public string customerTel { get; set; }
    public string dueDate { get; set; }
    public string dueTime { get; set; }
    public string id { get; set; }
    public string itemName { get; set; }
    /// <summary>
    /// Both counts are nullable, so either one may be null while the other carries a value.
    /// </summary>
    public int? itemQty { get; set; }
    public int? qty { get; set; }
    public string timeEntrance { get; set; }
    public string date { get; set; }
}
