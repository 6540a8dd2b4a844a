/*
 * Holds one service line for a stock listing, with store, customer and employee identifiers, due
 * date and time, and a nullable quantity and total.
 */
namespace GalvoLin.Models;

public class StockReportModel
{
    public int? ctr { get; set; }
    public string id { get; set; }
    public string code { get; set; }
    public string mall { get; set; }
    public string customer { get; set; }
    public string employeeId { get; set; }
    public string employeeName { get; set; }
    public string customerTel { get; set; }
    public string dueDate { get; set; }
    public string dueTime { get; set; }
    public string cusId { get; set; }
    public string serviceName { get; set; }
    public string serviceType { get; set; }
    public string timeEntrance { get; set; }
    public string date { get; set; }
    public int? serviceQty { get; set; }
    public double? serviceTotal { get; set; }
    /// <summary>
    /// workingStatus and checkStatus are free-form strings; this class enforces no set of allowed
    /// values.
    /// </summary>
    public string workingStatus { get; set; }
    public string checkStatus { get; set; }
}
