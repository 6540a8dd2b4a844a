/*
 * Maps an announcement record to and from JSON through Newtonsoft attributes, which bind each
 * snake_case key to a PascalCase property.
 */
using Newtonsoft.Json;

namespace GalvoLin.Models.DashboardModel
{
    public class DashbaordAnnouncementModel
    {
        [JsonProperty("branch_id")]
        public string BranchId { get; set; }

        [JsonProperty("time")]
        public string Time { get; set; }

        [JsonProperty("created_date")]
        public string CreatedDate { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// The key is spelled annoucement_id, and the stored key must match it exactly, or the
        /// property is left null on read.
        /// </summary>
        [JsonProperty("annoucement_id")]
        public string AnnoucementId { get; set; }

        [JsonProperty("notification")]
        public string Notification { get; set; }

        [JsonProperty("manager_id")]
        public string ManagerId { get; set; }

        [JsonProperty("employee_name")]
        public string EmployeeName { get; set; }

        [JsonProperty("employee_firstname")]
        public string EmployeeFirstname { get; set; }

        [JsonProperty("mall")]
        public string Mall { get; set; }
        
        /// <summary>
        /// is_admin is read as a string rather than a bool, so callers compare it against text
        /// values.
        /// </summary>
        [JsonProperty("is_admin")]
        public string isAdmin { get; set; }
    }
}
