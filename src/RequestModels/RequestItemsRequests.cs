namespace GalvoLin.RequestModels
{
    public class SearchTicketRequest
    {
        /// <summary>
        /// No default, so the controller's fallback to the signed-in store applies when it is
        /// omitted.
        /// </summary>
        public string filter_branch { get; set; }
        public string date1 { get; set; } = string.Empty;
        public string date2 { get; set; } = string.Empty;
        public string filter { get; set; } = string.Empty;
        public string type { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class CreateTicketRequest
    {
        public string employee_id { get; set; } = string.Empty;
        public string request_type { get; set; } = string.Empty;
        public string urgency_level { get; set; } = string.Empty;
        public string description { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        public string hq_status { get; set; } = string.Empty;
        public string item_name { get; set; } = string.Empty;
        /// <summary>
        /// JSON array of CatList as a string; the controller deserializes it with JsonConvert.
        /// </summary>
        public string cat_list { get; set; } = string.Empty;
    }

    public class UpdateTicketRequest
    {
        public string id { get; set; } = string.Empty;
        public string employee_id { get; set; } = string.Empty;
        public string request_type { get; set; } = string.Empty;
        public string urgency_level { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        public string item_name { get; set; } = string.Empty;
        /// <summary>
        /// JSON array of CatList as a string; the controller deserializes it with JsonConvert.
        /// </summary>
        public string cat_list { get; set; } = string.Empty;
    }

    public class AddCommentRequest
    {
        public string id { get; set; } = string.Empty;
        public string description { get; set; } = string.Empty;
    }

    public class SeenCommentRequest
    {
        public string id { get; set; } = string.Empty;
    }
}
