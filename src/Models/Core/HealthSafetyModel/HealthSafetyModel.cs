using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Couchbase.Lite;
using GalvoLin.Modules;

namespace GalvoLin.Models.Core.HealthSafetyModel
{
    public class HealthSafetyModel
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("store_id")]
        public string? StoreId { get; set; }

        [JsonProperty("store_name")]
        public string? StoreName { get; set; }

        [JsonProperty("store_email")]
        public string? StoreEmail { get; set; }

        [JsonProperty("created_date")]
        public string? CreatedDate { get; set; }

        [JsonProperty("updated_date")]
        public string? UpdatedDate { get; set; }

        [JsonProperty("survey_questions")]
        public List<SurveyQuestion> SurveyQuestions { get; set; } = new List<SurveyQuestion>();

        [JsonProperty("associate_id")]
        public string? AssociateId { get; set; }

        [JsonProperty("associate_name")]
        public string? AssociateName { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        /// <summary>
        /// Parses a JSON string and converts it into a HealthSafetyModel object.
        /// </summary>
        /// <param name="json">The JSON string to parse.</param>
        /// <returns>A HealthSafetyModel object representing the parsed JSON data.</returns>
        public static HealthSafetyModel FromJson(string json)
        {
            // Empty or whitespace input gives an empty model instead of throwing; JSON text "null"
            // also yields an empty model, but malformed JSON still throws from the deserializer.
            return string.IsNullOrWhiteSpace(json)
                ? new HealthSafetyModel()
                : JsonConvert.DeserializeObject<HealthSafetyModel>(json) ?? new HealthSafetyModel();
        }

        /// <summary>
        /// Converts the current instance of the HealthSafetyModel to its JSON string representation.
        /// </summary>
        /// <returns>A JSON string that represents the current object.</returns>
        // Method to convert the instance back to JSON
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    // Extension method to convert HealthSafetyModel to Document
    public static class HealthSafetyModelExtensions
    {
        
        /// <summary>
        /// Converts an HealthSafetyModel instance to a MutableDocument, which can be used for database operations.
        /// </summary>
        /// <param name="instance">The HealthSafetyModel instance to convert.</param>
        /// <param name="d">The MutableDocument to which the instance properties are copied.</param>
        /// <returns>A MutableDocument populated with data from the HealthSafetyModel instance.</returns>
        public static MutableDocument ToDocument(this HealthSafetyModel instance, MutableDocument d)
        {
            // Only the listed keys are set; any other keys already in the document are left as
            // they were.
            d.SetString("id", instance.Id);
            // A null survey list is written as an empty array, so the stored document always has
            // this key as an array.
            d.SetArray("survey_questions", (instance.SurveyQuestions ?? Enumerable.Empty<SurveyQuestion>()).ToMutableArray());
            d.SetString("store_id", instance.StoreId);
            d.SetString("store_name", instance.StoreName);
            d.SetString("store_email", instance.StoreEmail);
            d.SetString("created_date", instance.CreatedDate);
            d.SetString("updated_date", instance.UpdatedDate);
            d.SetString("associate_id", instance.AssociateId);
            d.SetString("associate_name", instance.AssociateName);
            d.SetString("type", instance.Type);

            return d;
        }

    }

    public class QuestionList : IConvertibleToDictionary
    {
        [JsonProperty("question")]
        public string? Question { get; set; }

        [JsonProperty("answer")]
        public string? Answer { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        /// <summary>
        /// Copies a single question and its answer as plain text, nulls kept.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var obj = new MutableDictionaryObject();

            obj.SetString("question", Question);
            obj.SetString("answer", Answer);
            obj.SetString("type", Type);

            return obj;
        }
    }

    public class SurveyQuestion : IConvertibleToDictionary
    {
        [JsonProperty("title")]
        public string? Title { get; set; }

        /// <summary>
        /// Has no initializer, so it can be null after construction or deserialization; the
        /// conversion below handles that.
        /// </summary>
        [JsonProperty("questionList")]
        public List<QuestionList> QuestionList { get; set; }

        /// <summary>
        /// Stores one survey section with its questions nested as an array.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var obj = new MutableDictionaryObject();

            obj.SetString("title", Title);
            // A null question list is stored as an empty array rather than omitted.
            obj.SetArray("questionList", (QuestionList ?? Enumerable.Empty<QuestionList>()).ToMutableArray());

            return obj;
        }
    }

}
