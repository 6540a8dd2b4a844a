/*
 * Carries an employee's profile, contact, branch and job details. Every string field starts empty
 * rather than null, and hourly_rate is a plain double.
 */
namespace GalvoLin.Models
{

    public class EmployeeModel
    {

        public string city { get; set; } = string.Empty;

        public string branch_id { get; set; } = string.Empty;

        public string status { get; set; } = string.Empty;

        public string created_date { get; set; } = string.Empty;

        public string updated_date { get; set; } = string.Empty;

        public string type { get; set; } = string.Empty;

        public string employee_id { get; set; } = string.Empty;

        public string employee_name { get; set; } = string.Empty;

        public string employee_email { get; set; } = string.Empty;

        public string employee_address { get; set; } = string.Empty;

        public string user_contact_1 { get; set; } = string.Empty;

        public string cus_picture { get; set; } = string.Empty;

        public string zip { get; set; } = string.Empty;

        public string companyext { get; set; } = string.Empty;

        public string region_id { get; set; } = string.Empty;

        public string job_class { get; set; } = string.Empty;

        /// <summary>
        /// branch_id_2 and branch_id_3 sit beside branch_id, so one employee record can name up to
        /// three branches.
        /// </summary>
        public string branch_id_2 { get; set; } = string.Empty;

        public string branch_id_3 { get; set; } = string.Empty;

        public string manager { get; set; } = string.Empty;

        public string employee_status { get; set; } = string.Empty;

        public string job_title { get; set; } = string.Empty;

        public string hire_date { get; set; } = string.Empty;

        /// <summary>
        /// hourly_rate has no initializer and is not nullable, so an unset rate reads as 0.
        /// </summary>
        public double hourly_rate { get; set; }

        public string employee_description { get; set; } = string.Empty;

        /// <summary>
        /// GetInvoiceHistory joins employee_firstname, a space and employee_name into a display
        /// name, so two empty strings give a single space.
        /// </summary>
        public string employee_firstname { get; set; } = string.Empty;

        public string employee_password { get; set; } = string.Empty;
    }
}
