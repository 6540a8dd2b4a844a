/*
 * Models a schedule document with its branch assignments, free-form conditions and price list
 * entries, each mapped to JSON keys through Newtonsoft attributes. Each of the three classes can
 * also build a Couchbase Lite MutableDictionaryObject with the same keys.
 * ScheduleModel.ToMutableDictionary nests the dictionaries built by ScheduleBranch and
 * SchedulePricelist into arrays. Nullable numbers are written as 0 when unset, while strings pass
 * through as they are. TransactionRepo reads schedules back by round-tripping the stored
 * dictionary through JSON into this class.
 */
using Couchbase.Lite;
using Newtonsoft.Json;

namespace GalvoLin.Models
{
    // Extensions are used to convert to a format that CouchBase can understand
    public class ScheduleModel
    {
        /// <summary>
        /// These JsonProperty names are the same keys ToMutableDictionary writes, so a document
        /// built from that dictionary maps back onto these properties when deserialized with
        /// Newtonsoft.
        /// </summary>
        [JsonProperty("schedule_branches")]
        public List<ScheduleBranch> ScheduleBranches { get; set; } = new();
        /// <summary>
        /// Conditions are kept as untyped objects and copied into the Couchbase array without any
        /// conversion.
        /// </summary>
        [JsonProperty("schedule_conditions")]
        public List<object> ScheduleConditions { get; set; } = new();
        [JsonProperty("schedule_pricelist")]
        public List<SchedulePricelist> SchedulePricelist { get; set; } = new();


        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("created_date")]
        public string CreatedDate { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("updated_date")]
        public string UpdatedDate { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("schedule_name")]
        public string ScheduleName { get; set; }
        [JsonProperty("created_branch_id")]
        public string CreatedBranchId { get; set; }
        /// <summary>
        /// Lists appear only as counts; if a list was set to null, the null-conditional access
        /// leaves its slot empty in the text.
        /// </summary>
        public override string ToString()
        {
            return $"ScheduleModel(type: {Type}, createdDate: {CreatedDate}, status: {Status}, " +
                   $"updatedDate: {UpdatedDate}, id: {Id}, scheduleName: {ScheduleName}, " +
                   $"createdBranchId: {CreatedBranchId}, scheduleBranches: {ScheduleBranches?.Count}, " +
                   $"scheduleConditions: {ScheduleConditions?.Count}, schedulePricelist: {SchedulePricelist?.Count})";
        }

        /// <summary>
        /// Builds the dictionary field by field rather than by serialization, so each key written
        /// here must be kept in step with its JsonProperty attribute.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var mutableDictionary = new MutableDictionaryObject();

            mutableDictionary.SetString("type", Type);
            mutableDictionary.SetString("created_date", CreatedDate);
            mutableDictionary.SetString("status", Status);
            mutableDictionary.SetString("updated_date", UpdatedDate);
            mutableDictionary.SetString("id", Id);
            mutableDictionary.SetString("schedule_name", ScheduleName);
            mutableDictionary.SetString("created_branch_id", CreatedBranchId);

            var branchArray = new MutableArrayObject();
            // A null list is replaced by an empty one, so the key is still written as an empty
            // array rather than left out.
            foreach (var scheduleBranch in ScheduleBranches ?? new List<ScheduleBranch>())
            {
                // Each branch goes through ScheduleBranch.ToMutableDictionary, which stores an
                // unset SetDefault as 0.
                branchArray.AddDictionary(scheduleBranch.ToMutableDictionary());
            }

            mutableDictionary.SetArray("schedule_branches", branchArray);

            var conditionArray = new MutableArrayObject();
            // Conditions are added through AddValue as they are, unlike branches and price list
            // entries, which are turned into dictionaries first.
            foreach (var condition in ScheduleConditions ?? new List<dynamic>())
            {
                conditionArray.AddValue(condition);
            }

            mutableDictionary.SetArray("schedule_conditions", conditionArray);

            var pricelistArray = new MutableArrayObject();
            // Price list entries are nested as dictionaries in list order.
            foreach (var pricelistEntry in SchedulePricelist ?? new List<SchedulePricelist>())
            {
                pricelistArray.AddDictionary(pricelistEntry.ToMutableDictionary());
            }

            mutableDictionary.SetArray("schedule_pricelist", pricelistArray);

            return mutableDictionary;
         }
    }
    /// <summary>
    /// One price list line combining department, item and service fields. Its priorities and price
    /// are nullable, so an entry can omit them.
    /// </summary>
    public class SchedulePricelist
    {
        [JsonProperty("departmentId")]
        public string DepartmentId { get; set; }
        [JsonProperty("departmentName")]
        public string DepartmentName { get; set; }
        [JsonProperty("deptPicture")]
        public string DeptPicture { get; set; }
        [JsonProperty("deptPriority")]
        public int? DeptPriority { get; set; }
        [JsonProperty("itemId")]
        public string ItemId { get; set; }
        [JsonProperty("itemName")]
        public string ItemName { get; set; }
        [JsonProperty("itemPrice")]
        public double? ItemPrice { get; set; }
        [JsonProperty("itemType")]
        public string ItemType { get; set; }
        [JsonProperty("popupList")]
        public List<dynamic> PopupList { get; set; } = new();
        [JsonProperty("rack")]
        public string Rack { get; set; }
        [JsonProperty("serviceId")]
        public string ServiceId { get; set; }
        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }
        [JsonProperty("servicePicture")]
        public string ServicePicture { get; set; }
        [JsonProperty("servicePriority")]
        public int? ServicePriority { get; set; }
        [JsonProperty("serviceType")]
        public string ServiceType { get; set; }
        [JsonProperty("taxes")]
        public string Taxes { get; set; }

        public override string ToString()
        {
            return $"SchedulePricelist(departmentId: {DepartmentId}, departmentName: {DepartmentName}, " +
                   $"deptPicture: {DeptPicture}, deptPriority: {DeptPriority}, itemId: {ItemId}, " +
                   $"itemName: {ItemName}, itemPrice: {ItemPrice}, itemType: {ItemType}, " +
                   $"rack: {Rack}, serviceId: {ServiceId}, serviceName: {ServiceName}, " +
                   $"servicePicture: {ServicePicture}, servicePriority: {ServicePriority}, " +
                   $"serviceType: {ServiceType}, taxes: {Taxes})";
        }

        /// <summary>
        /// Writes one price list entry. For example, an entry with ItemPrice null and DeptPriority
        /// 3 is stored with itemPrice 0.0 and deptPriority 3, so once saved, a missing value cannot
        /// be told apart from a real zero.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();

            dictionary.SetString("departmentId", DepartmentId);
            dictionary.SetString("departmentName", DepartmentName);
            dictionary.SetString("deptPicture", DeptPicture);
            dictionary.SetInt("deptPriority", DeptPriority ?? 0);
            dictionary.SetString("itemId", ItemId);
            dictionary.SetString("itemName", ItemName);
            dictionary.SetDouble("itemPrice", ItemPrice ?? 0);
            dictionary.SetString("itemType", ItemType);

            var popupListArray = new MutableArrayObject();
            // PopupList items go in unchanged through AddValue, and a null list is written as an
            // empty array.
            foreach (var popup in PopupList ?? new List<dynamic>())
            {
                popupListArray.AddValue(popup);
            }

            dictionary.SetArray("popupList", popupListArray);

            dictionary.SetString("rack", Rack);
            dictionary.SetString("serviceId", ServiceId);
            dictionary.SetString("serviceName", ServiceName);
            dictionary.SetString("servicePicture", ServicePicture);
            dictionary.SetInt("servicePriority", ServicePriority ?? 0);
            dictionary.SetString("serviceType", ServiceType);
            dictionary.SetString("taxes", Taxes);
            return dictionary;
        }


    }
    /// <summary>
    /// One branch assignment of a schedule. SetDefault is a nullable int that is stored as 0 when
    /// unset.
    /// </summary>
    public class ScheduleBranch
    {

        [JsonProperty("branch_id")]
        public string BranchId { get; set; }
        [JsonProperty("created_date")]
        public string CreatedDate { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("set_default")]
        public int? SetDefault { get; set; }
        [JsonProperty("created_branch_id")]
        public string CreatedBranchId { get; set; }

        public override string ToString()
        {
            return $"ScheduleBranch(branchId: {BranchId}, createdDate: {CreatedDate}, status: {Status}, " +
                   $"setDefault: {SetDefault}, createdBranchId: {CreatedBranchId})";
        }

        /// <summary>
        /// Same pattern as the other converters: strings are copied as they are, and a null
        /// SetDefault becomes 0.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();

            dictionary.SetString("branch_id", BranchId);
            dictionary.SetString("created_date", CreatedDate);
            dictionary.SetString("status", Status);
            dictionary.SetInt("set_default", SetDefault ?? 0);
            dictionary.SetString("created_branch_id", CreatedBranchId);

            return dictionary;
        }
    }

}
