/*
 * Printer setup body: id, name, type and status strings, each empty when omitted.
 */
namespace GalvoLin.RequestModels
{
    public class PrinterSetupRequest
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string type { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
    }
}
