/*
 * Holds customer and sales figures for each store. Counts use nullable long and money uses
 * nullable double, so large counts fit and missing values stay null.
 */
namespace GalvoLin.Models;

public class CustomerReportModel
{
    public int? ctr { get; set; }
    public string StoreCode { get; set; }
    public string StoreName { get; set; }
    public double? TotalSales { get; set; }
    public long? TotalInvoices { get; set; }
    public long? OverallCustomer { get; set; }
    public long? OverallCustomerEmail { get; set; }
    public long? NewCustomer { get; set; }
    public double? SalesNewCustomer { get; set; }
    public double? SalesNewCustomerEmail { get; set; }
}
