/*
 * Describes a customer record as read from JSON. It holds contact and address details, exemption
 * and preference flags as strings, body measurements as nullable doubles, and lists of review and
 * store-credit entries. CustomerModel has no conversion to Couchbase Lite itself. Only the nested
 * CustomerReview and StoreCredit types write themselves into new MutableDictionaryObject
 * instances, using the same keys as their JsonProperty attributes. Values are held as received,
 * with no validation or derivation.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Couchbase.Lite;
namespace GalvoLin.Models.Core.CustomerModel
{
    /// <summary>
    /// A flat customer record whose JSON keys are fixed by the JsonProperty attributes, not by the
    /// property names.
    /// </summary>
    public class CustomerModel
    {
        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("created_date")]
        public string? CreatedDate { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("updated_date")]
        public string? UpdatedDate { get; set; }

        /// <summary>
        /// Read through DynamicToStringConverter and starting as an empty string, so the property
        /// is non-null unless JSON or a caller sets null.
        /// </summary>
        [JsonProperty("branch_id")]
        [JsonConverter(typeof(DynamicToStringConverter))]
        public string BranchId { get; set; } = string.Empty;

        [JsonProperty("address")]
        public string? Address { get; set; }

        [JsonProperty("city")]
        public string? City { get; set; }

        [JsonProperty("contact")]
        public string? Contact { get; set; }

        [JsonProperty("customer_id")]
        public string? CustomerId { get; set; }

        [JsonProperty("first_name")]
        public string? FirstName { get; set; }

        [JsonProperty("last_name")]
        public string? LastName { get; set; }

        [JsonProperty("gender")]
        public string? Gender { get; set; }

        [JsonProperty("company_name")]
        public string? CompanyName { get; set; }

        [JsonProperty("phone")]
        public string? Phone { get; set; }

        [JsonProperty("birthday")]
        public string? Birthday { get; set; }

        [JsonProperty("complex")]
        public string? Complex { get; set; }

        [JsonProperty("state")]
        public string? State { get; set; }

        [JsonProperty("zip_code")]
        public string? ZipCode { get; set; }

        [JsonProperty("email")]
        public string? Email { get; set; }

        [JsonProperty("urgent_memo")]
        public string? UrgentMemo { get; set; }

        [JsonProperty("customer_type")]
        public string? CustomerType { get; set; }

        /// <summary>
        /// Exemption and preference flags are strings rather than booleans. This class fixes no
        /// accepted values, so any comparison must match the stored text exactly.
        /// </summary>
        [JsonProperty("hst_exempt")]
        public string? HstExempt { get; set; }

        [JsonProperty("pst_exempt")]
        public string? PstExempt { get; set; }

        [JsonProperty("exempt1")]
        public string? Exempt1 { get; set; }

        [JsonProperty("exempt2")]
        public string? Exempt2 { get; set; }

        [JsonProperty("key_tags")]
        public string? KeyTags { get; set; }

        [JsonProperty("customer_class")]
        public string? CustomerClass { get; set; }

        [JsonProperty("points_feature")]
        public string? PointsFeature { get; set; }

        [JsonProperty("enable_email")]
        public string? EnableEmail { get; set; }

        [JsonProperty("promotion")]
        public string? Promotion { get; set; }

        [JsonProperty("text_msg")]
        public string? TextMsg { get; set; }

        /// <summary>
        /// Measurements are nullable doubles, so null means not recorded and stays distinct from 0.
        /// </summary>
        [JsonProperty("male_neck")]
        public double? MaleNeck { get; set; }

        [JsonProperty("male_full_chest")]
        public double? MaleFullChest { get; set; }

        [JsonProperty("male_back_chest")]
        public double? MaleBackChest { get; set; }

        [JsonProperty("male_bicep")]
        public double? MaleBicep { get; set; }

        [JsonProperty("male_wrist")]
        public double? MaleWrist { get; set; }

        [JsonProperty("male_thigh")]
        public double? MaleThigh { get; set; }

        [JsonProperty("male_knee")]
        public double? MaleKnee { get; set; }

        [JsonProperty("male_hips")]
        public double? MaleHips { get; set; }

        [JsonProperty("male_blazer_sleeve")]
        public double? MaleBlazerSleeve { get; set; }

        [JsonProperty("male_front_chest_area")]
        public double? MaleFrontChestArea { get; set; }

        [JsonProperty("male_full_shoulder")]
        public double? MaleFullShoulder { get; set; }

        /// <summary>
        /// The JSON key reads lenght while the property reads Length. Newtonsoft binds only the key
        /// in the attribute, so changing that key string would stop JSON that uses the current key
        /// from filling this property.
        /// </summary>
        [JsonProperty("male_half_back_lenght")]
        public double? MaleHalfBackLength { get; set; }

        [JsonProperty("male_trouser_outseam")]
        public double? MaleTrouserOutseam { get; set; }

        [JsonProperty("female_neck")]
        public double? FemaleNeck { get; set; }

        [JsonProperty("female_brust")]
        public double? FemaleBrust { get; set; }

        [JsonProperty("female_waist")]
        public double? FemaleWaist { get; set; }

        [JsonProperty("female_hips")]
        public double? FemaleHips { get; set; }

        [JsonProperty("female_neck_heel")]
        public double? FemaleNeckHeel { get; set; }

        [JsonProperty("female_bicep")]
        public double? FemaleBicep { get; set; }

        [JsonProperty("female_forearm")]
        public double? FemaleForearm { get; set; }

        [JsonProperty("female_wrist")]
        public double? FemaleWrist { get; set; }

        [JsonProperty("female_arm_length")]
        public double? FemaleArmLength { get; set; }

        [JsonProperty("female_over_brust")]
        public double? FemaleOverBrust { get; set; }

        [JsonProperty("female_shoulder_seam")]
        public double? FemaleShoulderSeam { get; set; }

        [JsonProperty("female_under_bust")]
        public double? FemaleUnderBust { get; set; }

        [JsonProperty("last_sale_old")]
        public string? LastSaleOld { get; set; }

        /// <summary>
        /// Both lists are nullable, so a customer without reviews or credits may hold null rather
        /// than an empty list; readers need to check before iterating.
        /// </summary>
        [JsonProperty("customer_reviews")]
        public List<CustomerReview>? CustomerReviews { get; set; }

        [JsonProperty("store_credit")]
        public List<StoreCredit>? StoreCredit { get; set; }

        /// <summary>
        /// CustStoreCredit is a separate double that this class never sums from the StoreCredit
        /// entries. For example, entries of "10" and "5" leave it at whatever value was assigned.
        /// </summary>
        [JsonProperty("cust_store_credit")]
        public double? CustStoreCredit { get; set; }
    }

    /// <summary>
    /// One visit note with a mood, text, and visit date and time, all held as strings.
    /// </summary>
    public class CustomerReview : IConvertibleToDictionary
    {
        [JsonProperty("customer_mood")]
        public string? CustomerMood { get; set; }

        [JsonProperty("note")]
        public string? Note { get; set; }

        [JsonProperty("visit_date")]
        public string? VisitDate { get; set; }

        [JsonProperty("visit_time")]
        public string? VisitTime { get; set; }

        /// <summary>
        /// Creates a new dictionary with the four strings under their JSON keys. Nothing is
        /// defaulted, so null properties are passed as they are.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();
            dictionary.SetString("customer_mood", CustomerMood);
            dictionary.SetString("note", Note);
            dictionary.SetString("visit_date", VisitDate);
            dictionary.SetString("visit_time", VisitTime);
            return dictionary;
        }
    }

    /// <summary>
    /// One store-credit entry. Amount is declared as a string and read through
    /// DynamicToStringConverter, so arithmetic on it needs parsing first.
    /// </summary>
    public class StoreCredit : IConvertibleToDictionary
    {
        [JsonProperty("amount")]
        [JsonConverter(typeof(DynamicToStringConverter))]
        public string? Amount { get; set; }

        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("store_id")]
        public string? StoreId { get; set; }

        /// <summary>
        /// Writes amount with SetString, so the stored value is text rather than a number; a caller
        /// summing credits must parse it, for example "12.50" to 12.5.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();
            dictionary.SetString("amount", Amount);
            dictionary.SetString("date", Date);
            dictionary.SetString("store_id", StoreId);
            return dictionary;
        }
    }
}
