/*
 * Developer settings body naming the POS, store, gateway IP and language, each empty when omitted.
 */
namespace GalvoLin.RequestModels
{
    public class DeveloperSettingsRequest
    {
        public string pos_id { get; set; } = string.Empty;
        public string store_id { get; set; } = string.Empty;
        public string gateway_ip { get; set; } = string.Empty;
        public string language { get; set; } = string.Empty;
    }
}
