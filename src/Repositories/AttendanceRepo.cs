using System;
using System.Collections.Generic;
using System.Linq;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using GalvoLin.Modules;
using LanlenorDbService.Modules;

namespace GalvoLin.Repositories
{
    /// <summary>
    /// Reads the attendance documents (type 'attendence', as stored) of the local collection.
    /// </summary>
    public class AttendanceRepo
    {
        private readonly Collection _collection;

        public AttendanceRepo(DatabaseModule databaseModule)
        {
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
        }

        /// <summary>
        /// Returns the employee's attendance records of the given branch and date that have a
        /// time_in but no time_out yet (time_out is stored as "" until the employee clocks out).
        /// </summary>
        public List<Dictionary<string, object>?> CheckAssociateInfo(string branchId, string employeeId, string date)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            var queryString = $@"
                SELECT a.*
                    FROM {databaseName} AS a
                    WHERE a.type = 'attendence'
                    AND a.branch_id = $branchId
                    AND a.employee_id = $employeeId
                    AND a.date = $date
                    AND a.time_out = ''";
            using (var query = _collection.CreateQuery(queryString))
            {
                query.Parameters = new Parameters()
                    .SetString("branchId", branchId ?? "")
                    .SetString("employeeId", employeeId ?? "")
                    .SetString("date", date ?? "");
                var results = query.Execute();
                return results.Select(result => result.ToDictionary()).ToList();
            }
        }

        /// <summary>
        /// True when the employee has no open attendance record at the branch on the given date,
        /// that is every earlier time_in of that day has its time_out, so a new time_in may be saved.
        /// </summary>
        public bool CheckAssociateTimeOut(string branchId, string employeeId, string date)
        {
            return !CheckAssociateInfo(branchId, employeeId, date).Any();
        }
    }
}
