/*
 * Customer request bodies: one search string for customer lookup and one for check-in lookup, a
 * single customer id, and the full record sent by SaveCustomersRequest. The save body holds
 * contact, address, tax and status strings, four bool flags, male and female body measurements as
 * doubles, a numeric store credit, and JSON-array strings for reviews and store credit entries.
 */
namespace GalvoLin.RequestModels
{
    public class GetCustomersRequest
    {
        public string search_query { get; set; } = string.Empty;
    }

    public class GetSingleCustomerRequest
    {
        public string customer_id { get; set; } = string.Empty;
    }

    public class GetCheckInCustomersRequest
    {
        public string search_query { get; set; } = string.Empty;
    }

    public class SaveCustomersRequest
    {
        public string customer_id { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string last_name { get; set; } = string.Empty;
        public string email { get; set; } = string.Empty;
        public string contact { get; set; } = string.Empty;
        public string phone { get; set; } = string.Empty;
        public string misc { get; set; } = string.Empty;
        public string customer_type { get; set; } = string.Empty;
        public string customer_class { get; set; } = string.Empty;
        public string gender { get; set; } = string.Empty;
        public string state_province { get; set; } = string.Empty;
        public string address { get; set; } = string.Empty;
        public string city { get; set; } = string.Empty;
        public string zip_code { get; set; } = string.Empty;
        public string complex { get; set; } = string.Empty;
        /// <summary>
        /// Tax rates and exemptions travel as strings here, not numbers.
        /// </summary>
        public string provincial_rate { get; set; } = string.Empty;
        public string canada_rate { get; set; } = string.Empty;
        public string exempt1 { get; set; } = string.Empty;
        public string exempt2 { get; set; } = string.Empty;
        public string key_tags { get; set; } = string.Empty;
        public string urgent_memo { get; set; } = string.Empty;
        public string birthday { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        /// <summary>
        /// The notification flags are stored as "true"/"false" via ToString().ToLower().
        /// </summary>
        public bool promo_notification { get; set; }
        /// <summary>
        /// Non-nullable bools, so an omitted flag binds as false.
        /// </summary>
        public bool point_feature { get; set; }
        public bool email_notification { get; set; }
        public bool sms_notification { get; set; }
        /// <summary>
        /// Measurements are non-nullable doubles that default to 0, so an omitted measurement can't
        /// be told apart from one sent as 0.
        /// </summary>
        public double male_neck { get; set; }
        public double male_full_chest { get; set; }
        public double male_front_chest_area { get; set; }
        public double male_back_chest { get; set; }
        public double male_full_shoulder { get; set; }
        public double male_blazer_sleeve { get; set; }
        public double male_bicep { get; set; }
        public double male_wrist { get; set; }
        public double male_trouser_outseam { get; set; }
        public double male_thigh { get; set; }
        public double male_knee { get; set; }
        public double male_hips { get; set; }
        public double male_half_back_length { get; set; }
        /// <summary>
        /// Female measurements follow the same rule. Property names such as female_over_brust are
        /// the names the JSON binds to, so they must stay as spelled.
        /// </summary>
        public double female_neck { get; set; }
        public double female_over_brust { get; set; }
        public double female_brust { get; set; }
        public double female_under_bust { get; set; }
        public double female_waist { get; set; }
        public double female_hips { get; set; }
        public double female_neck_heal { get; set; }
        public double female_arm_length { get; set; }
        public double female_shoulder_seam { get; set; }
        public double female_bicep { get; set; }
        public double female_forearm { get; set; }
        public double female_wrist { get; set; }
        /// <summary>
        /// A single number, separate from the store_credit JSON array below.
        /// </summary>
        public double cust_store_credit { get; set; }
        /// <summary>
        /// reviews and store_credit are JSON arrays sent as strings. They default to "[]" so an
        /// omitted field parses as an empty array: the controller's ?? "[]" never fires, because
        /// NullToEmptyStrings has already turned null into "", which JArray.Parse rejects.
        /// </summary>
        public string reviews { get; set; } = "[]";
        public string store_credit { get; set; } = "[]";
    }
}
