/*
 * Copies a void receipt model onto a Couchbase Lite MutableDocument, one key per model field, and
 * hands back the same document so the caller can save it. Strings are copied as they are. Nullable
 * numbers are written as 0, and null lists are written as empty arrays, so the document never
 * lacks one of these keys. Nothing is saved here: the caller supplies the document, which may be
 * new or already stored, and persists it afterwards.
 */
using Couchbase.Lite;
using GalvoLin.Modules;
using System;
using System.Linq;

namespace GalvoLin;
/// <summary>
/// Maps a void receipt onto a document. Apart from "void_id", the keys are the same as for refund
/// and redo receipts.
/// </summary>
public static class VoidReceiptModelExtensions
{
    /// <summary>
    /// The caller chooses the document's own id when it creates d. The "id" written below is only a
    /// body property, so it can differ from that document id if the caller passes mismatched
    /// values.
    /// </summary>
    public static MutableDocument ToDocument(this Models.Core.VoidReceiptModel.VoidReceiptModel instance,
        MutableDocument d)
    {
        // Each Set call replaces the value under its key. Any other keys already on d stay
        // untouched, so passing in a loaded document updates it rather than rebuilding it.
        d.SetString("id", instance.Id);
        d.SetString("void_id", instance.VoidId);
        d.SetString("invoice_id", instance.InvoiceId);
        d.SetString("allowed_needle", instance.AllowedNeedle);
        d.SetString("allowed_coupon", instance.AllowedCoupon);
        d.SetString("allowed_full_bill", instance.AllowedFullBill);
        d.SetString("date", instance.Date);
        d.SetString("time_entrance", instance.TimeEntrance);
        d.SetString("due_date", instance.DueDate);
        d.SetString("due_time", instance.DueTime);
        d.SetString("inv_employee_id", instance.InvEmployeeId);
        d.SetString("inv_employee_name", instance.InvEmployeeName);
        d.SetString("canada_exempt", instance.CanadaExempt);
        d.SetString("province_exempt", instance.ProvinceExempt);
        d.SetString("exempt1", instance.Exempt1);
        d.SetString("exempt2", instance.Exempt2);
        // "?? default(double)" stores 0 when the model value is null, so a later reader cannot
        // tell an unset discount from a zero one. For example, Discount = null gives "discount":
        // 0.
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
        d.SetDouble("customer_needles", instance.CustomerNeedles ?? default(double));
        d.SetDouble("current_needles", instance.CurrentNeedles ?? default(double));
        d.SetDouble("sub_total", instance.SubTotal ?? default(double));
        d.SetString("price_list_id", instance.PriceListId);
        d.SetString("account_type", instance.AccountType);
        // The stored keys spell this word two ways: "referal_or_corp" and "referal_or_corp_id"
        // here, and "referral_or_corp_name" below. A query has to use each key exactly as written.
        d.SetString("referal_or_corp", instance.ReferalOrCorp);
        d.SetString("referal_or_corp_id", instance.ReferalOrCorpId);
        d.SetString("referral_or_corp_name", instance.ReferralOrCorpName);
        d.SetString("corp_emp", instance.CorpEmp);
        d.SetString("corp_po", instance.CorpPo);
        d.SetString("corp_req", instance.CorpReq);
        d.SetString("inv_status", instance.InvStatus);
        d.SetString("inv_partial_status", instance.InvPartialStatus);
        d.SetString("description", instance.Description);
        // Every total below follows the same null-to-0 rule as the discount, so a receipt with no
        // totals set is stored as all zeros rather than with the keys missing.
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
        d.SetString("cus_id", instance.CusId);
        d.SetString("customer_name", instance.CustomerName);
        d.SetString("manager_id", instance.ManagerId);
        d.SetString("payment_method", instance.PaymentMethod);
        // Counts are stored as integers, with null becoming 0, unlike the double-valued totals
        // above.
        d.SetInt("total_items", instance.TotalItems ?? default(int));
        d.SetInt("total_qty", instance.TotalQty ?? default(int));
        // A null list is replaced by an empty sequence before conversion, so each of these keys
        // always holds an array, possibly empty.
        d.SetArray("refund_items_list", (instance.RefundItemsList ?? Enumerable.Empty<Models.Core.VoidReceiptModel.RefundItemsList>()).ToMutableArray());
        d.SetArray("invoice_payment", (instance.InvoicePayment ?? Enumerable.Empty<Models.Core.VoidReceiptModel.RefundPayment>()).ToMutableArray());
        d.SetArray("invoice_taxes", (instance.InvoiceTaxes ?? Enumerable.Empty<Models.Core.VoidReceiptModel.InvoiceTax>()).ToMutableArray());
        d.SetArray("corporate_meta", (instance.CorporateMeta ?? Enumerable.Empty<Models.Core.VoidReceiptModel.CorporateMeta>()).ToMutableArray());
        d.SetArray("active_statements", (instance.ActiveStatements ?? Enumerable.Empty<Models.Core.VoidReceiptModel.ActiveStatement>()).ToMutableArray());
        // This list takes its element type from the invoice model, while the other lists use the
        // void receipt model's own types. The key is written as "invoice_wavier".
        d.SetArray("invoice_wavier", (instance.InvoiceWavier ?? Enumerable.Empty<Models.Core.InvoiceModel.InvoiceWavier>()).ToMutableArray());
        // The type value comes from the model and is not set by this method, so the caller's model
        // decides what it is.
        d.SetString("type", instance.Type);
        // Returns the same instance that was passed in, not a copy.
        return d;
    }
}
