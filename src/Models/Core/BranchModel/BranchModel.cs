/*
 * Maps one branch JSON record onto nullable, typed properties through Newtonsoft attributes. The
 * attribute strings, not the C# names, decide which keys bind, so they must match the incoming
 * keys character for character. Keys that are absent leave their property null, which lets callers
 * tell "not sent" from zero. Serializing the object writes the same keys back out.
 */
using Newtonsoft.Json;

namespace GalvoLin.Models.Core.BranchModel
{
    public class BranchModel
    {
        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("updated_date")]
        public string? UpdatedDate { get; set; }

        [JsonProperty("created_date")]
        public string? CreatedDate { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("address")]
        public string? Address { get; set; }

        [JsonProperty("city")]
        public string? City { get; set; }

        /// <summary>
        /// Kept as a string, so any flag-like check on it is a string comparison done by callers.
        /// </summary>
        [JsonProperty("is_admin")]
        public string? IsAdmin { get; set; }

        [JsonProperty("code")]
        public string? Code { get; set; }

        [JsonProperty("mall")]
        public string? Mall { get; set; }

        [JsonProperty("telephone")]
        public string? Telephone { get; set; }

        [JsonProperty("contact")]
        public string? Contact { get; set; }

        [JsonProperty("province")]
        public string? Province { get; set; }

        [JsonProperty("postalcode")]
        public string? Postalcode { get; set; }

        [JsonProperty("ll")]
        public string? Ll { get; set; }

        [JsonProperty("sqft")]
        public string? Sqft { get; set; }

        [JsonProperty("branch_password")]
        public string? BranchPassword { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft stores whatever arrives: primitives as CLR values, and
        /// nested objects or arrays as JToken instances. Callers must check the runtime type before
        /// use.
        /// </summary>
        [JsonProperty("tax_name")]
        public object? TaxName { get; set; }

        [JsonProperty("email_address")]
        public string? EmailAddress { get; set; }

        /// <summary>
        /// These rates are doubles, while the hour and count fields below are nullable ints.
        /// </summary>
        [JsonProperty("pst")]
        public double? Pst { get; set; }

        [JsonProperty("gst")]
        public double? Gst { get; set; }

        /// <summary>
        /// This block of int? fields accepts whole numbers. A missing key leaves each one null
        /// rather than 0.
        /// </summary>
        [JsonProperty("regular_hrs")]
        public int? RegularHrs { get; set; }

        [JsonProperty("service_date")]
        public string? ServiceDate { get; set; }

        [JsonProperty("cost_center")]
        public string? CostCenter { get; set; }

        [JsonProperty("overtime")]
        public int? Overtime { get; set; }

        /// <summary>
        /// The JSON key is spelled "birhtday" while the property is Birthday. Changing the string
        /// would stop incoming values from binding, and serialization writes the key with this
        /// spelling.
        /// </summary>
        [JsonProperty("birhtday")]
        public int? Birthday { get; set; }

        [JsonProperty("stat_hol")]
        public int? StatHol { get; set; }

        [JsonProperty("statwork")]
        public int? Statwork { get; set; }

        [JsonProperty("meetcon")]
        public int? Meetcon { get; set; }

        [JsonProperty("personel")]
        public int? Personel { get; set; }

        [JsonProperty("sickhrs")]
        public int? Sickhrs { get; set; }

        [JsonProperty("vacations")]
        public int? Vacations { get; set; }

        [JsonProperty("bereavmt")]
        public int? Bereavmt { get; set; }

        [JsonProperty("training")]
        public int? Training { get; set; }

        [JsonProperty("tax_code")]
        public string? TaxCode { get; set; }

        [JsonProperty("default_schedule")]
        public string? DefaultSchedule { get; set; }

        /// <summary>
        /// DailyHrs is an int, but BreakHrs further down is a double, so the two carry different
        /// precision.
        /// </summary>
        [JsonProperty("daily_hrs")]
        public int? DailyHrs { get; set; }

        [JsonProperty("overtime_rate")]
        public double? OvertimeRate { get; set; }

        [JsonProperty("region")]
        public string? Region { get; set; }

        /// <summary>
        /// Tax criteria and values come in numbered pairs: criteria 1 goes with value 1, and
        /// criteria 2 with value 2.
        /// </summary>
        [JsonProperty("tax_criteria_1")]
        public string? TaxCriteria1 { get; set; }

        [JsonProperty("tax_value_1")]
        public double? TaxValue1 { get; set; }

        [JsonProperty("tax_criteria_2")]
        public string? TaxCriteria2 { get; set; }

        [JsonProperty("tax_value_2")]
        public double? TaxValue2 { get; set; }

        [JsonProperty("break_hrs")]
        public double? BreakHrs { get; set; }

        [JsonProperty("enable_email_sms")]
        public string? EnableEmailSms { get; set; }

        [JsonProperty("store_magic")]
        public int? StoreMagic { get; set; }

        [JsonProperty("rating_desc")]
        public string? RatingDesc { get; set; }

        [JsonProperty("rating_link")]
        public string? RatingLink { get; set; }

        [JsonProperty("account_no")]
        public string? AccountNo { get; set; }

        [JsonProperty("location_id")]
        public string? LocationId { get; set; }

        [JsonProperty("merchant_id")]
        public string? MerchantId { get; set; }

        [JsonProperty("tax_code_ns")]
        public string? TaxCodeNs { get; set; }

        [JsonProperty("tc_fed_ex_ns")]
        public string? TcFedExNs { get; set; }

        [JsonProperty("tc_prov_ex_ns")]
        public string? TcProvExNs { get; set; }

        [JsonProperty("tc_both_ex_ns")]
        public string? TcBothExNs { get; set; }

        /// <summary>
        /// Unlike the other rates, this one is a string, so any numeric parsing is left to the
        /// caller.
        /// </summary>
        [JsonProperty("exchange_rate")]
        public string? ExchangeRate { get; set; }

        [JsonProperty("stat_holiday_rate")]
        public double? StatHolidayRate { get; set; }

    }
}
