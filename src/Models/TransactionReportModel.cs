/*
 * Holds one transaction row: customer and employee identifiers, status and payment type as text,
 * and the balance as a nullable double.
 */
namespace GalvoLin.Models;

public class TransactionReportModel
{
    public int? Ctr { get; set; }
    public string Customer { get; set; }
    public string CusId { get; set; }
    public string Id { get; set; }
    public double? TotalBalance { get; set; }
    public string Status { get; set; }
    public string Date { get; set; }
    public string TimeEntrance { get; set; }
    public string DueDate { get; set; }
    public string EmployeeId { get; set; }
    public string EmployeeName { get; set; }
    public string PaymentType { get; set; }
}
