/*
 * Gathers a whole refund receipt into one object that Newtonsoft.Json can fill from, or write to,
 * snake_case JSON. It holds header data such as invoice and customer details, the totals, and
 * nested lists of refunded entries, payments, taxes, waivers, corporate data and statements.
 * Unlike RefundItemsList and RefundPayment, it declares no ToMutableDictionary and does not
 * implement IConvertibleToDictionary, so that conversion is not available on the receipt itself.
 * Each property is nullable and defaults to null, so a key missing from the JSON stays null rather
 * than becoming 0 or an empty list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalvoLin.Models.Core.VoidReceiptModel
{
    /// <summary>
    /// The members are auto-properties only, with no constructor or validation. Totals such as
    /// SubTotal, TotalBill and TotalPaid are therefore not checked against the nested lists.
    /// </summary>
    public class RefundReceiptModel
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("refund_id")]
        public string? RefundId { get; set; }

        [JsonProperty("invoice_id")]
        public string? InvoiceId { get; set; }

        /// <summary>
        /// AllowedNeedle, AllowedCoupon and AllowedFullBill are strings, so whatever flag values
        /// the JSON carries are kept as text without conversion to bool.
        /// </summary>
        [JsonProperty("allowed_needle")]
        public string? AllowedNeedle { get; set; }

        [JsonProperty("allowed_coupon")]
        public string? AllowedCoupon { get; set; }

        [JsonProperty("allowed_full_bill")]
        public string? AllowedFullBill { get; set; }

        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("time_entrance")]
        public string? TimeEntrance { get; set; }

        [JsonProperty("due_date")]
        public string? DueDate { get; set; }

        [JsonProperty("due_time")]
        public string? DueTime { get; set; }

        [JsonProperty("inv_employee_id")]
        public string? InvEmployeeId { get; set; }

        [JsonProperty("inv_employee_name")]
        public string? InvEmployeeName { get; set; }

        /// <summary>
        /// The exemption fields are strings too; this class stores them as text and does not
        /// interpret them.
        /// </summary>
        [JsonProperty("canada_exempt")]
        public string? CanadaExempt { get; set; }

        [JsonProperty("province_exempt")]
        public string? ProvinceExempt { get; set; }

        [JsonProperty("exempt1")]
        public string? Exempt1 { get; set; }

        [JsonProperty("exempt2")]
        public string? Exempt2 { get; set; }

        [JsonProperty("discount")]
        public double? Discount { get; set; }

        [JsonProperty("discount_name")]
        public string? DiscountName { get; set; }

        [JsonProperty("discount_method")]
        public string? DiscountMethod { get; set; }

        [JsonProperty("discount_id")]
        public string? DiscountId { get; set; }

        [JsonProperty("customer")]
        public string? Customer { get; set; }

        [JsonProperty("customer_tel")]
        public string? CustomerTel { get; set; }

        [JsonProperty("customer_email")]
        public string? CustomerEmail { get; set; }

        [JsonProperty("telephone")]
        public string? Telephone { get; set; }

        [JsonProperty("tax_no")]
        public string? TaxNo { get; set; }

        [JsonProperty("address")]
        public string? Address { get; set; }

        [JsonProperty("postal_code")]
        public string? PostalCode { get; set; }

        [JsonProperty("rating_desc")]
        public string? RatingDesc { get; set; }

        [JsonProperty("rating_link")]
        public string? RatingLink { get; set; }

        /// <summary>
        /// The needle amounts are doubles rather than integers, so fractional values from the JSON
        /// are kept.
        /// </summary>
        [JsonProperty("customer_needles")]
        public double? CustomerNeedles { get; set; }

        [JsonProperty("current_needles")]
        public double? CurrentNeedles { get; set; }

        [JsonProperty("new_needle")]
        public double? NewNeedle { get; set; }

        [JsonProperty("sub_total")]
        public double? SubTotal { get; set; }

        [JsonProperty("price_list_id")]
        public string? PriceListId { get; set; }

        [JsonProperty("account_type")]
        public string? AccountType { get; set; }

        /// <summary>
        /// Key spellings differ between neighbours: referal_or_corp and referal_or_corp_id versus
        /// referral_or_corp_name. Each attribute string must match the JSON exactly, so keep these
        /// spellings as written when editing.
        /// </summary>
        [JsonProperty("referal_or_corp")]
        public string? ReferalOrCorp { get; set; }

        [JsonProperty("referal_or_corp_id")]
        public string? ReferalOrCorpId { get; set; }

        [JsonProperty("referral_or_corp_name")]
        public string? ReferralOrCorpName { get; set; }
        
        [JsonProperty("corp_emp")]
        public string? CorpEmp { get; set; }

        [JsonProperty("corp_po")]
        public string? CorpPo { get; set; }

        [JsonProperty("corp_req")]
        public string? CorpReq { get; set; }

        [JsonProperty("inv_status")]
        public string? InvStatus { get; set; }

        [JsonProperty("inv_partial_status")]
        public string? InvPartialStatus { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("total_inv_bill")]
        public double? TotalInvBill { get; set; }

        [JsonProperty("total_inv_paid")]
        public double? TotalInvPaid { get; set; }

        [JsonProperty("total_after_disc")]
        public double? TotalAfterDisc { get; set; }

        [JsonProperty("total_needle")]
        public double? TotalNeedle { get; set; }

        [JsonProperty("total_bill")]
        public double? TotalBill { get; set; }

        [JsonProperty("total_paid")]
        public double? TotalPaid { get; set; }

        [JsonProperty("total_tax")]
        public double? TotalTax { get; set; }

        [JsonProperty("total_change")]
        public double? TotalChange { get; set; }

        [JsonProperty("total_discount")]
        public double? TotalDiscount { get; set; }

        [JsonProperty("total_express")]
        public double? TotalExpress { get; set; }

        [JsonProperty("total_round")]
        public double? TotalRound { get; set; }

        [JsonProperty("total_tendered")]
        public double? TotalTendered { get; set; }

        [JsonProperty("tax_code")]
        public string? TaxCode { get; set; }

        [JsonProperty("store_id")]
        public string? StoreId { get; set; }

        [JsonProperty("branch_name")]
        public string? BranchName { get; set; }

        [JsonProperty("employee_id")]
        public string? EmployeeId { get; set; }

        [JsonProperty("employee_name")]
        public string? EmployeeName { get; set; }

        [JsonProperty("cus_id")]
        public string? CusId { get; set; }

        [JsonProperty("customer_name")]
        public string? CustomerName { get; set; }

        [JsonProperty("manager_id")]
        public string? ManagerId { get; set; }

        [JsonProperty("payment_method")]
        public string? PaymentMethod { get; set; }

        /// <summary>
        /// TotalItems and TotalQty are held as int?, while every other amount on the receipt is
        /// double?.
        /// </summary>
        [JsonProperty("total_items")]
        public int? TotalItems { get; set; }

        [JsonProperty("total_qty")]
        public int? TotalQty { get; set; }

        /// <summary>
        /// Refunded entries and payments use the two convertible models from this namespace. Each
        /// element can be turned into a Couchbase dictionary even though the receipt as a whole has
        /// no such method.
        /// </summary>
        [JsonProperty("refund_items_list")]
        public List<RefundItemsList>? RefundItemsList { get; set; }

        [JsonProperty("invoice_payment")]
        public List<RefundPayment>? InvoicePayment { get; set; }

        [JsonProperty("invoice_taxes")]
        public List<InvoiceTax>? InvoiceTaxes { get; set; }

        /// <summary>
        /// Uses the same fully qualified InvoiceWavier type as RefundItemsList, so the receipt and
        /// each refunded entry can carry their own waiver lists.
        /// </summary>
        [JsonProperty("invoice_wavier")]
        public List<GalvoLin.Models.Core.InvoiceModel.InvoiceWavier>? InvoiceWavier { get; set; }

        [JsonProperty("corporate_meta")]
        public List<CorporateMeta>? CorporateMeta { get; set; }

        [JsonProperty("active_statements")]
        public List<ActiveStatement>? ActiveStatements { get; set; }

        /// <summary>
        /// Type maps to the JSON key type and is a plain string; nothing in this class sets it or
        /// restricts its value.
        /// </summary>
        [JsonProperty("type")]
        public string? Type { get; set; }

    }



}
