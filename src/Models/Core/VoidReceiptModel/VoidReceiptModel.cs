/*
 * Holds a voided receipt as read from JSON by Newtonsoft, keyed by the snake_case names in the
 * JsonProperty attributes. Besides scalar fields it nests lists of refund items, payments, taxes,
 * waivers, corporate data and statements, all nullable so that absent keys leave them null. The
 * class defines no method of its own to write a Couchbase Lite document or dictionary.
 */
using Couchbase.Lite;
using Newtonsoft.Json;
using GalvoLin.Models.Core.InvoiceModel;

using System;
using System.Collections.Generic;

namespace GalvoLin.Models.Core.VoidReceiptModel
{
    // VoidReceipt Model
    public class VoidReceiptModel
    {
        /// <summary>
        /// Id, VoidId and InvoiceId are three separate keys, each read independently as text.
        /// </summary>
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("void_id")] public string? VoidId { get; set; }
        [JsonProperty("invoice_id")] public string? InvoiceId { get; set; }
        /// <summary>
        /// The allowed_ flags are strings, not booleans, so the JSON value is kept as text and any
        /// comparison has to match that text.
        /// </summary>
        [JsonProperty("allowed_needle")] public string? AllowedNeedle { get; set; }
        [JsonProperty("allowed_coupon")] public string? AllowedCoupon { get; set; }
        [JsonProperty("allowed_full_bill")] public string? AllowedFullBill { get; set; }
        [JsonProperty("date")] public string? Date { get; set; }
        /// <summary>
        /// Dates and times come in as text pairs, date with time_entrance and due_date with
        /// due_time, and are not parsed here.
        /// </summary>
        [JsonProperty("time_entrance")] public string? TimeEntrance { get; set; }
        [JsonProperty("due_date")] public string? DueDate { get; set; }
        [JsonProperty("due_time")] public string? DueTime { get; set; }
        [JsonProperty("inv_employee_id")] public string? InvEmployeeId { get; set; }
        [JsonProperty("inv_employee_name")] public string? InvEmployeeName { get; set; }
        [JsonProperty("canada_exempt")] public string? CanadaExempt { get; set; }
        [JsonProperty("province_exempt")] public string? ProvinceExempt { get; set; }
        [JsonProperty("exempt1")] public string? Exempt1 { get; set; }
        [JsonProperty("exempt2")] public string? Exempt2 { get; set; }
        /// <summary>
        /// Discount is numeric while its name, method and id stay text; a missing discount is null,
        /// not 0.
        /// </summary>
        [JsonProperty("discount")] public double? Discount { get; set; }
        [JsonProperty("discount_name")] public string? DiscountName { get; set; }
        [JsonProperty("discount_method")] public string? DiscountMethod { get; set; }
        [JsonProperty("discount_id")] public string? DiscountId { get; set; }
        [JsonProperty("customer")] public string? Customer { get; set; }
        [JsonProperty("customer_tel")] public string? CustomerTel { get; set; }
        [JsonProperty("customer_email")] public string? CustomerEmail { get; set; }
        [JsonProperty("telephone")] public string? Telephone { get; set; }
        [JsonProperty("tax_no")] public string? TaxNo { get; set; }
        [JsonProperty("address")] public string? Address { get; set; }
        [JsonProperty("postal_code")] public string? PostalCode { get; set; }
        [JsonProperty("rating_desc")] public string? RatingDesc { get; set; }
        [JsonProperty("rating_link")] public string? RatingLink { get; set; }
        /// <summary>
        /// Needle counts are doubles, so fractional values read without loss.
        /// </summary>
        [JsonProperty("customer_needles")] public double? CustomerNeedles { get; set; }
        [JsonProperty("current_needles")] public double? CurrentNeedles { get; set; }
        /// <summary>
        /// Money totals are nullable doubles; nothing here computes or checks them against each
        /// other, so SubTotal, TotalTax and TotalBill hold exactly what the JSON gave.
        /// </summary>
        [JsonProperty("sub_total")] public double? SubTotal { get; set; }
        [JsonProperty("price_list_id")] public string? PriceListId { get; set; }
        [JsonProperty("account_type")] public string? AccountType { get; set; }
        /// <summary>
        /// Keys bind by their exact spelling, and referal_or_corp and referal_or_corp_id are
        /// spelled differently from referral_or_corp_name, so renaming any of them changes which
        /// JSON field they read.
        /// </summary>
        [JsonProperty("referal_or_corp")] public string? ReferalOrCorp { get; set; }
        [JsonProperty("referal_or_corp_id")] public string? ReferalOrCorpId { get; set; }
        [JsonProperty("referral_or_corp_name")] public string? ReferralOrCorpName { get; set; }
        [JsonProperty("corp_emp")] public string? CorpEmp { get; set; }
        [JsonProperty("corp_po")] public string? CorpPo { get; set; }
        [JsonProperty("corp_req")] public string? CorpReq { get; set; }
        [JsonProperty("inv_status")] public string? InvStatus { get; set; }
        [JsonProperty("inv_partial_status")] public string? InvPartialStatus { get; set; }
        [JsonProperty("description")] public string? Description { get; set; }
        /// <summary>
        /// total_inv_bill and total_inv_paid sit alongside total_bill and total_paid as separate
        /// keys; each is read on its own with no relation enforced here.
        /// </summary>
        [JsonProperty("total_inv_bill")] public double? TotalInvBill { get; set; }
        [JsonProperty("total_inv_paid")] public double? TotalInvPaid { get; set; }
        [JsonProperty("total_after_disc")] public double? TotalAfterDisc { get; set; }
        [JsonProperty("total_needle")] public double? TotalNeedle { get; set; }
        [JsonProperty("total_bill")] public double? TotalBill { get; set; }
        [JsonProperty("total_paid")] public double? TotalPaid { get; set; }
        [JsonProperty("total_tax")] public double? TotalTax { get; set; }
        [JsonProperty("total_change")] public double? TotalChange { get; set; }
        [JsonProperty("total_discount")] public double? TotalDiscount { get; set; }
        [JsonProperty("total_express")] public double? TotalExpress { get; set; }
        [JsonProperty("total_round")] public double? TotalRound { get; set; }
        [JsonProperty("total_tendered")] public double? TotalTendered { get; set; }
        [JsonProperty("tax_code")] public string? TaxCode { get; set; }
        [JsonProperty("store_id")] public string? StoreId { get; set; }
        [JsonProperty("branch_name")] public string? BranchName { get; set; }
        [JsonProperty("employee_id")] public string? EmployeeId { get; set; }
        [JsonProperty("employee_name")] public string? EmployeeName { get; set; }
        [JsonProperty("cus_id")] public string? CusId { get; set; }
        [JsonProperty("customer_name")] public string? CustomerName { get; set; }
        [JsonProperty("manager_id")] public string? ManagerId { get; set; }
        [JsonProperty("payment_method")] public string? PaymentMethod { get; set; }
        /// <summary>
        /// TotalItems and TotalQty are the only integer fields; unlike CategoryList.Qty they have
        /// no custom converter.
        /// </summary>
        [JsonProperty("total_items")] public int? TotalItems { get; set; }
        [JsonProperty("total_qty")] public int? TotalQty { get; set; }
        /// <summary>
        /// Each list is null when its key is absent and empty when the JSON holds [].
        /// </summary>
        [JsonProperty("refund_items_list")] public List<RefundItemsList>? RefundItemsList { get; set; }
        [JsonProperty("invoice_payment")] public List<RefundPayment>? InvoicePayment { get; set; }
        [JsonProperty("invoice_taxes")] public List<InvoiceTax>? InvoiceTaxes { get; set; }
        /// <summary>
        /// InvoiceWavier is qualified with InvoiceModel, the same namespace the using directive
        /// imports; the key invoice_wavier must match the JSON exactly.
        /// </summary>
        [JsonProperty("invoice_wavier")] public List<InvoiceModel.InvoiceWavier>? InvoiceWavier { get; set; }
        [JsonProperty("corporate_meta")] public List<CorporateMeta>? CorporateMeta { get; set; }
        [JsonProperty("active_statements")] public List<ActiveStatement>? ActiveStatements { get; set; }
        [JsonProperty("type")] public string? Type { get; set; }
    }

}
