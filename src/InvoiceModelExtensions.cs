/*
 * Copies an invoice model into a caller-supplied Couchbase Lite document and returns it, including
 * the nested lists of services, discounts, process steps, transactions, payments and taxes.
 * Scalars are written as strings or numbers, and each list is turned into an array by
 * ToMutableArray. Nothing is saved here, so the caller must save the returned document for the
 * changes to last.
 */
using System.Linq;
using Couchbase.Lite;
using GalvoLin.Modules;
using Couchbase.Lite.Query;
public static class InvoiceModelExtensions
{
    /// <summary>
    /// All keys are written on every call, including id inside the document body. The stored id is
    /// whatever the model holds, separate from the document's own ID.
    /// </summary>
    public static MutableDocument ToDocument(this GalvoLin.Models.Core.InvoiceModel.InvoiceModel instance, MutableDocument d)
        {
            d.SetString("id", instance.Id);
            d.SetString("invoice_no", instance.InvoiceNo);
            d.SetString("date", instance.Date);
            d.SetString("employee_id", instance.EmployeeId);
            d.SetString("store_id", instance.StoreId);
            // Money totals are nullable doubles, and GetValueOrDefault writes 0.0 for a null, so a
            // null Total and a zero Total look the same once stored. No totals are recalculated
            // here: total, balance, sub_total and the rest are copied as given.
            d.SetDouble("total", instance.Total.GetValueOrDefault());
            d.SetDouble("balance", instance.Balance.GetValueOrDefault());
            d.SetString("status", instance.Status);
            d.SetString("payment_type", instance.PaymentType);
            // Each list field is guarded with ?? Enumerable.Empty, so a null list still produces
            // its key and ToMutableArray never receives null. The same pattern repeats for every
            // array key in this method.
            d.SetArray("invoice_services", (instance.InvoiceServices ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.InvoiceService>()).ToMutableArray());
            d.SetArray("invoice_discounts", (instance.InvoiceDiscounts ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.InvoiceDiscount>()).ToMutableArray());
            d.SetString("created_date", instance.CreatedDate);
            d.SetString("created_time", instance.CreatedTime);
            d.SetString("customer_id", instance.CustomerId);
            d.SetString("notes", instance.Notes);
            d.SetString("partial_status", instance.PartialStatus);
            d.SetString("exempt1", instance.Exempt1);
            d.SetString("time_entrance", instance.TimeEntrance);
            d.SetString("cus_id", instance.CusId);
            d.SetString("referal_or_corp", instance.ReferalOrCorp);
            d.SetString("due_date", instance.DueDate);
            // TotalQty is the only int count here; it is stored with SetInt, and a null becomes 0.
            d.SetInt("total_qty", instance.TotalQty.GetValueOrDefault());
            d.SetString("discount_id", instance.DiscountId);
            d.SetString("customer", instance.Customer);
            d.SetArray("invoice_process", (instance.InvoiceProcess ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.InvoiceProcess>()).ToMutableArray());
            d.SetString("customer_signature", instance.CustomerSignature);
            d.SetString("customer_tel", instance.CustomerTel);
            d.SetString("prod_date", instance.ProdDate);
            d.SetArray("invoice_transaction", (instance.InvoiceTransaction ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.InvoiceTransaction>()).ToMutableArray());
            d.SetString("notification_status", instance.NotificationStatus);
            d.SetString("discount_name", instance.DiscountName);
            d.SetString("province_exempt", instance.ProvinceExempt);
            d.SetString("customer_email", instance.CustomerEmail);
            d.SetDouble("total_discount", instance.TotalDiscount.GetValueOrDefault());
            d.SetArray("invoice_payment", (instance.InvoicePayment ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.InvoicePayment>()).ToMutableArray());
            d.SetString("address", instance.Address);
            d.SetString("price_list_id", instance.PriceListId);
            d.SetString("due_time", instance.DueTime);
            d.SetString("corp_emp", instance.CorpEmp);
            d.SetDouble("total_change", instance.TotalChange.GetValueOrDefault());
            d.SetString("description", instance.Description);
            d.SetString("tax_no", instance.TaxNo);
            d.SetDouble("total_express", instance.TotalExpress.GetValueOrDefault());
            d.SetString("corp_po", instance.CorpPo);
            d.SetString("discount_method", instance.DiscountMethod);
            d.SetDouble("total_paid", instance.TotalPaid.GetValueOrDefault());
            d.SetString("corp_req", instance.CorpReq);
            d.SetDouble("total_round", instance.TotalRound.GetValueOrDefault());
            d.SetString("pickup_name", instance.PickupName);
            d.SetString("customer_note", instance.CustomerNote);
            d.SetString("defect_reason", instance.DefectReason);
            d.SetString("referral_or_corp_name", instance.ReferralOrCorpName);
            d.SetString("telephone", instance.telephone);
            d.SetString("tax_code", instance.TaxCode);
            d.SetArray("corporate_meta", (instance.CorporateMeta ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.CorporateMeta>()).ToMutableArray());
            d.SetString("postal_code", instance.PostalCode);
            d.SetDouble("total_bill", instance.TotalBill.GetValueOrDefault());
            d.SetString("rating_desc", instance.RatingDesc);
            d.SetString("exempt2", instance.Exempt2);
            d.SetString("payment_method", instance.PaymentMethod);
            d.SetString("completed_notification", instance.CompletedNotification);
            d.SetString("referal_or_corp_id", instance.ReferalOrCorpId);
            d.SetString("branch_name", instance.BranchName);
            d.SetArray("invoice_wavier", (instance.InvoiceWavier ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.InvoiceWavier>()).ToMutableArray());
            d.SetArray("invoice_taxes", (instance.InvoiceTaxes ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.InvoiceTax>()).ToMutableArray());
            d.SetArray("active_statements", (instance.ActiveStatements ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.CustomerReview>()).ToMutableArray());
            d.SetString("type", instance.Type);
            d.SetString("rating_link", instance.RatingLink);
            d.SetString("employee_name", instance.EmployeeName);
            d.SetString("canada_exempt", instance.CanadaExempt);
            // current_needles, used_needles and customer_needles are copied independently, each
            // defaulting to 0.0, and nothing here checks that they agree with each other.
            d.SetDouble("current_needles", instance.CurrentNeedles.GetValueOrDefault());
            d.SetDouble("used_needles", instance.UsedNeedles.GetValueOrDefault());
            d.SetDouble("discount", instance.Discount.GetValueOrDefault());
            d.SetDouble("customer_needles", instance.CustomerNeedles.GetValueOrDefault());
            d.SetDouble("sub_total", instance.SubTotal.GetValueOrDefault());
            d.SetDouble("total_tendered", instance.TotalTendered.GetValueOrDefault());
            d.SetString("account_type", instance.AccountType);
            d.SetString("branch_code", instance.BranchCode);
            d.SetDouble("total_after_disc", instance.TotalAfterDisc.GetValueOrDefault());
            d.SetDouble("tax_amount_price", instance.TaxAmountPrice.GetValueOrDefault());
            d.SetString("pos_id", instance.PosId);
            d.SetString("company_id", instance.CompanyId);
        // The same d passed in is returned, so the caller can save it directly or make further Set
        // calls before saving.
        return d;
    }
}
