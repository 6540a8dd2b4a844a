/*
 * Looks up employee records and open attendance entries in the database's default collection,
 * either directly by document id or through parameterised SQL++ queries on fields such as the
 * encrypted PIN and the three branch fields. Every query filters on the type field, because
 * employees, branches and attendance records share one collection. Results come back as an
 * EmployeeModel mapped field by field, as a model filled by a JSON round trip, or as a status
 * string. The lookups signal "no match" in different ways: some return an empty EmployeeModel and
 * others return null, so callers must know which one they called.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Models;
using GalvoLin.Modules;

namespace GalvoLin.Repositories
{
    public class EmployeeRepo
    {
        /// <summary>
        /// Default collection of the database handed to the constructor; every document read and
        /// query in this class runs against it.
        /// </summary>
        private readonly Collection _collection;

        public EmployeeRepo(LanlenorDbService.Modules.DatabaseModule databaseModule)
        {
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
        }

        // Get Employee By branch & encrypted pin

public EmployeeModel GetEmployeeByBranchAndEncryptedPin(string branchId, string encryptedPin)
{
    // Matches an employee whose stored employee_password equals the already encrypted PIN and
    // whose branch_id, branch_id_2 or branch_id_3 equals branchId; for example branchId "B1"
    // matches a record whose branch_id_3 is "B1". No encryption happens here, so the caller must
    // pass the encrypted form.
    var DATABASE_NAME = AppConstants.DATABASE_NAME;
    var querySql = $@"
                SELECT e.*
                FROM {DATABASE_NAME} AS e
                WHERE
                e.type = 'employee' 
                AND e.employee_password = $encryptedPin 
                AND (e.branch_id = $branchId OR e.branch_id_2 = $branchId OR e.branch_id_3 = $branchId)
                LIMIT 1 ";

    // LIMIT 1 with no ORDER BY returns at most one row, and if several employees share a PIN
    // within a branch, which one comes back is not defined by the query.
    using (var query = _collection.CreateQuery(querySql))
    {
        query.Parameters = new Parameters()
            .SetString("encryptedPin", encryptedPin)
            .SetString("branchId", branchId);

        var result = query.Execute();
        var resultList = result.Select(result => result.ToDictionary()).ToList();

        if (resultList.Any())
        {
            var row = resultList.First();

            // Because the query selects e.*, each result row holds the document body nested under
            // the alias key "e", not at the top level.
            if (row.ContainsKey("e"))
            {
                var e = row["e"] as Dictionary<string, object?>;
                if (e != null)
                {
                    // Only these five fields are copied; a missing or null field becomes an empty
                    // string, and hourly_rate stays at the model's default.
                    return new EmployeeModel
                    {
                        employee_id = e.ContainsKey("employee_id") ? e["employee_id"]?.ToString() ?? string.Empty : string.Empty,
                        employee_firstname = e.ContainsKey("employee_firstname") ? e["employee_firstname"]?.ToString() ?? string.Empty : string.Empty,
                        employee_name = e.ContainsKey("employee_name") ? e["employee_name"]?.ToString() ?? string.Empty : string.Empty,
                        employee_email = e.ContainsKey("employee_email") ? e["employee_email"]?.ToString() ?? string.Empty : string.Empty,
                        job_class = e.ContainsKey("job_class") ? e["job_class"]?.ToString() ?? string.Empty : string.Empty
                    };
                }
            }
        }

        // No match yields an empty EmployeeModel instead of null, so callers must inspect a field
        // such as employee_id to tell the two apart.
        return new EmployeeModel();
    }
}


        // Get Single employee profile

        public EmployeeModel GetSngleEmployee(string empId)
        {
            // Employee document ids are "employee_" plus the employee id, so empId "42" reads
            // document "employee_42" directly without a query.
            var  customId = "employee_" + empId;
            var doc = _collection.GetDocument(customId);
            if (doc == null)
            {
                // A missing document gives an empty model, not null.
                return new EmployeeModel();
            }
            var dict = doc.ToDictionary();
            var employee = new EmployeeModel
            {
                employee_id = dict.ContainsKey("employee_id") ? dict["employee_id"]?.ToString() ?? string.Empty : string.Empty,
                employee_firstname = dict.ContainsKey("employee_firstname") ? dict["employee_firstname"]?.ToString() ?? string.Empty : string.Empty,
                employee_name = dict.ContainsKey("employee_name") ? dict["employee_name"]?.ToString() ?? string.Empty : string.Empty,
                employee_email = dict.ContainsKey("employee_email") ? dict["employee_email"]?.ToString() ?? string.Empty : string.Empty,
                job_class = dict.ContainsKey("job_class") ? dict["job_class"]?.ToString() ?? string.Empty : string.Empty,
                hourly_rate = dict.ContainsKey("hourly_rate") && dict["hourly_rate"] != null 
                    ? Convert.ToDouble(dict["hourly_rate"], System.Globalization.CultureInfo.InvariantCulture) 
                    : 0
            };
            return employee;
        }

        // Get Associate employee profile

     public EmployeeModel VerifyAssociatePin(string employeePin)
     {
         // The plain PIN is encrypted here and compared with the stored employee_password; the
         // match must also be an Active employee whose job_class is not Visiting. There is no
         // branch condition.
         var encryptedPin = PasswordEncryption.EncryptData(employeePin);

         var DATABASE_NAME = AppConstants.DATABASE_NAME;
         var querySql = $@"SELECT e.employee_id, e.employee_name, e.employee_firstname
             FROM {DATABASE_NAME} AS e
             WHERE
                 e.employee_password = $encryptedPin
                 AND e.job_class != 'Visiting'
                 AND e.status = 'Active'
                 AND e.type = 'employee'" ;

         using (var query = _collection.CreateQuery(querySql))
         {
             query.Parameters = new Parameters()
                 .SetString("encryptedPin", encryptedPin);

             var result = query.Execute();
             var resultList = result.Select(result => result.ToDictionary()).ToList();

             if (resultList.Any())
             {
                 // Only three columns are selected, so the row is a flat dictionary that
                 // deserialises straight into EmployeeModel with every other field at its default;
                 // with several matches the first row is used.
                 var row = resultList.First();
                 var json = JsonConvert.SerializeObject(row);
                 var employee = JsonConvert.DeserializeObject<EmployeeModel>(json);

                 return employee ?? null;
             }

             // No match returns null, unlike GetEmployeeByBranchAndEncryptedPin and
             // GetSngleEmployee.
             return null;
         }
     }
     
    public String CheckBranchEmployeeTimeIn(string branchId, string employeeId)
    {
         var  DATABASE_NAME = AppConstants.DATABASE_NAME;
         // Today's date from the local clock in yyyy-MM-dd form, compared as text with the stored
         // date field.
         var today_date = DateTime.Now.ToString("yyyy-MM-dd");
         // Finds today's attendance rows for this employee and branch whose time_out is still an
         // empty string, meaning a check-in without a check-out.
         var querySql = $@"
             SELECT s.id
             FROM {DATABASE_NAME} AS s
             WHERE
                 s.employee_id = $employeeId
                 AND s.branch_id = $branchId
                 AND s.date = '{today_date}'
                 AND s.type = 'attendence'
                 AND s.time_out = ''
         ";
         using (var query = _collection.CreateQuery(querySql))
         {
             query.Parameters = new Parameters()
                 .SetString("employeeId", employeeId)
                 .SetString("branchId", branchId);

             var result = query.Execute();
             var resultList = result.Select(result => result.ToDictionary()).ToList();

             // Any open row yields "Notcheckout"; when there is none, including the case where
             // today's row already has a time_out, the result is "Notcheckin".
             if (resultList.Any())
             {
                 return "Notcheckout";
             }
             else
             {
                 return "Notcheckin";
             }
         }
     }
     public EmployeeModel? CheckEmployeeExistBranch(string branchId, string employeeId)
     {
         var  DATABASE_NAME = AppConstants.DATABASE_NAME;
         // Uses the same three-field branch match as GetEmployeeByBranchAndEncryptedPin, but is
         // keyed on employee_id and returns the full stored record.
         var querySql = $@"
             SELECT e.*
             FROM {DATABASE_NAME} AS e
             WHERE
                 (e.branch_id = $branchId OR e.branch_id_2 = $branchId OR e.branch_id_3 = $branchId)
                 AND e.employee_id = $employeeId
                 AND e.type = 'employee'
             LIMIT 1
         ";

         using (var query = _collection.CreateQuery(querySql))
         {
             query.Parameters = new Parameters()
                 .SetString("branchId", branchId)
                 .SetString("employeeId", employeeId);

             var result = query.Execute();
             var resultList = result.Select(result => result.ToDictionary()).ToList();

             if (resultList.Any())
             {
                 var row = resultList.First();
                 // The body sits under the alias "e"; re-serialising it with Json.NET maps every
                 // stored field that EmployeeModel declares.
                 if (row.TryGetValue("e", out var eResult) && eResult != null)
                 {
                     var json = JsonConvert.SerializeObject(eResult);
                     var employee = JsonConvert.DeserializeObject<EmployeeModel>(json);
                     return employee; // return the converted EmployeeModel  
                 }
             }

             return null; // return null if no match is found  
         }
     }

     public List<EmployeeModel>? GetSingleHqEmployee(string branchId, string employeeId)
     {
         var databaseName = AppConstants.DATABASE_NAME;

         // The left join attaches the branch document whose code equals the employee's branch_id.
         // An employee qualifies if that branch_id equals branchId and the branch is marked HQ, or
         // if job_class is Universal whatever the branch; for example, a Universal employee with
         // this employee_id is returned for any branchId.
         var querySql = $@"
             SELECT employee.*
             FROM {databaseName} AS employee
             LEFT JOIN {databaseName} AS branch
                 ON branch.code = employee.branch_id
                    AND branch.type = 'branch'
             WHERE
                 employee.employee_id = $employeeId
                 AND (
                     (employee.branch_id = $branchId AND branch.is_admin = 'HQ')
                     OR employee.job_class = 'Universal'
                 )
                 AND employee.type = 'employee'
             ORDER BY branch.updated_date ASC
         ";

         using (var query = _collection.CreateQuery(querySql))
         {
             query.Parameters = new Parameters()
                 .SetString("employeeId", employeeId)
                 .SetString("branchId", branchId);

             var result = query.Execute();
             var resultList = result.Select(r => r.ToDictionary()).ToList();

             // No rows yields null rather than an empty list, and the same happens below when no
             // row deserialises.
             if (!resultList.Any())
                 return null;

             List<EmployeeModel> employees = new();

             foreach (var row in resultList)
             {
                 if (row.TryGetValue("employee", out var empObj) && empObj != null)
                 {
                     var json = JsonConvert.SerializeObject(empObj);
                     var employee = JsonConvert.DeserializeObject<EmployeeModel>(json);

                     if (employee != null)
                         employees.Add(employee);
                 }
             }

             return employees.Count > 0 ? employees : null;
         }
     }
    }


}
