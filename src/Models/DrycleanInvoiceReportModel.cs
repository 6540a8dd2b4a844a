/*
 * Holds one dry-cleaning invoice item row, with branch, customer and item identifiers, a nullable
 * quantity and nullable charges.
 */
namespace GalvoLin.Models;

public class DrycleanInvoiceReportModel
{
    public string branchCode { get; set; }
    public string branchName { get; set; }
    public string id { get; set; }
    public string customer { get; set; }
    public string cusId { get; set; }
    public string sector { get; set; }
    public string itemName { get; set; }
    public string itemId { get; set; }
    public int? itemQty { get; set; }
    public double? itemDetailCharges { get; set; }
    public double? price { get; set; }
    public string date { get; set; }
    public string timeEntrance { get; set; }
    /// <summary>
    /// gross is a string, unlike price and itemDetailCharges, so it must be parsed before any
    /// arithmetic.
    /// </summary>
    public string gross { get; set; }
}
