namespace GalvoLin.RequestModels
{
    public class GetRefOrCorpRequest
    {
        public string customer_id { get; set; } = string.Empty;
    }

    public class ReceiptRequest
    {
        /// <summary>
        /// The receipt as a JSON string; CheckInRepo.createReceipt parses it.
        /// </summary>
        public string receipt { get; set; } = string.Empty;
    }
}
