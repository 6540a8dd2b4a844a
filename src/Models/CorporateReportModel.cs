/*
 * Combines customer, branch, item and tax details in settable properties. Besides its flat fields
 * it carries two lists from the invoice model namespace, corporateMeta and invoiceTaxes. Both
 * lists have no initializer, so they stay null until assigned.
 */
using System.Collections.Generic;
using GalvoLin.Models.Core.InvoiceModel;

namespace GalvoLin.Models;

/// <summary>
/// One corporate invoice line.
/// </summary>
public class CorporateReportModel
{
    public string accountType { get; set; }
    public string branchCode { get; set; }
    public string branchName { get; set; }
    public string corpEmp { get; set; }
    /// <summary>
    /// corpPo is the only property annotated as nullable, but the other strings have no initializer
    /// either, so they can also be null at run time.
    /// </summary>
    public string? corpPo { get; set; }
    public string corpReq { get; set; }
    public List<CorporateMeta> corporateMeta { get; set; }
    public string cusId { get; set; }
    public string customer { get; set; }
    public string customerTel { get; set; }
    public string date { get; set; }
    public string id { get; set; }
    public double? itemDetailCharges { get; set; }
    public double? taxAmountPrice { get; set; }
    public double? totalPaid { get; set; }
    public string itemId { get; set; }
    public string itemName { get; set; }
    public int? itemQty { get; set; }
    public double? price { get; set; }
    public string status { get; set; }
    public double? itemTotal { get; set; }
    public string referalOrCorpId { get; set; }
    public string referralOrCorpName { get; set; }
    public string serviceName { get; set; }
    public string timeEntrance { get; set; }
    public string taxCode { get; set; }
    public List<InvoiceTax> invoiceTaxes { get; set; }
    /// <summary>
    /// tax1 and tax2 are strings held alongside the invoiceTaxes list and the numeric
    /// taxAmountPrice, so tax data can appear here in more than one form.
    /// </summary>
    public string tax1 { get; set; }
    public string tax2 { get; set; }
    public string address { get; set; }
}
