/*
 * Records one payment against an invoice, including card-terminal transaction details, and
 * flattens it into a Couchbase Lite mutable dictionary. Every dictionary key repeats the
 * property's JSON name, so the JSON form and the stored dictionary share one set of field names. A
 * new property needs both an attribute and a matching Set call to appear in both forms.
 */
using Couchbase.Lite;
using Newtonsoft.Json;

namespace GalvoLin.Models.Core.InvoiceModel;

public class InvoicePayment : IConvertibleToDictionary
{
    [JsonProperty("invoice_id")]
    public string? InvoiceId { get; set; }

    [JsonProperty("payment_type")]
    public string? PaymentType { get; set; }

    [JsonProperty("amount")]
    public double? Amount { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("time")]
    public string? Time { get; set; }

    [JsonProperty("created_by")]
    public string? CreatedBy { get; set; }

    [JsonProperty("created_date")]
    public string? CreatedDate { get; set; }

    [JsonProperty("created_time")]
    public string? CreatedTime { get; set; }

    [JsonProperty("gift_card_ref")]
    public string? GiftCardRef { get; set; }

    [JsonProperty("trans_amount")]
    public double? TransAmount { get; set; }

    [JsonProperty("trans_ref")]
    public string? TransRef { get; set; }

    [JsonProperty("change")]
    public double? Change { get; set; }

    [JsonProperty("round_off")]
    public double? RoundOff { get; set; }

    [JsonProperty("trans_time")]
    public string? TransTime { get; set; }

    [JsonProperty("account_no")]
    public string? AccountNo { get; set; }

    [JsonProperty("trans_date")]
    public string? TransDate { get; set; }

    [JsonProperty("trans_id")]
    public string? TransId { get; set; }

    [JsonProperty("trans_status")]
    public string? TransStatus { get; set; }

    [JsonProperty("trans_type")]
    public string? TransType { get; set; }

    [JsonProperty("trans_source")]
    public string? TransSource { get; set; }

    [JsonProperty("terminal_id")]
    public string? TerminalId { get; set; }

    [JsonProperty("host_response")]
    public string? HostResponse { get; set; }

    [JsonProperty("trans_total_amount")]
    public double? TransTotalAmount { get; set; }

    [JsonProperty("auth_code")]
    public string? AuthCode { get; set; }

    [JsonProperty("entry_mode")]
    public string? EntryMode { get; set; }

    [JsonProperty("tendered")]
    public double? Tendered { get; set; }

    /// <summary>
    /// Card balance is a string, unlike the other amounts, so it is written with SetString and
    /// keeps whatever text it was given.
    /// </summary>
    [JsonProperty("card_balance")]
    public string? CardBalance { get; set; }

    /// <summary>
    /// Writes one entry per property in declaration order. Numeric fields go through
    /// GetValueOrDefault, so every nullable double lands as a number even when unset.
    /// </summary>
    public MutableDictionaryObject ToMutableDictionary()
    {
        var dictionary = new MutableDictionaryObject();
        dictionary.SetString("invoice_id", InvoiceId);
        dictionary.SetString("payment_type", PaymentType);
        // A null Amount becomes 0. For example, Amount = null with Tendered = 20 is stored as
        // amount 0 and tendered 20, which cannot be told apart from a real zero payment.
        dictionary.SetDouble("amount", Amount.GetValueOrDefault());
        dictionary.SetString("description", Description);
        dictionary.SetString("time", Time);
        dictionary.SetString("created_by", CreatedBy);
        dictionary.SetString("created_date", CreatedDate);
        dictionary.SetString("created_time", CreatedTime);
        dictionary.SetString("gift_card_ref", GiftCardRef);
        dictionary.SetDouble("trans_amount", TransAmount.GetValueOrDefault());
        dictionary.SetString("trans_ref", TransRef);
        // Change and RoundOff follow the same rule: missing values become 0 instead of being left
        // out.
        dictionary.SetDouble("change", Change.GetValueOrDefault());
        dictionary.SetDouble("round_off", RoundOff.GetValueOrDefault());
        dictionary.SetString("trans_time", TransTime);
        dictionary.SetString("account_no", AccountNo);
        dictionary.SetString("trans_date", TransDate);
        dictionary.SetString("trans_id", TransId);
        dictionary.SetString("trans_status", TransStatus);
        dictionary.SetString("trans_type", TransType);
        dictionary.SetString("trans_source", TransSource);
        dictionary.SetString("terminal_id", TerminalId);
        dictionary.SetString("host_response", HostResponse);
        // TransTotalAmount is stored separately from TransAmount and Amount, and nothing here
        // checks that the three agree.
        dictionary.SetDouble("trans_total_amount", TransTotalAmount.GetValueOrDefault());
        dictionary.SetString("auth_code", AuthCode);
        dictionary.SetString("entry_mode", EntryMode);
        dictionary.SetDouble("tendered", Tendered.GetValueOrDefault());
        dictionary.SetString("card_balance", CardBalance);
        return dictionary;
    }
}
