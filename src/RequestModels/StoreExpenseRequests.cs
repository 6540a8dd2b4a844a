namespace GalvoLin.RequestModels
{
    public class GetExpenseRequest
    {
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        /// <summary>
        /// 1-based page number; defaults to the first page when omitted.
        /// </summary>
        public int current_page { get; set; } = 1;
    }

    public class SaveExpenseRequest
    {
        public string id { get; set; } = string.Empty;
        public string associate_id { get; set; } = string.Empty;
        public string reason { get; set; } = string.Empty;
        public double? amount { get; set; }
    }
}
