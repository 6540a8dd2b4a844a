/*
 * Defines the shapes of buyback and redo receipts and the records nested inside them.
 * Newtonsoft.Json fills these classes from snake_case JSON, matching each key to the name given in
 * its JsonProperty attribute. The two receipt classes only hold data. ActiveStatement,
 * CorporateMeta, InvoiceTax, ItemList and ItemPopupList also implement IConvertibleToDictionary,
 * and their ToMutableDictionary copies chosen properties into a new Couchbase Lite
 * MutableDictionaryObject under the same snake_case keys. Each call builds a fresh dictionary, so
 * no state is shared between objects or calls. Numeric properties are nullable and stay null when
 * the JSON leaves them out; the writers that store numbers put 0 in place of null.
 */
using Couchbase.Lite;
using Newtonsoft.Json;
using GalvoLin.Models.Core.InvoiceModel;
using System;
using System.Collections.Generic;

namespace GalvoLin.Models.Core.VoidReceiptModel
{
    /// <summary>
    /// A statement entry held in a receipt's active_statements list. Every property is a string, so
    /// created_date, priority and status are carried as text and are not parsed or checked here.
    /// </summary>
    public class ActiveStatement:IConvertibleToDictionary
    {

        [JsonProperty("branch_id")]
        public string BranchId { get; set; }

        [JsonProperty("created_date")]
        public string CreatedDate { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }

        [JsonProperty("receipt_content")]
        public string ReceiptContent { get; set; }

        [JsonProperty("receipt_heading")]
        public string ReceiptHeading { get; set; }

        [JsonProperty("receipt_id")]
        public string ReceiptId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Builds a new dictionary holding all eight properties, each under the same key its
        /// JsonProperty uses, so the stored dictionary and the JSON share one set of names. If a
        /// key is renamed in only one of the two places, the JSON form and the dictionary form stop
        /// matching. No property is checked or trimmed before it is written.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            // Create a new MutableDictionaryObject
            var dictionary = new MutableDictionaryObject();

            // Set values in the dictionary based on your properties
           
            dictionary.SetString("branch_id", BranchId);
            dictionary.SetString("created_date", CreatedDate);
            dictionary.SetString("priority", Priority);
            dictionary.SetString("receipt_content", ReceiptContent);
                dictionary.SetString("receipt_heading", ReceiptHeading);
            dictionary.SetString("receipt_id", ReceiptId);
            dictionary.SetString("status", Status);
            dictionary.SetString("type", Type);

            // A new, unattached dictionary is returned on every call, so two calls on the same
            // object give two separate dictionaries.
            return dictionary;
        }
    }
    /// <summary>
    /// A buyback receipt as read from JSON: header, customer and corporate details, totals, payout
    /// and approval fields, and lists of items, payments, taxes, waivers, corporate fields and
    /// statements. It has no conversion method of its own; only its nested records can turn
    /// themselves into dictionaries.
    /// </summary>
    public class BuybackReceiptModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("inv_id")]
        public string InvId { get; set; }

        /// <summary>
        /// The allowed_* flags are strings, not booleans, so the exact text from the JSON is kept
        /// and any test on them is a string comparison.
        /// </summary>
        [JsonProperty("allowed_needle")]
        public string AllowedNeedle { get; set; }

        [JsonProperty("allowed_coupon")]
        public string AllowedCoupon { get; set; }

        [JsonProperty("allowed_full_bill")]
        public string AllowedFullBill { get; set; }

        /// <summary>
        /// Date and time are held as two separate strings and are never parsed, so their format is
        /// whatever the source sends. The same applies to due_date and due_time.
        /// </summary>
        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("time")]
        public string Time { get; set; }

        [JsonProperty("due_date")]
        public string DueDate { get; set; }

        [JsonProperty("due_time")]
        public string DueTime { get; set; }

        [JsonProperty("inv_employee_id")]
        public string InvEmployeeId { get; set; }

        [JsonProperty("inv_employee_name")]
        public string InvEmployeeName { get; set; }

        /// <summary>
        /// The exemption fields are plain strings as well, and this class does nothing with them.
        /// </summary>
        [JsonProperty("canada_exempt")]
        public string CanadaExempt { get; set; }

        [JsonProperty("province_exempt")]
        public string ProvinceExempt { get; set; }

        [JsonProperty("exempt1")]
        public string Exempt1 { get; set; }

        [JsonProperty("exempt2")]
        public string Exempt2 { get; set; }

        /// <summary>
        /// Discount is nullable, so a missing key leaves it null, which callers can tell apart from
        /// an explicit 0.
        /// </summary>
        [JsonProperty("discount")]
        public double? Discount { get; set; }

        [JsonProperty("discount_name")]
        public string DiscountName { get; set; }

        [JsonProperty("discount_method")]
        public string DiscountMethod { get; set; }

        [JsonProperty("discount_id")]
        public string DiscountId { get; set; }

        [JsonProperty("customer")]
        public string Customer { get; set; }

        [JsonProperty("customer_tel")]
        public string CustomerTel { get; set; }

        [JsonProperty("customer_email")]
        public string CustomerEmail { get; set; }

        [JsonProperty("telephone")]
        public string Telephone { get; set; }

        [JsonProperty("tax_no")]
        public string TaxNo { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("postal_code")]
        public string PostalCode { get; set; }

        [JsonProperty("rating_desc")]
        public string RatingDesc { get; set; }

        [JsonProperty("rating_link")]
        public string RatingLink { get; set; }

        /// <summary>
        /// Needle counts are held as nullable doubles, not integers, so fractional values bind
        /// without error.
        /// </summary>
        [JsonProperty("customer_needles")]
        public double? CustomerNeedles { get; set; }

        [JsonProperty("current_needles")]
        public double? CurrentNeedles { get; set; }

        [JsonProperty("sub_total")]
        public double? SubTotal { get; set; }

        [JsonProperty("price_list_id")]
        public string PriceListId { get; set; }

        [JsonProperty("account_type")]
        public string AccountType { get; set; }

        /// <summary>
        /// The keys spell referal_or_corp and referral_or_corp_name differently. Newtonsoft binds
        /// only on the exact key, so each spelling must stay as written.
        /// </summary>
        [JsonProperty("referal_or_corp")]
        public string ReferalOrCorp { get; set; }

        [JsonProperty("referal_or_corp_id")]
        public string ReferalOrCorpId { get; set; }

        [JsonProperty("referral_or_corp_name")]
        public string ReferralOrCorpName { get; set; }

        [JsonProperty("corp_emp")]
        public string CorpEmp { get; set; }

        [JsonProperty("corp_po")]
        public string CorpPo { get; set; }

        [JsonProperty("corp_req")]
        public string CorpReq { get; set; }

        [JsonProperty("inv_status")]
        public string InvStatus { get; set; }

        [JsonProperty("inv_partial_status")]
        public string InvPartialStatus { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        /// <summary>
        /// The total_inv_* pair and the total_* group below are separate stored numbers. Nothing in
        /// this class works out one from another, so any link between TotalBill, TotalTax,
        /// TotalDiscount and TotalAfterDisc is kept by the code that sets them.
        /// </summary>
        [JsonProperty("total_inv_bill")]
        public double? TotalInvBill { get; set; }

        [JsonProperty("total_inv_paid")]
        public double? TotalInvPaid { get; set; }

        [JsonProperty("total_after_disc")]
        public double? TotalAfterDisc { get; set; }

        [JsonProperty("total_needle")]
        public double? TotalNeedle { get; set; }  
        /// <summary>
        /// NewNeedle exists only in this receipt; RedoReceiptModel has no matching property.
        /// </summary>
        [JsonProperty("new_needle")]
        public double? NewNeedle { get; set; }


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
        public string TaxCode { get; set; }

        [JsonProperty("store_id")]
        public string StoreId { get; set; }

        [JsonProperty("branch_name")]
        public string BranchName { get; set; }

        [JsonProperty("employee_id")]
        public string EmployeeId { get; set; }

        [JsonProperty("employee_name")]
        public string EmployeeName { get; set; }

        [JsonProperty("customer_id")]
        public string CustomerId { get; set; }

        [JsonProperty("customer_name")]
        public string CustomerName { get; set; }

        [JsonProperty("payment_method")]
        public string PaymentMethod { get; set; }

        /// <summary>
        /// Item and quantity counts are nullable ints, unlike the money fields, which are doubles.
        /// </summary>
        [JsonProperty("total_items")]
        public int? TotalItems { get; set; }

        [JsonProperty("total_qty")]
        public int? TotalQty { get; set; }

        /// <summary>
        /// From here down to Responsible, the fields describe cheque or in-store payout, mailing of
        /// the receipt or garment, and the staff who approved or are responsible. None of them
        /// appear in RedoReceiptModel.
        /// </summary>
        [JsonProperty("cheque_need_customer")]
        public string ChequeNeedCustomer { get; set; }

        [JsonProperty("payout_in_store")]
        public string PayoutInStore { get; set; }

        [JsonProperty("total_of_garments")]
        public double? TotalOfGarments { get; set; }

        [JsonProperty("refund_alteration_cus")]
        public string RefundAlterationCus { get; set; }

        [JsonProperty("fill_in_price")]
        public double? FillInPrice { get; set; }

        [JsonProperty("total_to_paid")]
        public double? TotalToPaid { get; set; }

        [JsonProperty("garment_description")]
        public string GarmentDescription { get; set; }

        [JsonProperty("receipt_in_mail")]
        public string ReceiptInMail { get; set; }

        [JsonProperty("garment_in_mail")]
        public string GarmentInMail { get; set; }

        [JsonProperty("manager_who_approved")]
        public string ManagerWhoApproved { get; set; }

        [JsonProperty("fit_expert_name")]
        public string FitExpertName { get; set; }

        [JsonProperty("sew_expert_name")]
        public string SewExpertName { get; set; }

        [JsonProperty("associate_responsible")]
        public string AssociateResponsible { get; set; }

        [JsonProperty("admin_approve")]
        public string AdminApprove { get; set; }

        [JsonProperty("cheque_no")]
        public string ChequeNo { get; set; }

        [JsonProperty("description_hq")]
        public string DescriptionHq { get; set; }

        [JsonProperty("responsible")]
        public string Responsible { get; set; }

        /// <summary>
        /// Buyback lines use RefundItemsList, the same element type RedoReceiptModel holds under
        /// refund_items_list, so any change to that type affects both receipts.
        /// </summary>
        [JsonProperty("buyback_items")]
        public List<RefundItemsList> BuybackItems { get; set; }

        /// <summary>
        /// Payments are held as RefundPayment under the invoice_payment key. Like every list here,
        /// the list stays null when its key is missing from the JSON.
        /// </summary>
        [JsonProperty("invoice_payment")]
        public List<RefundPayment> InvoicePayment { get; set; }

        [JsonProperty("invoice_taxes")]
        public List<InvoiceTax> InvoiceTaxes { get; set; }

        /// <summary>
        /// The invoice_wavier key must keep this exact spelling for the list to bind.
        /// </summary>
        [JsonProperty("invoice_wavier")]
        public List<InvoiceWavier> InvoiceWavier { get; set; }

        [JsonProperty("corporate_meta")]
        public List<CorporateMeta> CorporateMeta { get; set; }

        [JsonProperty("active_statements")]
        public List<ActiveStatement> ActiveStatements { get; set; }

        /// <summary>
        /// Type is a free string with no set of allowed values defined here.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// A string name and value pair, so a receipt can carry any number of extra corporate fields in
    /// its corporate_meta list without adding new properties.
    /// </summary>
    public class CorporateMeta:IConvertibleToDictionary
    {

       
        [JsonProperty("field_name")]
        public string FieldName { get; set; }
        [JsonProperty("field_value")]
        public string FieldValue { get; set; }

        /// <summary>
        /// Writes both strings under their JSON key names. Each pair converts on its own, so a list
        /// holding two entries with the same FieldName is not detected here.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            // Create a new MutableDictionaryObject
            var dictionary = new MutableDictionaryObject();

            // Set values in the dictionary based on your properties
            dictionary.SetString("field_name", FieldName);
            dictionary.SetString("field_value", FieldValue);

            return dictionary;
        }
    }

    /// <summary>
    /// One tax line of a receipt. TaxValue and TaxAmt are stored separately, and nothing here works
    /// out one from the other.
    /// </summary>
    public class InvoiceTax:IConvertibleToDictionary
    {

        [JsonProperty("tax_name")]
        public string TaxName { get; set; }

        [JsonProperty("tax_value")]
        public double? TaxValue { get; set; }

        [JsonProperty("tax_amt")]
        public double? TaxAmt { get; set; }

        public MutableDictionaryObject ToMutableDictionary()
        {
            // Create a new MutableDictionaryObject
            var dictionary = new MutableDictionaryObject();

            // Set values in the dictionary based on your properties
            dictionary.SetString("tax_name", TaxName);
            // A null TaxValue or TaxAmt is stored as 0, so the dictionary cannot show whether a
            // value was missing or really zero. For example, TaxValue null and TaxAmt 1.5 give
            // tax_value 0 and tax_amt 1.5.
            dictionary.SetDouble("tax_value", TaxValue ?? 0);
            dictionary.SetDouble("tax_amt", TaxAmt ?? 0);

            return dictionary;
        }

    }

    /// <summary>
    /// A sold line with department, item, price, charges and tax amounts, plus its own list of
    /// popup options.
    /// </summary>
    public class ItemList:IConvertibleToDictionary
    {

        /// <summary>
        /// SalesItemId is a nullable double, while ItemId and DepartmentId are strings.
        /// </summary>
        [JsonProperty("sales_item_id")]
        public double? SalesItemId { get; set; }

        [JsonProperty("department_id")]
        public string DepartmentId { get; set; }

        [JsonProperty("department_name")]
        public string DepartmentName { get; set; }

        [JsonProperty("item_id")]
        public string ItemId { get; set; }

        [JsonProperty("item_name")]
        public string ItemName { get; set; }

        [JsonProperty("item_qty")]
        public int? ItemQty { get; set; }

        [JsonProperty("price")]
        public double? Price { get; set; }

        [JsonProperty("tag3")]
        public string Tag3 { get; set; }

        [JsonProperty("item_detail_charges")]
        public double? ItemDetailCharges { get; set; }

        [JsonProperty("tax")]
        public string Tax { get; set; }

        [JsonProperty("item_total")]
        public double? ItemTotal { get; set; }

        /// <summary>
        /// The federal, provincial and total tax amounts are kept as given; this class does not
        /// check that the two parts add up to TotalTaxAmount.
        /// </summary>
        [JsonProperty("fed_tax_amount")]
        public double? FedTaxAmount { get; set; }

        [JsonProperty("prov_tax_amount")]
        public double? ProvTaxAmount { get; set; }

        [JsonProperty("total_tax_amount")]
        public double? TotalTaxAmount { get; set; }

        [JsonProperty("item_net_total")]
        public double? ItemNetTotal { get; set; }

        /// <summary>
        /// The popup options bind from JSON but are not written by this class's
        /// ToMutableDictionary.
        /// </summary>
        [JsonProperty("item_popup_list")]
        public List<ItemPopupList> ItemPopupList { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Writes just three entries: item_net_total and total_tax_amount, each with null stored as
        /// 0, and status. Names, quantities, prices, the split taxes and the popup list are left
        /// out, so code that reads this dictionary sees only these three keys. For example,
        /// ItemNetTotal 20.0, TotalTaxAmount null and a status string give item_net_total 20.0,
        /// total_tax_amount 0 and that status.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            // Create a new MutableDictionaryObject
            var dictionary = new MutableDictionaryObject();

            // Set values in the dictionary based on your properties
                  dictionary.SetDouble("item_net_total", ItemNetTotal ?? 0);
            dictionary.SetDouble("total_tax_amount", TotalTaxAmount ?? 0);
            dictionary.SetString("status", Status);

            return dictionary;
        }
    }

    /// <summary>
    /// One option from an item's popup, with its section, price, quantity, total and a nullable
    /// checked flag.
    /// </summary>
    public class ItemPopupList:IConvertibleToDictionary
    {

        [JsonProperty("condition_price")]
        public double? ConditionPrice { get; set; }

        [JsonProperty("section_type")]
        public string SectionType { get; set; }

        [JsonProperty("item_sp_id")]
        public string ItemSpId { get; set; }

        [JsonProperty("item_sp_name")]
        public string ItemSpName { get; set; }

        [JsonProperty("section_name")]
        public string SectionName { get; set; }

        [JsonProperty("quantity")]
        public int? Quantity { get; set; }

        [JsonProperty("total_amount")]
        public double? TotalAmount { get; set; }

        /// <summary>
        /// CheckedItem is a nullable bool, so a missing key leaves it null rather than false.
        /// </summary>
        [JsonProperty("checked_item")]
        public bool? CheckedItem { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Copies condition_price, with null stored as 0, plus section_type and status. The ids,
        /// names, quantity, total amount and checked flag are not written to the dictionary.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            // Create a new MutableDictionaryObject
            var dictionary = new MutableDictionaryObject();

            // Set values in the dictionary based on your properties
            dictionary.SetDouble("condition_price", ConditionPrice ?? 0);
            dictionary.SetString("section_type", SectionType);
            dictionary.SetString("status", Status);


            return dictionary;
        }

    }

    /// <summary>
    /// A redo receipt, shaped mostly like BuybackReceiptModel. It differs in several keys: it has
    /// redo_id and invoice_id instead of inv_id, time_entrance instead of time, description instead
    /// of reason, and cus_id instead of customer_id. It adds manager_id and holds refund_items_list
    /// instead of buyback_items.
    /// </summary>
    public class RedoReceiptModel
    {

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// RedoId is a separate key from Id, and the class sets neither from the other.
        /// </summary>
        [JsonProperty("redo_id")]
        public string RedoId { get; set; }

        /// <summary>
        /// The invoice link here is bound from invoice_id, while the buyback receipt uses inv_id,
        /// so the two JSON payloads are not interchangeable.
        /// </summary>
        [JsonProperty("invoice_id")]
        public string InvoiceId { get; set; }

        [JsonProperty("allowed_needle")]
        public string AllowedNeedle { get; set; }

        [JsonProperty("allowed_coupon")]
        public string AllowedCoupon { get; set; }

        [JsonProperty("allowed_full_bill")]
        public string AllowedFullBill { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        /// <summary>
        /// Time of entry is a string bound from time_entrance; there is no plain time key in this
        /// class.
        /// </summary>
        [JsonProperty("time_entrance")]
        public string TimeEntrance { get; set; }

        [JsonProperty("due_date")]
        public string DueDate { get; set; }

        [JsonProperty("due_time")]
        public string DueTime { get; set; }

        [JsonProperty("inv_employee_id")]
        public string InvEmployeeId { get; set; }

        [JsonProperty("inv_employee_name")]
        public string InvEmployeeName { get; set; }

        [JsonProperty("canada_exempt")]
        public string CanadaExempt { get; set; }

        [JsonProperty("province_exempt")]
        public string ProvinceExempt { get; set; }

        [JsonProperty("exempt1")]
        public string Exempt1 { get; set; }

        [JsonProperty("exempt2")]
        public string Exempt2 { get; set; }

        [JsonProperty("discount")]
        public double? Discount { get; set; }

        [JsonProperty("discount_name")]
        public string DiscountName { get; set; }

        [JsonProperty("discount_method")]
        public string DiscountMethod { get; set; }

        [JsonProperty("discount_id")]
        public string DiscountId { get; set; }

        [JsonProperty("customer")]
        public string Customer { get; set; }

        [JsonProperty("customer_tel")]
        public string CustomerTel { get; set; }

        [JsonProperty("customer_email")]
        public string CustomerEmail { get; set; }

        [JsonProperty("telephone")]
        public string Telephone { get; set; }

        [JsonProperty("tax_no")]
        public string TaxNo { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("postal_code")]
        public string PostalCode { get; set; }

        [JsonProperty("rating_desc")]
        public string RatingDesc { get; set; }

        [JsonProperty("rating_link")]
        public string RatingLink { get; set; }

        [JsonProperty("customer_needles")]
        public double? CustomerNeedles { get; set; }

        [JsonProperty("current_needles")]
        public double? CurrentNeedles { get; set; }

        [JsonProperty("sub_total")]
        public double? SubTotal { get; set; }

        [JsonProperty("price_list_id")]
        public string PriceListId { get; set; }

        [JsonProperty("account_type")]
        public string AccountType { get; set; }

        [JsonProperty("referal_or_corp")]
        public string ReferalOrCorp { get; set; }

        [JsonProperty("referal_or_corp_id")]
        public string ReferalOrCorpId { get; set; }

        [JsonProperty("referral_or_corp_name")]
        public string ReferralOrCorpName { get; set; }

        [JsonProperty("corp_emp")]
        public string CorpEmp { get; set; }

        [JsonProperty("corp_po")]
        public string CorpPo { get; set; }

        [JsonProperty("corp_req")]
        public string CorpReq { get; set; }

        [JsonProperty("inv_status")]
        public string InvStatus { get; set; }

        [JsonProperty("inv_partial_status")]
        public string InvPartialStatus { get; set; }

        /// <summary>
        /// Free text is bound from description here, where the buyback receipt uses reason.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("total_inv_bill")]
        public double? TotalInvBill { get; set; }

        [JsonProperty("total_inv_paid")]
        public double? TotalInvPaid { get; set; }

        [JsonProperty("total_after_disc")]
        public double? TotalAfterDisc { get; set; }
        /// <summary>
        /// TotalNeedle is present, but unlike the buyback receipt there is no new_needle field.
        /// </summary>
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
        public string TaxCode { get; set; }

        [JsonProperty("store_id")]
        public string StoreId { get; set; }

        [JsonProperty("branch_name")]
        public string BranchName { get; set; }

        [JsonProperty("employee_id")]
        public string EmployeeId { get; set; }

        [JsonProperty("employee_name")]
        public string EmployeeName { get; set; }

        /// <summary>
        /// The customer id binds only from cus_id, so a payload that sends customer_id leaves CusId
        /// null.
        /// </summary>
        [JsonProperty("cus_id")]
        public string CusId { get; set; }

        [JsonProperty("customer_name")]
        public string CustomerName { get; set; }

        /// <summary>
        /// ManagerId exists only in this receipt; the buyback receipt records approval through its
        /// own string fields instead.
        /// </summary>
        [JsonProperty("manager_id")]
        public string ManagerId { get; set; }

        [JsonProperty("payment_method")]
        public string PaymentMethod { get; set; }

        [JsonProperty("total_items")]
        public int? TotalItems { get; set; }

        [JsonProperty("total_qty")]
        public int? TotalQty { get; set; }

        /// <summary>
        /// Holds the same RefundItemsList element type as BuybackItems, under a different key.
        /// </summary>
        [JsonProperty("refund_items_list")]
        public List<RefundItemsList> RefundItemsList { get; set; }

        [JsonProperty("invoice_payment")]
        public List<RefundPayment> InvoicePayment { get; set; }

        [JsonProperty("invoice_taxes")]
        public List<InvoiceTax> InvoiceTaxes { get; set; }

        [JsonProperty("invoice_wavier")]
        public List<InvoiceWavier> InvoiceWavier { get; set; }

        [JsonProperty("corporate_meta")]
        public List<CorporateMeta> CorporateMeta { get; set; }

        /// <summary>
        /// Statements reuse ActiveStatement, so both receipt types produce the same eight-key
        /// dictionary for each statement.
        /// </summary>
        [JsonProperty("active_statements")]
        public List<ActiveStatement> ActiveStatements { get; set; }

        /// <summary>
        /// As in the buyback receipt, Type is an unchecked string.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
