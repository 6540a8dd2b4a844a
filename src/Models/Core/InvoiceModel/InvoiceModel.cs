/*
 * Describes a whole invoice as flat nullable scalar fields plus nested lists of services,
 * discounts, process steps, transactions, payments, waivers, taxes and statements, each property
 * mapped to a snake_case JSON key. Data enters through FromJson, which deserializes with
 * Newtonsoft.Json, and leaves through ToJson with the default serializer settings. Unlike its
 * nested item types, the class does not implement IConvertibleToDictionary, so here it moves as
 * JSON rather than as a Couchbase Lite dictionary. Dates and times are plain strings, so no format
 * is parsed or checked when a document is read.
 */
using Newtonsoft.Json;

namespace GalvoLin.Models.Core.InvoiceModel;

public class InvoiceModel
{
    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("invoice_no")]
    public string? InvoiceNo { get; set; }

    [JsonProperty("date")]
    public string? Date { get; set; }

    [JsonProperty("employee_id")]
    public string? EmployeeId { get; set; }

    [JsonProperty("store_id")]
    public string? StoreId { get; set; }

    [JsonProperty("total")]
    public double? Total { get; set; }

    [JsonProperty("balance")]
    public double? Balance { get; set; }

    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("payment_type")]
    public string? PaymentType { get; set; }

    [JsonProperty("created_date")]
    public string? CreatedDate { get; set; }

    [JsonProperty("created_time")]
    public string? CreatedTime { get; set; }

    [JsonProperty("customer_id")]
    public string? CustomerId { get; set; }

    [JsonProperty("notes")]
    public string? Notes { get; set; }

    [JsonProperty("partial_status")]
    public string? PartialStatus { get; set; }

    [JsonProperty("exempt1")]
    public string? Exempt1 { get; set; }

    [JsonProperty("time_entrance")]
    public string? TimeEntrance { get; set; }

    [JsonProperty("cus_id")]
    public string? CusId { get; set; }

    /// <summary>
    /// Both customer_id and cus_id exist as separate keys, and spellings such as referal_or_corp
    /// next to referral_or_corp_name must match the incoming JSON exactly, or the value is left
    /// null on deserialization.
    /// </summary>
    [JsonProperty("referal_or_corp")]
    public string? ReferalOrCorp { get; set; }

    [JsonProperty("due_date")]
    public string? DueDate { get; set; }

    [JsonProperty("total_qty")]
    public int? TotalQty { get; set; }

    [JsonProperty("discount_id")]
    public string? DiscountId { get; set; }

    [JsonProperty("customer")]
    public string? Customer { get; set; }

    [JsonProperty("customer_signature")]
    public string? CustomerSignature { get; set; }

    [JsonProperty("customer_tel")]
    public string? CustomerTel { get; set; }

    [JsonProperty("prod_date")]
    public string? ProdDate { get; set; }

    [JsonProperty("notification_status")]
    public string? NotificationStatus { get; set; }

    [JsonProperty("discount_name")]
    public string? DiscountName { get; set; }

    [JsonProperty("province_exempt")]
    public string? ProvinceExempt { get; set; }

    [JsonProperty("customer_email")]
    public string? CustomerEmail { get; set; }

    [JsonProperty("total_discount")]
    public double? TotalDiscount { get; set; }

    [JsonProperty("address")]
    public string? Address { get; set; }

    [JsonProperty("price_list_id")]
    public string? PriceListId { get; set; }

    [JsonProperty("due_time")]
    public string? DueTime { get; set; }

    [JsonProperty("corp_emp")]
    public string? CorpEmp { get; set; }

    [JsonProperty("total_change")]
    public double? TotalChange { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("tax_no")]
    public string? TaxNo { get; set; }

    [JsonProperty("total_express")]
    public double? TotalExpress { get; set; }

    [JsonProperty("corp_po")]
    public string? CorpPo { get; set; }

    [JsonProperty("discount_method")]
    public string? DiscountMethod { get; set; }

    [JsonProperty("total_paid")]
    public double? TotalPaid { get; set; }

    [JsonProperty("corp_req")]
    public string? CorpReq { get; set; }

    [JsonProperty("total_round")]
    public double? TotalRound { get; set; }

    [JsonProperty("pickup_name")]
    public string? PickupName { get; set; }

    [JsonProperty("customer_note")]
    public string? CustomerNote { get; set; }

    [JsonProperty("defect_reason")]
    public string? DefectReason { get; set; }

    [JsonProperty("referral_or_corp_name")]
    public string? ReferralOrCorpName { get; set; }

    /// <summary>
    /// The property name is lower-case, but the attribute fixes the JSON key, so renaming the
    /// property would not change the serialized form.
    /// </summary>
    [JsonProperty("telephone")]
    public string? telephone { get; set; }

    [JsonProperty("tax_code")]
    public string? TaxCode { get; set; }

    /// <summary>
    /// Unlike the lists below, this one has no initializer, so it stays null when the JSON has no
    /// corporate_meta key.
    /// </summary>
    [JsonProperty("corporate_meta")]
    public List<CorporateMeta>? CorporateMeta { get; set; }

    [JsonProperty("postal_code")]
    public string? PostalCode { get; set; }

    [JsonProperty("total_bill")]
    public double? TotalBill { get; set; }

    [JsonProperty("rating_desc")]
    public string? RatingDesc { get; set; }

    [JsonProperty("exempt2")]
    public string? Exempt2 { get; set; }

    [JsonProperty("payment_method")]
    public string? PaymentMethod { get; set; }

    [JsonProperty("completed_notification")]
    public string? CompletedNotification { get; set; }

    [JsonProperty("referal_or_corp_id")]
    public string? ReferalOrCorpId { get; set; }

    [JsonProperty("branch_name")]
    public string? BranchName { get; set; }

    [JsonProperty("type")]
    public string? Type { get; set; }

    [JsonProperty("rating_link")]
    public string? RatingLink { get; set; }

    [JsonProperty("employee_name")]
    public string? EmployeeName { get; set; }

    [JsonProperty("canada_exempt")]
    public string? CanadaExempt { get; set; }

    [JsonProperty("current_needles")]
    public double? CurrentNeedles { get; set; }

    [JsonProperty("used_needles")]
    public double? UsedNeedles { get; set; }

    [JsonProperty("discount")]
    public double? Discount { get; set; }

    [JsonProperty("customer_needles")]
    public double? CustomerNeedles { get; set; }

    [JsonProperty("sub_total")]
    public double? SubTotal { get; set; }

    [JsonProperty("total_tendered")]
    public double? TotalTendered { get; set; }

    [JsonProperty("account_type")]
    public string? AccountType { get; set; }

    [JsonProperty("branch_code")]
    public string? BranchCode { get; set; }

    [JsonProperty("total_after_disc")]
    public double? TotalAfterDisc { get; set; }

    [JsonProperty("tax_amount_price")]
    public double? TaxAmountPrice { get; set; }

    [JsonProperty("pos_id")]
    public string? PosId { get; set; }

    [JsonProperty("company_id")]
    public string? CompanyId { get; set; }

    /// <summary>
    /// These lists start empty, so JSON without the key leaves an empty list rather than null, and
    /// when the key is present Newtonsoft.Json's default object-creation handling fills that
    /// existing list. An explicit null in the JSON still replaces the list with null, so every list
    /// must still be treated as nullable.
    /// </summary>
    [JsonProperty("invoice_services")]
    public List<InvoiceService>? InvoiceServices { get; set; } = new();

    [JsonProperty("invoice_discounts")]
    public List<InvoiceDiscount>? InvoiceDiscounts { get; set; } = new();

    [JsonProperty("invoice_process")]
    public List<InvoiceProcess>? InvoiceProcess { get; set; } = new();

    [JsonProperty("invoice_transaction")]
    public List<InvoiceTransaction>? InvoiceTransaction { get; set; } = new();

    [JsonProperty("invoice_payment")]
    public List<InvoicePayment>? InvoicePayment { get; set; } = new();

    [JsonProperty("invoice_wavier")]
    public List<InvoiceWavier>? InvoiceWavier { get; set; } = new();

    [JsonProperty("invoice_taxes")]
    public List<InvoiceTax>? InvoiceTaxes { get; set; } = new();

    [JsonProperty("active_statements")]
    public List<CustomerReview>? ActiveStatements { get; set; } = new();

    /// <summary>
    /// Blank or whitespace input yields an empty model instead of throwing, and the JSON literal
    /// null makes DeserializeObject return null, which the ?? also turns into an empty model.
    /// Malformed JSON is not caught here, so the reader exception reaches the caller.
    /// </summary>
    public static InvoiceModel FromJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new InvoiceModel();
        }

        return JsonConvert.DeserializeObject<InvoiceModel>(json) ?? new InvoiceModel();
    }

    /// <summary>
    /// Default settings write null properties as JSON null, so a round trip keeps nulls:
    /// InvoiceTaxes = null is written as "invoice_taxes": null and FromJson then sets the list to
    /// null, not empty.
    /// </summary>
    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }
}
