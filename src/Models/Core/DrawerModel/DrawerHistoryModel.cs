using System;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using Couchbase.Lite;

namespace GalvoLin.Models.Core.DrawerModel
{
    public class DrawerHistoryModel
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("employee_id")]
        public string? EmployeeId { get; set; }

        [JsonProperty("branch_id")]
        public string? BranchId { get; set; }

        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("time")]
        public string? Time { get; set; }

        [JsonProperty("reason")]
        public string? Reason { get; set; }

        [JsonProperty("source")]
        public string? Source { get; set; }

        [JsonProperty("updated_date")]
        public string? UpdatedDate { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        /// <summary>
        /// Converts a DrawerHistoryModel instance to a MutableDocument, preparing it for storage or further operations.
        /// </summary>
        /// <param name="d">The MutableDocument to which the properties are copied.</param>
        /// <returns>A MutableDocument that represents the current state of the DrawerHistoryModel.</returns>
        public MutableDocument ToDocument(MutableDocument d)
        {
            d.SetString("id", Id);
            d.SetString("employee_id", EmployeeId);
            d.SetString("branch_id", BranchId);
            d.SetString("date", Date);
            d.SetString("time", Time);
            d.SetString("reason", Reason);
            d.SetString("source", Source);
            d.SetString("updated_date", UpdatedDate);
            d.SetString("type", Type);

            return d;
        }
    }
}
