/*
 * Holds one attendance entry as flat string fields, including clock-in and clock-out times,
 * pictures and who recorded each. Every field starts as an empty string rather than null.
 */
namespace GalvoLin.Models
{
    public class AttendanceModel
    {
        public string branch_id { get; set; } = string.Empty;

        public string status { get; set; } = string.Empty;

        public string type { get; set; } = string.Empty;

        public string id { get; set; } = string.Empty;

        public string employee_id { get; set; } = string.Empty;

        /// <summary>
        /// time_in and time_out are plain strings, so any parsing or comparison of times is left to
        /// the code that reads them.
        /// </summary>
        public string time_in { get; set; } = string.Empty;

        public string time_out { get; set; } = string.Empty;

        public string date { get; set; }  = string.Empty;

        public string manager_id { get; set; } = string.Empty;

        public string employee_name  { get; set; } = string.Empty;

        public string job_class  { get; set; } = string.Empty;

        public string branch_name  { get; set; } = string.Empty;

        public string picture_in  { get; set; } = string.Empty;

        public string picture_out { get; set; } = string.Empty;

        public string time_in_by { get; set; } = string.Empty;

        public string time_out_by { get; set; } = string.Empty;

        public string employee_firstname { get; set; } = string.Empty;
    }
}
