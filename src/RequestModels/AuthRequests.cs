/*
 * Login body: a store id and its password, both empty when omitted.
 */
namespace GalvoLin.RequestModels
{
    public class LoginRequest
    {
        public string store_id { get; set; } = string.Empty;
        public string password { get; set; } = string.Empty;
    }
}
