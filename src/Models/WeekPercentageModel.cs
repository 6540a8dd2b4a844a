/*
 * Maps one branch's weekly settings to and from JSON through Newtonsoft, with a JsonProperty
 * attribute binding each snake_case key to a PascalCase property. FromJson and ToJson are thin
 * wrappers over JsonConvert and use its default settings, so a round trip keeps the key names
 * given in the attributes.
 */
using Newtonsoft.Json;

namespace GalvoLin.Models
{
    /// <summary>
    /// Weekly capacity settings for one branch. Each weekday pairs an actual value with a
    /// _fore_cast value. All are nullable doubles, as add-schedule saves them, so a missing day
    /// stays null rather than 0.
    /// </summary>
    public class WeekPercentageModel
    {
        /// <summary>
        /// WeekPercentageId, Id and BranchForId are separate keys from BranchId further down, and
        /// the class keeps all four without relating them.
        /// </summary>
        [JsonProperty("week_percentage_id")]
        public string WeekPercentageId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("branch_for_id")]
        public string BranchForId { get; set; }

        [JsonProperty("sunday")]
        public double? Sunday { get; set; }

        [JsonProperty("monday")]
        public double? Monday { get; set; }

        [JsonProperty("tuesday")]
        public double? Tuesday { get; set; }

        [JsonProperty("wednesday")]
        public double? Wednesday { get; set; }

        [JsonProperty("thursday")]
        public double? Thursday { get; set; }

        [JsonProperty("friday")]
        public double? Friday { get; set; }

        [JsonProperty("saturday")]
        public double? Saturday { get; set; }

        [JsonProperty("sunday_fore_cast")]
        public double? SundayForeCast { get; set; }

        [JsonProperty("monday_fore_cast")]
        public double? MondayForeCast { get; set; }

        [JsonProperty("tuesday_fore_cast")]
        public double? TuesdayForeCast { get; set; }

        [JsonProperty("wednesday_fore_cast")]
        public double? WednesdayForeCast { get; set; }

        [JsonProperty("thursday_fore_cast")]
        public double? ThursdayForeCast { get; set; }

        [JsonProperty("friday_fore_cast")]
        public double? FridayForeCast { get; set; }

        [JsonProperty("saturday_fore_cast")]
        public double? SaturdayForeCast { get; set; }

        [JsonProperty("rush_capacity")]
        public double? RushCapacity { get; set; }

        /// <summary>
        /// WeekNo and WeekDate are strings, so ordering weeks by them compares text; for example,
        /// "10" sorts before "9".
        /// </summary>
        [JsonProperty("week_no")]
        public string WeekNo { get; set; }

        [JsonProperty("week_date")]
        public string WeekDate { get; set; }

        [JsonProperty("branch_id")]
        public string BranchId { get; set; }

        [JsonProperty("created_date")]
        public string CreatedDate { get; set; }

        [JsonProperty("updated_date")]
        public string UpdatedDate { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        // Methods to convert to/from JSON
        public static WeekPercentageModel FromJson(string json)
        {
            // Throws a Newtonsoft exception on malformed text and returns null when the input is
            // the JSON literal null. Keys that match no property are ignored under the default
            // settings.
            return JsonConvert.DeserializeObject<WeekPercentageModel>(json);
        }

        public string ToJson()
        {
           // Null properties are written as JSON null, because the default settings include null
           // values.
           return JsonConvert.SerializeObject(this);
        }
    }
}
