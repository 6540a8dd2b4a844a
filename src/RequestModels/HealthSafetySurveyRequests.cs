namespace GalvoLin.RequestModels
{
    public class GetSafetySurveyRequest
    {
        public string filter { get; set; } = string.Empty;
        public string dateFrom { get; set; } = string.Empty;
        public string dateTo { get; set; } = string.Empty;
        /// <summary>
        /// 1-based page number; defaults to the first page when omitted.
        /// </summary>
        public int currentPage { get; set; } = 1;
    }

    public class NewSurveyRequest
    {
        public string id { get; set; } = string.Empty;
        public string associateId { get; set; } = string.Empty;
        public string associateName { get; set; } = string.Empty;
        /// <summary>
        /// JSON array of SurveyQuestion as a string; the controller deserializes it with
        /// JsonConvert.
        /// </summary>
        public string surveyQuestions { get; set; } = string.Empty;
    }
}
