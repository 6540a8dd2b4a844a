/*
 * Copies a buyback receipt model into a Couchbase Lite mutable document, one fixed snake_case key
 * per property, so the caller can store it. The single extension method writes scalar fields with
 * SetString, SetDouble or SetInt. It collapses null numeric values to zero and turns null
 * collections into empty arrays before converting them with ToMutableArray. It changes the
 * document it is given and returns that same instance. Keys it does not write keep their earlier
 * values, and nothing is saved here, so the caller still has to store the returned document.
 */
using Couchbase.Lite;
using GalvoLin.Modules;
using System;
using System.Linq;

namespace GalvoLin;
public static class BuyBackReceiptModelExtensions
{
    /// <summary>
    /// Both instance and d must be non-null, because every line dereferences them. Calling this
    /// again on a document loaded earlier overwrites each written key with the model's current
    /// value.
    /// </summary>
    public static MutableDocument ToDocument(this Models.Core.VoidReceiptModel.BuybackReceiptModel instance,
        MutableDocument d)
    {
        // Code that reads these documents back must use exactly these key spellings. This mapping
        // writes inv_id and time, while the redo and refund mappings write invoice_id and
        // time_entrance.
        d.SetString("id", instance.Id);
        d.SetString("inv_id", instance.InvId);
        d.SetString("allowed_needle", instance.AllowedNeedle);
        d.SetString("allowed_coupon", instance.AllowedCoupon);
        d.SetString("allowed_full_bill", instance.AllowedFullBill);
        d.SetString("date", instance.Date);
        d.SetString("time", instance.Time);
        d.SetString("due_date", instance.DueDate);
        d.SetString("due_time", instance.DueTime);
        d.SetString("inv_employee_id", instance.InvEmployeeId);
        d.SetString("inv_employee_name", instance.InvEmployeeName);
        d.SetString("canada_exempt", instance.CanadaExempt);
        d.SetString("province_exempt", instance.ProvinceExempt);
        d.SetString("exempt1", instance.Exempt1);
        d.SetString("exempt2", instance.Exempt2);
        // A null Discount is stored as 0.0, so a reader cannot tell a missing discount from a real
        // zero: Discount = null and Discount = 0 both write discount = 0.
        d.SetDouble("discount", instance.Discount ?? default(double));
        d.SetString("discount_name", instance.DiscountName);
        d.SetString("discount_method", instance.DiscountMethod);
        d.SetString("discount_id", instance.DiscountId);
        d.SetString("customer", instance.Customer);
        d.SetString("customer_tel", instance.CustomerTel);
        d.SetString("customer_email", instance.CustomerEmail);
        d.SetString("telephone", instance.Telephone);
        d.SetString("tax_no", instance.TaxNo);
        d.SetString("address", instance.Address);
        d.SetString("postal_code", instance.PostalCode);
        d.SetString("rating_desc", instance.RatingDesc);
        d.SetString("rating_link", instance.RatingLink);
        // Needle counts are stored as doubles, so a null count becomes 0.0 here.
        d.SetDouble("customer_needles", instance.CustomerNeedles ?? default(double));
        d.SetDouble("current_needles", instance.CurrentNeedles ?? default(double));
        d.SetDouble("sub_total", instance.SubTotal ?? default(double));
        d.SetString("price_list_id", instance.PriceListId);
        d.SetString("account_type", instance.AccountType);
        d.SetString("referal_or_corp", instance.ReferalOrCorp);
        d.SetString("referal_or_corp_id", instance.ReferalOrCorpId);
        d.SetString("referral_or_corp_name", instance.ReferralOrCorpName);
        d.SetString("corp_emp", instance.CorpEmp);
        d.SetString("corp_po", instance.CorpPo);
        d.SetString("corp_req", instance.CorpReq);
        d.SetString("inv_status", instance.InvStatus);
        d.SetString("inv_partial_status", instance.InvPartialStatus);
        // reason and description_hq appear only in this buyback mapping; the redo and refund
        // mappings write a single description key instead.
        d.SetString("reason", instance.Reason);
        d.SetString("description_hq", instance.DescriptionHq);
        d.SetDouble("total_inv_bill", instance.TotalInvBill ?? default(double));
        d.SetDouble("total_inv_paid", instance.TotalInvPaid ?? default(double));
        d.SetDouble("total_after_disc", instance.TotalAfterDisc ?? default(double));
        d.SetDouble("total_needle", instance.TotalNeedle ?? default(double));
        d.SetDouble("total_bill", instance.TotalBill ?? default(double));
        d.SetDouble("total_paid", instance.TotalPaid ?? default(double));
        d.SetDouble("total_tax", instance.TotalTax ?? default(double));
        d.SetDouble("total_change", instance.TotalChange ?? default(double));
        d.SetDouble("total_discount", instance.TotalDiscount ?? default(double));
        d.SetDouble("total_express", instance.TotalExpress ?? default(double));
        d.SetDouble("total_round", instance.TotalRound ?? default(double));
        d.SetDouble("total_tendered", instance.TotalTendered ?? default(double));
        d.SetString("tax_code", instance.TaxCode);
        d.SetString("store_id", instance.StoreId);
        d.SetString("branch_name", instance.BranchName);
        d.SetString("employee_id", instance.EmployeeId);
        d.SetString("employee_name", instance.EmployeeName);
        // The customer key is customer_id here but cus_id in the redo and refund mappings, so
        // queries across receipt kinds must check both.
        d.SetString("customer_id", instance.CustomerId);
        d.SetString("customer_name", instance.CustomerName);
        d.SetString("manager_who_approved", instance.ManagerWhoApproved);
        d.SetString("payment_method", instance.PaymentMethod);
        // Counts go through SetInt rather than SetDouble: TotalQty = null writes total_qty = 0,
        // and TotalQty = 4 writes 4.
        d.SetInt("total_items", instance.TotalItems ?? default(int));
        d.SetInt("total_qty", instance.TotalQty ?? default(int));
        // This run of cheque, payout, garment, mail and approval fields is written only by the
        // buyback mapping.
        d.SetString("cheque_need_customer", instance.ChequeNeedCustomer);
        d.SetString("payout_in_store", instance.PayoutInStore);
        d.SetDouble("total_of_garments", instance.TotalOfGarments ?? default(double));
        d.SetString("refund_alteration_cus", instance.RefundAlterationCus);
        d.SetDouble("fill_in_price", instance.FillInPrice ?? default(double));
        d.SetDouble("total_to_paid", instance.TotalToPaid ?? default(double));
        d.SetString("garment_description", instance.GarmentDescription);
        d.SetString("receipt_in_mail", instance.ReceiptInMail);
        d.SetString("garment_in_mail", instance.GarmentInMail);
        d.SetString("fit_expert_name", instance.FitExpertName);
        d.SetString("sew_expert_name", instance.SewExpertName);
        d.SetString("associate_responsible", instance.AssociateResponsible);
        d.SetString("admin_approve", instance.AdminApprove);
        d.SetString("cheque_no", instance.ChequeNo);
        d.SetString("responsible", instance.Responsible);
        // Each collection falls back to an empty sequence of its element type, so these six keys
        // always receive an array, which is empty when the model's list is null. Buyback lines use
        // the same element type that the other mappings store under refund_items_list.
        d.SetArray("buyback_items", (instance.BuybackItems ?? Enumerable.Empty<Models.Core.VoidReceiptModel.RefundItemsList>()).ToMutableArray());
        d.SetArray("invoice_payment", (instance.InvoicePayment ?? Enumerable.Empty<Models.Core.VoidReceiptModel.RefundPayment>()).ToMutableArray());
        d.SetArray("invoice_taxes", (instance.InvoiceTaxes ?? Enumerable.Empty<Models.Core.VoidReceiptModel.InvoiceTax>()).ToMutableArray());
        d.SetArray("corporate_meta", (instance.CorporateMeta ?? Enumerable.Empty<Models.Core.VoidReceiptModel.CorporateMeta>()).ToMutableArray());
        d.SetArray("active_statements", (instance.ActiveStatements ?? Enumerable.Empty<Models.Core.VoidReceiptModel.ActiveStatement>()).ToMutableArray());
        // The waiver elements come from the InvoiceModel namespace, while the other five
        // collections use VoidReceiptModel types.
        d.SetArray("invoice_wavier", (instance.InvoiceWavier ?? Enumerable.Empty<Models.Core.InvoiceModel.InvoiceWavier>()).ToMutableArray());
        // type is copied from the model, not set to a constant, so the stored value is whatever
        // the model's Type holds.
        d.SetString("type", instance.Type);
        // The method returns the same document it was given, not a copy, so the result can be
        // passed straight to a save.
        return d;
    }
}
