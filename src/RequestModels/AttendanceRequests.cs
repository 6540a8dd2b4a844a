/*
 * Attendance request bodies: a start date for listing, a save with record id, associate, PIN and
 * image strings, and a PIN-only check.
 */
namespace GalvoLin.RequestModels
{
    public class GetAttendanceRequest
    {
        public string date_from { get; set; } = string.Empty;
    }

    public class SaveAttendanceRequest
    {
        public string id { get; set; } = string.Empty;
        public string associate_id { get; set; } = string.Empty;
        public string pin { get; set; } = string.Empty;
        public string image { get; set; } = string.Empty;
    }

    public class GetPinVerfication
    {
        public string pin { get; set; } = string.Empty;
    }
}
