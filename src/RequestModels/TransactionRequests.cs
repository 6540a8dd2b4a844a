namespace GalvoLin.RequestModels
{
    /// <summary>
    /// store_code, date_from and date_to have no default, so the controller's fallbacks (signed-in
    /// store, current month) apply when they are omitted.
    /// </summary>
    public class SearchTransactionRequest
    {
        public string store_code { get; set; }
        public string invoice_id { get; set; } = string.Empty;
        public string filter_type { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string date_filter { get; set; } = string.Empty;
    }

    public class SearchForm
    {
        public string keyword { get; set; } = string.Empty;
    }

    /// <summary>
    /// order_items and customer_receipt are JSON strings deserialized with JsonConvert (receipt
    /// model and InvoiceModel).
    /// </summary>
    public class VoidReceiptRequest
    {
        public string inv_status { get; set; } = string.Empty;
        public string drawer_status { get; set; } = string.Empty;
        public string order_items { get; set; } = string.Empty;
        public string customer_receipt { get; set; } = string.Empty;
    }

    public class CustomerSignatureRequest
    {
        public string invoice_id { get; set; } = string.Empty;
        public string save_customer_signature { get; set; } = string.Empty;
        public string customer_pickup_name { get; set; } = string.Empty;
    }

    public class CheckOutReceiptRequest
    {
        public string invoice_id { get; set; } = string.Empty;
        public string drawer_status { get; set; } = string.Empty;
        /// <summary>
        /// InvoiceModel as a JSON string; the controller deserializes it with JsonConvert.
        /// </summary>
        public string receipt { get; set; } = string.Empty;
    }
}
