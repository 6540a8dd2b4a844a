/*
 * Holds one service line of staff production detail: branch, customer and employee identifiers;
 * created, due, start and completed dates and times as separate strings; and a nullable quantity
 * and bill.
 */
namespace GalvoLin.Models;

public class StaffDetailedProductionReportModel
{
    public string branchCode { get; set; }
    public string branchName { get; set; }
    public string dueDate { get; set; }
    public string dueTime { get; set; }
    public string date { get; set; }
    public string timeEntrance { get; set; }
    public string customer { get; set; }
    public string employeeId { get; set; }
    public string employeeName { get; set; }
    public string id { get; set; }
    public string serviceName { get; set; }
    public string serviceType { get; set; }
    public double? qty { get; set; }
    public double? totalBill { get; set; }
    public string workingStatus { get; set; }
    public string completedDate { get; set; }
    public string completedTime { get; set; }
    public string startDate { get; set; }
    public string startTime { get; set; }
    /// <summary>
    /// createdEmpId, employeeId and workingEmployee are three separate employee fields, and this
    /// class does not relate them to one another.
    /// </summary>
    public string createdEmpId { get; set; }
    public string workingEmployee { get; set; }
    public string en { get; set; }
    public string ef { get; set; }
}
