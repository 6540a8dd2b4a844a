using Couchbase.Lite;
using Newtonsoft.Json;

namespace GalvoLin.Models
{
    // Extensions are used to convert to a format that CouchBase can understand
    public class ScheduleModel
    {
        /// <summary>
        /// JsonProperty names are the stored keys, and ToMutableDictionary writes those same keys,
        /// so renaming one side breaks the round trip.
        /// </summary>
        [JsonProperty("schedule_branches")]
        public List<ScheduleBranch> ScheduleBranches { get; set; } = new();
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
        public override string ToString()
        {
            return $"ScheduleModel(type: {Type}, createdDate: {CreatedDate}, status: {Status}, " +
                   $"updatedDate: {UpdatedDate}, id: {Id}, scheduleName: {ScheduleName}, " +
                   $"createdBranchId: {CreatedBranchId}, scheduleBranches: {ScheduleBranches?.Count}, " +
                   $"scheduleConditions: {ScheduleConditions?.Count}, schedulePricelist: {SchedulePricelist?.Count})";
        }

        /// <summary>
        /// Builds the Couchbase form by hand; null lists become empty arrays, so a saved schedule
        /// always has all three arrays.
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

            var branch = new MutableArrayObject();
            foreach (var branch1 in ScheduleBranches ?? new List<ScheduleBranch>())
            {
                branch.AddDictionary(branch1.ToMutableDictionary());
            }

            mutableDictionary.SetArray("schedule_branches", branch);

            var ScheduleConditions1 = new MutableArrayObject();
            foreach (var ScheduleConditions2 in ScheduleConditions ?? new List<dynamic>())
            {
                // AddValue accepts only types Couchbase Lite can store, so a condition of another
                // type throws here.
                ScheduleConditions1.AddValue(ScheduleConditions2);
            }

            mutableDictionary.SetArray("schedule_conditions", ScheduleConditions1);

            var schedule_pricelist = new MutableArrayObject();
            foreach (var schedule_pricelist1 in SchedulePricelist ?? new List<SchedulePricelist>())
            {
                schedule_pricelist.AddDictionary(schedule_pricelist1.ToMutableDictionary());
            }

            mutableDictionary.SetArray("schedule_pricelist", schedule_pricelist);

            return mutableDictionary;
         }
    }
    /// <summary>
    /// One price list entry: an item under a service under a department, with its price and
    /// priorities.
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

        public MutableDictionaryObject ToMutableDictionary()
        {
            var MutableDictionaryObject = new MutableDictionaryObject();

            MutableDictionaryObject.SetString("departmentId", DepartmentId);
            MutableDictionaryObject.SetString("departmentName", DepartmentName);
            MutableDictionaryObject.SetString("deptPicture", DeptPicture);
            // A null priority is stored as 0, so null and 0 look the same after a save and reload.
            MutableDictionaryObject.SetInt("deptPriority", DeptPriority ?? 0);
            MutableDictionaryObject.SetString("itemId", ItemId);
            MutableDictionaryObject.SetString("itemName", ItemName);
            // A null price is saved as 0, so an unpriced item reads back as free.
            MutableDictionaryObject.SetDouble("itemPrice", ItemPrice ?? 0);
            MutableDictionaryObject.SetString("itemType", ItemType);

            var popupListArray = new MutableArrayObject();
            foreach (var PopupList1 in PopupList ?? new List<dynamic>())
            {
                // Popup entries are copied as they are and must already be types Couchbase Lite
                // can store.
                popupListArray.AddValue(PopupList1);
            }

            MutableDictionaryObject.SetArray("popupList", popupListArray);

            MutableDictionaryObject.SetString("rack", Rack);
            MutableDictionaryObject.SetString("serviceId", ServiceId);
            MutableDictionaryObject.SetString("serviceName", ServiceName);
            MutableDictionaryObject.SetString("servicePicture", ServicePicture);
            MutableDictionaryObject.SetInt("servicePriority", ServicePriority ?? 0);
            MutableDictionaryObject.SetString("serviceType", ServiceType);
            MutableDictionaryObject.SetString("taxes", Taxes);
            return MutableDictionaryObject;
        }


    }
    /// <summary>
    /// Links a schedule to a branch; set_default marks that branch's default schedule.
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

        public MutableDictionaryObject ToMutableDictionary()
        {
            var MutableDictionaryObject = new MutableDictionaryObject();

            MutableDictionaryObject.SetString("branch_id", BranchId);
            MutableDictionaryObject.SetString("created_date", CreatedDate);
            MutableDictionaryObject.SetString("status", Status);
            // Null is stored as 0, which reads back as not default.
            MutableDictionaryObject.SetInt("set_default", SetDefault ?? 0);
            MutableDictionaryObject.SetString("created_branch_id", CreatedBranchId);

            return MutableDictionaryObject;
        }
    }

}
