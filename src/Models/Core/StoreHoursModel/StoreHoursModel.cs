using Couchbase.Lite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GalvoLin.Modules;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GalvoLin.Models.Core.StoreHoursModel
{
    /// <summary>
    /// Lets approve_hrs, hourly_rate and magic_no accept a JSON number, a numeric string or null,
    /// reading anything it can't parse as 0 instead of failing the whole deserialization.
    /// </summary>
    public sealed class ParseFlexibleDoubleConverter : JsonConverter<double?>
    {
        /// <summary>
        /// Writes a plain JSON number or null, so a value that was read from a string goes back out
        /// as a number.
        /// </summary>
        public override void WriteJson(JsonWriter writer, double? value, JsonSerializer serializer)
        {
            if (value.HasValue) writer.WriteValue(value.Value);
            else writer.WriteNull();
        }

        public override double? ReadJson(JsonReader reader, Type objectType, double? existingValue, bool hasExistingValue, JsonSerializer? serializer)
        {
            // Null is the only input that yields null; every other token produces a number.
            if (reader.TokenType == JsonToken.Null) return null;

            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);

                case JsonToken.String:
                    var s = (string?)reader.Value;
                    // Empty or blank text gives 0, not null.
                    if (string.IsNullOrWhiteSpace(s)) return 0;
                    // Invariant parsing is tried first, without thousands separators, so "1,5"
                    // falls through to the current-culture attempt instead of reading as 15.
                    if (double.TryParse(s, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var dInv)) return dInv;
                    // The fallback uses the machine's culture and allows thousands separators:
                    // under en-US, "1,234.5" fails the invariant attempt because of the comma and
                    // parses here as 1234.5.
                    if (double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out var d)) return d;
                    // Text neither attempt can parse, such as "n/a", yields 0.
                    return 0;

                default:
                    // Booleans, dates and any other token kinds also give 0.
                    return 0;
            }
        }
    }

    /// <summary>
    /// One row of logged time for an employee, stored as a dictionary element of the parent's
    /// hours_list array.
    /// </summary>
    public class HoursListModel : IConvertibleToDictionary 
    {
        [JsonProperty("counter_id")] public int? CounterId { get; set; }
        [JsonProperty("logged_date")] public string? LoggedDate { get; set; }
        [JsonProperty("pay_code")] public string? PayCode { get; set; }
        [JsonProperty("logged_in")] public string? LoggedIn { get; set; }
        [JsonProperty("logged_out")] public string? LoggedOut { get; set; }
        [JsonProperty("total_hrs")] public string? TotalHrs { get; set; }
        [JsonProperty("break_timing")] public string? BreakTiming { get; set; }
        /// <summary>
        /// Through the converter, "7.5" and 7.5 both read as 7.5, and blank text reads as 0.
        /// </summary>
        [JsonProperty("approve_hrs"), JsonConverter(typeof(ParseFlexibleDoubleConverter))] public double? ApproveHrs { get; set; }
        [JsonProperty("notes")] public string? Notes { get; set; }
        [JsonProperty("branch_id")] public string? BranchId { get; set; }
        [JsonProperty("branch_name")] public string? BranchName { get; set; }
        [JsonProperty("br_manager_id")] public string? BrManagerId { get; set; }
        [JsonProperty("employee_id")] public string? EmployeeId { get; set; }
        [JsonProperty("employee_name")] public string? EmployeeName { get; set; }
        [JsonProperty("job_class")] public string? JobClass { get; set; }
        [JsonProperty("attendance_id")] public string? AttendanceId { get; set; }
        [JsonProperty("is_adjusted")] public string? IsAdjusted { get; set; }
        [JsonProperty("is_split")] public string? IsSplit { get; set; }
        [JsonProperty("is_changed")] public string? IsChanged { get; set; }
        [JsonProperty("hourly_rate"), JsonConverter(typeof(ParseFlexibleDoubleConverter))] public double? HourlyRate { get; set; }
        [JsonProperty("magic_no"), JsonConverter(typeof(ParseFlexibleDoubleConverter))] public double? MagicNo { get; set; }
        [JsonProperty("created_date")] public string? CreatedDate { get; set; }
        [JsonProperty("created_time")] public string? CreatedTime { get; set; }

        /// <summary>
        /// Null numbers are stored as 0 and 0.0 while null strings pass through unchanged; times,
        /// dates and flags such as is_split remain text.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dic = new MutableDictionaryObject();

            dic.SetInt("counter_id", CounterId ?? 0);
            dic.SetString("logged_date", LoggedDate);
            dic.SetString("pay_code", PayCode);
            dic.SetString("logged_in", LoggedIn);
            dic.SetString("logged_out", LoggedOut);
            dic.SetString("total_hrs", TotalHrs);
            dic.SetString("break_timing", BreakTiming);
            dic.SetDouble("approve_hrs", ApproveHrs ?? 0.0);
            dic.SetString("notes", Notes);
            dic.SetString("branch_id", BranchId);
            dic.SetString("branch_name", BranchName);
            dic.SetString("br_manager_id", BrManagerId);
            dic.SetString("employee_id", EmployeeId);
            dic.SetString("employee_name", EmployeeName);
            dic.SetString("job_class", JobClass);
            dic.SetString("attendance_id", AttendanceId);
            dic.SetString("is_adjusted", IsAdjusted);
            dic.SetString("is_split", IsSplit);
            dic.SetString("is_changed", IsChanged);
            dic.SetDouble("hourly_rate", HourlyRate ?? 0.0);
            dic.SetDouble("magic_no", MagicNo ?? 0.0);
            dic.SetString("created_date", CreatedDate);
            dic.SetString("created_time", CreatedTime);

            return dic;
        }
    }
    // StoreHours Model
    public class StoreHoursModel
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("hours_list")] public List<HoursListModel>? HoursList { get; set; }
        [JsonProperty("branch_id")] public string? BranchId { get; set; }
        [JsonProperty("created_date")] public string? CreatedDate { get; set; }
        [JsonProperty("lock_payroll")] public string? LockPayroll { get; set; }
        [JsonProperty("type")] public string? Type { get; set; }
        /// <summary>
        /// A null HoursList prints as an empty count rather than 0.
        /// </summary>
        public override string ToString() =>
           $"StoreHoursModel(id: {Id}, hoursList: {HoursList?.Count}, branchId: {BranchId}, createdDate: {CreatedDate}, lockPayroll: {LockPayroll}, type: {Type})";
    }

    public static class StoreHoursModelExtensions
    {
        /// <summary>
        /// Writes into the document passed in and returns that same instance, so existing keys not
        /// set here are kept.
        /// </summary>
        public static MutableDocument ToDocument(this StoreHoursModel instance, MutableDocument d)
        {
            d.SetString("id", instance.Id);
            d.SetString("branch_id", instance.BranchId);
            d.SetString("created_date", instance.CreatedDate);
            d.SetString("lock_payroll", instance.LockPayroll);
            d.SetString("type", instance.Type);

            // Both branches set hours_list, so the key is always an array and a document read back
            // never lacks it.
            if (instance.HoursList != null && instance.HoursList.Count  > 0)
            {
                var hourlist = new MutableArrayObject();
                foreach (HoursListModel m in instance.HoursList)
                {
                    hourlist.AddDictionary(m.ToMutableDictionary());
                }
                d.SetArray("hours_list", hourlist);
            }
            else
            {
                d.SetArray("hours_list", new MutableArrayObject());
            }
            return d;
        }
        /// <summary>
        /// With no id, Couchbase Lite generates the document id; otherwise the given id is used,
        /// and the fields are then filled by the overload above.
        /// </summary>
        public static MutableDocument ToDocument(this StoreHoursModel instance, string? id = null)
        {
            var d = id == null ? new MutableDocument() : new MutableDocument(id);
            return instance.ToDocument(d);
        }
    }
}
