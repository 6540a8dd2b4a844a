/*
 * Holds one employee's tip earning line for a store, with approved hours, store tip and hour
 * totals, and the earning amount as nullable doubles.
 */
namespace GalvoLin.Models;

public class TipReportModel
{
    public string EmployeeId { get; set; }
    public string EmployeeName { get; set; }
    public double? ApproveHrs { get; set; }
    public double? StoreTotalTips { get; set; }
    public string PaymentType { get; set; }
    public double? TotalHourstore { get; set; }
    public string EarningCode { get; set; }
    public string StoreId { get; set; }
    public string StoreName { get; set; }
    public double? EarningAmount { get; set; }
}
