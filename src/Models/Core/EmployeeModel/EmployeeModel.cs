using System;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using Couchbase.Lite;

namespace GalvoLin.Models.Core.EmployeeModel
{
    public class EmployeeModel
    {
        // JSON properties
        [JsonProperty("branch_id")]
        public string? BranchId { get; set; }

        [JsonProperty("employee_id")]
        public string? EmployeeId { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("updated_date")]
        public string? UpdatedDate { get; set; }

        [JsonProperty("created_date")]
        public string? CreatedDate { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("city")]
        public string? City { get; set; }

        [JsonProperty("employee_name")]
        public string? EmployeeName { get; set; }

        [JsonProperty("employee_email")]
        public string? EmployeeEmail { get; set; }

        [JsonProperty("employee_address")]
        public string? EmployeeAddress { get; set; }

        [JsonProperty("user_contact_1")]
        public string? UserContact1 { get; set; }

        [JsonProperty("cus_picture")]
        public string? CusPicture { get; set; }

        [JsonProperty("zip")]
        public string? Zip { get; set; }

        [JsonProperty("companyext")]
        public string? CompanyExt { get; set; }

        [JsonProperty("performance")]
        public double? Performance { get; set; }

        [JsonProperty("region_id")]
        public string? RegionId { get; set; }

        [JsonProperty("job_class")]
        public string? JobClass { get; set; }

        /// <summary>
        /// branch_id_2 and branch_id_3 are separate string fields next to BranchId, and each is
        /// written under its own key rather than merged into one list.
        /// </summary>
        [JsonProperty("branch_id_2")]
        public string? BranchId2 { get; set; }

        [JsonProperty("branch_id_3")]
        public string? BranchId3 { get; set; }

        [JsonProperty("manager")]
        public string? Manager { get; set; }

        [JsonProperty("employee_type")]
        public string? EmployeeType { get; set; }

        [JsonProperty("hourly_rate")]
        public double? HourlyRate { get; set; }

        [JsonProperty("magic")]
        public double? Magic { get; set; }

        [JsonProperty("job_title")]
        public string? JobTitle { get; set; }

        [JsonProperty("hire_date")]
        public string? HireDate { get; set; }

        [JsonProperty("old_year_avg_alt")]
        public double? OldYearAvgAlt { get; set; }

        [JsonProperty("average_alteration")]
        public double? AverageAlteration { get; set; }

        [JsonProperty("employee_description")]
        public string? EmployeeDescription { get; set; }

        [JsonProperty("employee_firstname")]
        public string? EmployeeFirstname { get; set; }

        [JsonProperty("employee_password")]
        public string? EmployeePassword { get; set; }

        [JsonProperty("old_avg_product_sales")]
        public double? OldAvgProductSales { get; set; }

        [JsonProperty("old_year_avg_sales")]
        public double? OldYearAvgSales { get; set; }

        [JsonProperty("old_year_comp_magic")]
        public double? OldYearCompMagic { get; set; }

        [JsonProperty("old_year_ind_magic")]
        public double? OldYearIndMagic { get; set; }

        /// <summary>
        /// Converts an EmployeeModel instance to a MutableDocument, preparing it for storage or further operations.
        /// </summary>
        /// <param name="d">The MutableDocument to which the properties are copied.</param>
        /// <returns>A MutableDocument that represents the current state of the EmployeeModel.</returns>
        public MutableDocument ToDocument(MutableDocument d)
        {
            // The caller's document is filled in place and the same instance is returned, so the
            // caller keeps ownership and can save it directly. Keys already on d that are not
            // listed here are left as they were. String values, including null ones, are passed to
            // SetString unchanged.
            d.SetString("branch_id", BranchId);
            d.SetString("employee_id", EmployeeId);
            d.SetString("type", Type);
            d.SetString("updated_date", UpdatedDate);
            d.SetString("created_date", CreatedDate);
            d.SetString("status", Status);
            d.SetString("city", City);
            d.SetString("employee_name", EmployeeName);
            d.SetString("employee_email", EmployeeEmail);
            d.SetString("employee_address", EmployeeAddress);
            d.SetString("user_contact_1", UserContact1);
            d.SetString("cus_picture", CusPicture);
            d.SetString("zip", Zip);
            d.SetString("companyext", CompanyExt);
            // The ?? default turns a null Performance into 0.0, so after storing, a missing value
            // and a real zero look the same. For example, Performance = null is written as
            // performance: 0, and every other SetDouble below follows the same rule.
            d.SetDouble("performance", Performance ?? default);
            d.SetString("region_id", RegionId);
            d.SetString("job_class", JobClass);
            d.SetString("branch_id_2", BranchId2);
            d.SetString("branch_id_3", BranchId3);
            d.SetString("manager", Manager);
            d.SetString("employee_type", EmployeeType);
            d.SetDouble("hourly_rate", HourlyRate ?? default);
            d.SetDouble("magic", Magic ?? default);
            d.SetString("job_title", JobTitle);
            d.SetString("hire_date", HireDate);
            d.SetDouble("old_year_avg_alt", OldYearAvgAlt ?? default);
            d.SetDouble("average_alteration", AverageAlteration ?? default);
            d.SetString("employee_description", EmployeeDescription);
            d.SetString("employee_firstname", EmployeeFirstname);
            d.SetString("employee_password", EmployeePassword);
            d.SetDouble("old_avg_product_sales", OldAvgProductSales ?? default);
            d.SetDouble("old_year_avg_sales", OldYearAvgSales ?? default);
            d.SetDouble("old_year_comp_magic", OldYearCompMagic ?? default);
            d.SetDouble("old_year_ind_magic", OldYearIndMagic ?? default);

            return d;
        }
    }
}
