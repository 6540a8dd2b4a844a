/*
 * Printer receipt body: id, heading, content, priority and status, all strings that default to
 * empty; priority is text, not a number.
 */
namespace GalvoLin.RequestModels
{
    public class PrinterReceiptRequest
    {
        public string id { get; set; } = string.Empty;
        public string heading { get; set; } = string.Empty;
        public string content { get; set; } = string.Empty;
        public string priority { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
    }
}
