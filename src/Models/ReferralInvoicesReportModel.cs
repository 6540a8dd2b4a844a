/*
 * Holds one referral invoice, with branch, customer and referral identifiers, a nullable bill
 * total and the payment method as text.
 */
namespace GalvoLin.Models;

public class ReferralInvoicesReportModel
{
    public string branchCode { get; set; }
    public string branchName { get; set; }
    public string customer { get; set; }
    public string customerTel { get; set; }
    public string cusId { get; set; }
    /// <summary>
    /// The id property is spelled referalOrCorpId while the name property uses referral, and
    /// CorporateReportModel uses the same two spellings.
    /// </summary>
    public string referalOrCorpId { get; set; }
    public string referralOrCorpName { get; set; }
    public string id { get; set; }
    public string date { get; set; }
    public double? totalBill { get; set; }
    public string paymentMethod { get; set; }
    public string timeEntrance { get; set; }
}
