namespace GalvoLin.RequestModels
{
    public class BackroomRequest
    {
        public string week_date { get; set; } = string.Empty;
        /// <summary>
        /// No default, so the controller's fallback to "rack" applies when it is omitted.
        /// </summary>
        public string status { get; set; }
    }

    public class AssociateOrderRequest
    {
        public string invoice_id { get; set; } = string.Empty;
        public string working_status { get; set; } = string.Empty;
        public string req_type { get; set; } = string.Empty;
    }

    /// <summary>
    /// The selected_* fields are JSON arrays sent as strings and parsed with
    /// UtilityHelpers.ParseJsonList.
    /// </summary>
    public class SaveOrderStatusRequest
    {
        public string invoice_id { get; set; } = string.Empty;
        public string pin { get; set; } = string.Empty;
        public string order_action { get; set; } = string.Empty;
        public string selected_items { get; set; } = string.Empty;
        public string selected_order_bills { get; set; } = string.Empty;
        public string selected_service_qty { get; set; } = string.Empty;
        public string selected_service_name { get; set; } = string.Empty;
    }

    public class ScanReceiptRequest
    {
        public string inv_item { get; set; } = string.Empty;
        public string emp_id { get; set; } = string.Empty;
        public string action_type { get; set; } = string.Empty;
    }

    public class PrepOrderRequest
    {
        public string invoice_id { get; set; } = string.Empty;
        public string employee_id { get; set; } = string.Empty;
        public string action_type { get; set; } = string.Empty;
        /// <summary>
        /// JSON array of item ids as a string, parsed with UtilityHelpers.ParseJsonList.
        /// </summary>
        public string item_id { get; set; } = string.Empty;
    }
}
