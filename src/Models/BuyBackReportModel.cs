/*
 * Holds one buy-back record for a report as plain settable properties with no behaviour.
 */
namespace GalvoLin.Models;

public class BuyBackReportModel
{
    /// <summary>
    /// Ctr is the only numeric property in the class, and it is nullable.
    /// </summary>
    public int? Ctr { get; set; }
    public string Id { get; set; }
    public string InvId { get; set; }
    public string Date { get; set; }
    public string Time { get; set; }
    public string StoreId { get; set; }
    public string BranchName { get; set; }
    public string Customer { get; set; }
    public string CustomerId { get; set; }
    public string EmployeeId { get; set; }
    public string EmployeeName { get; set; }
    public string Address { get; set; }
    public string ChequeNeedCustomer { get; set; }
    public string PayoutInStore { get; set; }
    public string TotalOfGarments { get; set; }
    public string RefundAlterationCus { get; set; }
    public string FillInPrice { get; set; }
    /// <summary>
    /// Amount-like fields such as TotalOfGarments, FillInPrice and TotalToPaid are strings, so they
    /// must be parsed before arithmetic, and they sort as text otherwise.
    /// </summary>
    public string TotalToPaid { get; set; }
    public string Reason { get; set; }
    public string GarmentDescription { get; set; }
    /// <summary>
    /// The mail and approval fields are strings rather than booleans, so their accepted values are
    /// set by whatever fills them.
    /// </summary>
    public string ReceiptInMail { get; set; }
    public string GarmentInMail { get; set; }
    public string FitExpertName { get; set; }
    public string SewExpertName { get; set; }
    public string AssociateResponsible { get; set; }
    public string AdminApprove { get; set; }
    public string Responsible { get; set; }
    public string DryCleaner { get; set; }
}
