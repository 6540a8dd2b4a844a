/*
 * Holds the fields of one payment transaction attached to a refund, bound to snake_case JSON keys
 * by Newtonsoft.Json attributes. It copies them into a Couchbase Lite MutableDictionaryObject
 * under the same keys. As in the refund entry model, conversion writes strings as given and
 * replaces null amounts with 0.
 */
using Newtonsoft.Json;

namespace GalvoLin.Models.Core.VoidReceiptModel
{
    /// <summary>
    /// Has no nested collections, so ToMutableDictionary is a flat copy with no further array
    /// conversion.
    /// </summary>
    public class RefundPayment : IConvertibleToDictionary
    {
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

        [JsonProperty("payment_type")]
        public string? PaymentType { get; set; }

        [JsonProperty("trans_total_amount")]
        public double? TransTotalAmount { get; set; }

        [JsonProperty("auth_code")]
        public string? AuthCode { get; set; }

        [JsonProperty("entry_mode")]
        public string? EntryMode { get; set; }

        [JsonProperty("tendered")]
        public double? Tendered { get; set; }

        /// <summary>
        /// CardBalance is a string, unlike the other amounts, so it is stored with SetString and
        /// gets no 0 fallback when null.
        /// </summary>
        [JsonProperty("card_balance")]
        public string? CardBalance { get; set; }

        /// <summary>
        /// Chains Set calls on one new dictionary. TransAmount, Change, RoundOff, TransTotalAmount
        /// and Tendered use ?? 0. For instance, a payment with Tendered 20 and Change null is
        /// stored with tendered 20 and change 0.
        /// </summary>
        public Couchbase.Lite.MutableDictionaryObject ToMutableDictionary()
        {
            return new Couchbase.Lite.MutableDictionaryObject()
            .SetString("gift_card_ref", this.GiftCardRef)
            .SetDouble("trans_amount", this.TransAmount ?? 0)
            .SetString("trans_ref", this.TransRef)
            .SetDouble("change", this.Change ?? 0)
            .SetDouble("round_off", this.RoundOff ?? 0)
            .SetString("trans_time", this.TransTime)
            .SetString("account_no", this.AccountNo)
            .SetString("trans_date", this.TransDate)
            .SetString("trans_id", this.TransId)
            .SetString("trans_status", this.TransStatus)
            .SetString("trans_type", this.TransType)
            .SetString("trans_source", this.TransSource)
            .SetString("terminal_id", this.TerminalId)
            .SetString("host_response", this.HostResponse)
            .SetString("payment_type", this.PaymentType)
            .SetDouble("trans_total_amount", this.TransTotalAmount ?? 0)
            .SetString("auth_code", this.AuthCode)
            .SetString("entry_mode", this.EntryMode)
            .SetDouble("tendered", this.Tendered ?? 0)
            .SetString("card_balance", this.CardBalance)
            ;
        }


    }



}
