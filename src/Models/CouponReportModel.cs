/*
 * Holds one coupon or discount row, with branch, customer, employee and invoice identifiers as
 * strings and amounts as nullable doubles.
 */
namespace GalvoLin.Models;

public class CouponReportModel
{
    public string branchCode { get; set; }
    public string branchName { get; set; }
    public string cusId { get; set; }
    public string customer { get; set; }
    public string customerTel { get; set; }
    public string date { get; set; }
    public double? discount { get; set; }
    public string discountId { get; set; }
    public string discountMethod { get; set; }
    public string discountName { get; set; }
    public string employeeName { get; set; }
    public string employeeId { get; set; }
    public string id { get; set; }
    public string timeEntrance { get; set; }
    public double? totalBill { get; set; }
    /// <summary>
    /// totalQty and totalInvoice are nullable integers, unlike the money values, so the counts stay
    /// whole numbers.
    /// </summary>
    public int? totalQty { get; set; }
    public int? totalInvoice { get; set; }
}
