/*
 * Describes an announcement record read from JSON, with each property bound to a fixed snake_case
 * key, and gives a factory that never returns null. Any key missing from the input leaves its
 * property at its default.
 */
using Newtonsoft.Json;

namespace GalvoLin.Models.Core.AnnouncementModel
{
    public class AnnouncementModel
    {
        [JsonProperty("branch_id")]
        public string? BranchId { get; set; }

        [JsonProperty("time")]
        public string? Time { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("updated_date")]
        public string? UpdatedDate { get; set; }

        [JsonProperty("created_date")]
        public string? CreatedDate { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("title")]
        public string? Title { get; set; }

        /// <summary>
        /// The key must match the incoming spelling "annoucement_id" exactly, or the ID stays null.
        /// </summary>
        [JsonProperty("annoucement_id")]
        public string? AnnoucementId { get; set; }

        [JsonProperty("notification")]
        public string? Notification { get; set; }

        [JsonProperty("manager_id")]
        public string? ManagerId { get; set; }

        /// <summary>
        /// Starts as an empty list, so JSON without this key yields an empty list rather than null.
        /// </summary>
        [JsonProperty("assigned_branch_id")]
        public List<string> AssignedBranchId { get; set; } = new();

        [JsonProperty("annoucements_type")]
        public string? AnnoucementsType { get; set; }

        public static AnnouncementModel FromJson(string json)
        {
            // Blank input gives an empty model instead of a parser error.
            if (string.IsNullOrWhiteSpace(json)) return new AnnouncementModel();

            // The fallback covers input that parses to null, such as the literal "null"; malformed
            // JSON still throws from the parser.
            return JsonConvert.DeserializeObject<AnnouncementModel>(json) ?? new AnnouncementModel();
        }
    }
}
