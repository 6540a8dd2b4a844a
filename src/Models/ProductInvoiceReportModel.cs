/*
 * Holds one product invoice line, with branch, customer, department, item and service names as
 * strings.
 */
namespace GalvoLin.Models;

public class ProductInvoiceReportModel
{
    public string branchCode { get; set; }
    public string branchName { get; set; }
    public string id { get; set; }
    public string customer { get; set; }
    public string customerTel { get; set; }
    public string cusId { get; set; }
    public string departmentName { get; set; }
    public string itemName { get; set; }
    /// <summary>
    /// itemQty and qty are separate nullable integers, and nothing here keeps them equal.
    /// </summary>
    public int? itemQty { get; set; }
    public int? qty { get; set; }
    public double? price { get; set; }
    public string serviceName { get; set; }
    public string date { get; set; }
    public string timeEntrance { get; set; }
    public double? itemTotal { get; set; }
}
