/*
 * Records attendance for associates who identify themselves by PIN within the caller's store. The
 * list action returns one day's attendance documents for that store, add writes a time-in
 * document, update stamps the time-out on an existing one, and verify checks a PIN and whether the
 * associate has an attendance record for today. The store comes from the caller's store_id claim.
 * PINs go through PasswordEncryption.EncryptData and are matched with EmployeeRepo, and today's
 * attendance checks go through AttendanceRepo. Add saves each document as "attendence_" plus store
 * id plus timestamp, and update rebuilds that key from request.id, so clients must send the stored
 * id field, not the returned document id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Couchbase.Lite;
using Couchbase.Lite.Sync;
using Couchbase.Lite.Query;
using GalvoLin.Modules;
using GalvoLin.Repositories;
using GalvoLin.RequestModels;
using GalvoLin.Models;
using LanlenorDbService.Modules;
using Serilog;

namespace GalvoLin.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/attendance")]
    public class AttendanceController : ControllerBase
    {
        /// <summary>
        /// The default collection holds employees and attendance alike; this controller writes and
        /// reads attendance documents in it directly rather than through AttendanceRepo.
        /// </summary>
        private readonly Collection _collection;
        private readonly ILogger<AttendanceController> _logger;
        private readonly EmployeeRepo _employeeRepo;
        private readonly AttendanceRepo _attendRepo;

        public AttendanceController(
            EmployeeRepo employeeRepo,
            AttendanceRepo attendRepo,
            DatabaseModule databaseModule,
            ILogger<AttendanceController> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _employeeRepo = employeeRepo;
            _attendRepo = attendRepo;

            // Get database
            var database = databaseModule.GetDatabase();

            // Get collection
            _collection = database.GetDefaultCollection();
        }

        /// <summary>
        /// The date is compared exactly, so date_from must use the yyyy-MM-dd form that add writes
        /// into the date field.
        /// </summary>
        [HttpPost("list")]
        public IActionResult GetList([FromForm] GetAttendanceRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;

                string database = AppConstants.DATABASE_NAME;
                string date_from = request.date_from;

                // Only the database name is interpolated, and it comes from a constant; the date
                // and store are bound as $date_from and $store_id parameters rather than spliced
                // into the text.
                var query_string = $@"
                SELECT a.*
                FROM {database} AS a
                WHERE
                a.type = 'attendence' 
                AND  a.date = $date_from
                AND a.branch_id = $store_id 
                ORDER BY a.date DESC";

                using (var query = _collection.CreateQuery(query_string))
                {
                    var parameters = new Parameters();
                    // A missing date or store claim is bound as an empty string, so the query then
                    // matches only documents whose field is itself empty.
                    parameters.SetString("date_from", date_from ?? "");
                    parameters.SetString("store_id", store_id ?? "");
                    query.Parameters = parameters;

                    var resultSet = query.Execute();
                    var results = resultSet.Select(result => result.ToDictionary()).ToList();
                    // The requested date is echoed back so the client can label the list even when
                    // it is empty.
                    var response = new { results = results, attendance_date = date_from };
                    return ResponseHelper.OkResponse(response, "");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving records.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("add")]
        public IActionResult Add([FromForm] SaveAttendanceRequest request)
        {
            try
            {
                // A caller without a store_id claim is treated as store "000" for both the PIN
                // lookup and the new document.
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value ?? "000";
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value ?? "";

                // The timestamp is 15 digits: a two-digit year, then month, day, hours, minutes,
                // seconds and milliseconds. With store "123" the key becomes "123" followed by
                // those 15 digits, which is unique per store down to the millisecond.
                string currentDate = DateTime.Now.ToString("yyMMddHHmmssfff");
                string cleanId = $"{store_id}{currentDate}";
                // The "attendence_" prefix is the same one Update puts back in front of
                // request.id.
                string documentId = $"attendence_{cleanId}";


                // Encode password
                string password = PasswordEncryption.EncryptData(request.pin);

                // check associate id and pin

                EmployeeModel associate_info = _employeeRepo.GetEmployeeByBranchAndEncryptedPin(store_id, password);

                // An empty employee_id means no employee in this branch has the encrypted PIN.
                if (associate_info.employee_id != "")
                {
                    // check time out data exist already

                    bool notTimedInToday = _attendRepo.CheckAssociateTimeOut(store_id, associate_info.employee_id,DateTime.Now.ToString("yyyy-MM-dd"));
                    // The check is made against today's local date in yyyy-MM-dd form, the same
                    // form the date field is written in below.
                    Serilog.Log.Information("attInfo Info Retrieved: {@attInfo}", notTimedInToday);
                    
                    // A new time-in is written only when the repository reports true for this
                    // employee and day; otherwise the request is refused as already logged in.
                    if (notTimedInToday)
                    {
                        // create document
                        MutableDocument document = new MutableDocument(documentId);
                        // The document is saved under the caller's branch, which is the branch_id
                        // that the list query and Update's ownership check compare against.
                        document.SetString("branch_id", store_id);
                        document.SetString("status", "");
                        // The "attendence" spelling must stay in step with the list query filter
                        // and Update's type check.
                        document.SetString("type", "attendence");
                        // The id without the prefix is stored here; Update needs exactly this
                        // value in request.id.
                        document.SetString("id", cleanId);
                        document.SetString("employee_id", associate_info.employee_id);
                        document.SetString("time_in", DateTime.Now.ToString("HH:mm"));
                        // time_out, picture_out and time_out_by stay empty until Update fills
                        // them.
                        document.SetString("time_out", "");
                        // This yyyy-MM-dd value is what the list query matches date_from against.
                        document.SetString("date", DateTime.Now.ToString("yyyy-MM-dd"));
                        document.SetString("manager_id", "");
                        document.SetString("employee_name", associate_info.employee_name);
                        document.SetString("job_class", associate_info.job_class);
                        document.SetString("branch_name", mall_name);
                        document.SetString("picture_in", request.image);
                        document.SetString("picture_out", "");
                        document.SetString("time_in_by", "Self");
                        document.SetString("time_out_by", "");
                        document.SetString("employee_firstname", associate_info.employee_firstname);
                        document.SetString("created_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                        document.SetString("updated_date", "");
                        // Saving a new MutableDocument under documentId persists the time-in in
                        // one write.
                        _collection.Save(document);

                        // The returned id includes the "attendence_" prefix.
                        return ResponseHelper.OkResponse(new { id = documentId }, $"Login successfully");
                    }
                    else
                    {
                        return ResponseHelper.BadRequestResponse($"Associate already logged in");
                    }
                }
                else
                {
                    return ResponseHelper.BadRequestResponse($"Invalid associate pin");
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving record.");
                // The client gets a fixed message while the exception detail goes only to the log.
                return ResponseHelper.ErrorResponse("Failed to login");
            }
        }

        [HttpPatch("update")]
        public IActionResult Update([FromForm] SaveAttendanceRequest request)
        {
            try
            {

                // request.id must be the unprefixed id stored in the document's id field; sending
                // the id returned by Add would give a doubled prefix and a not-found result.
                string? documentid = $"attendence_{request.id}";

                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value ?? "000";

                // Get existing document
                var existingDoc = _collection.GetDocument(documentid);
                // The document must exist, be an attendance record and belong to the caller's
                // branch; any other case gets the same not-found reply.
                if (existingDoc == null
                    || existingDoc.GetString("type") != "attendence"
                    || existingDoc.GetString("branch_id") != store_id)
                {
                    return ResponseHelper.ErrorResponse("Document not found.");
                }

                // Encode password
                string password = PasswordEncryption.EncryptData(request.pin);

                // check associate id and pin

                EmployeeModel associate_info = _employeeRepo.GetEmployeeByBranchAndEncryptedPin(store_id, password);

                // Time-out requires three matches: the PIN resolves to an employee, the request's
                // associate_id is that employee, and the document was created for that employee.
                // One associate's PIN therefore cannot close another associate's record.
                if (!string.IsNullOrEmpty(associate_info.employee_id)
                    && request.associate_id == associate_info.employee_id
                    && existingDoc.GetString("employee_id") == associate_info.employee_id)
                {
                    // Get mutable copy
                    MutableDocument updatedDoc = existingDoc.ToMutable();

                    // A repeated update overwrites the earlier time_out and picture_out rather
                    // than adding a second entry.
                    updatedDoc.SetString("time_out", DateTime.Now.ToString("HH:mm"));
                    updatedDoc.SetString("picture_out", request.image);
                    updatedDoc.SetString("time_out_by", "Self");

                    updatedDoc.SetString("updated_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                    _collection.Save(updatedDoc);

                    // The reply carries the full prefixed document id.
                    return ResponseHelper.OkResponse(new { id = documentid }, $"Logout successfully.");
                }
                else
                {
                    return ResponseHelper.BadRequestResponse($"Invalid associate pin");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error logging out");
                return ResponseHelper.ErrorResponse("Failed to logout");
            }
        }


        [HttpPost("verify")]
        public IActionResult VerifyPin([FromForm] GetPinVerfication request)
        {
            try
            {
                // The same "000" fallback as Add applies when the store claim is missing.
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value ?? "000";
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value ?? "";

                // Encode password
                string password = PasswordEncryption.EncryptData(request.pin);

                // check associate id and pin
                EmployeeModel associate_info = _employeeRepo.GetEmployeeByBranchAndEncryptedPin(store_id, password);

                if (associate_info.employee_id != "")
                {
                    // check time out data exist already

                    List<Dictionary<string, object>?> checkLog = _attendRepo.CheckAssociateInfo(store_id, associate_info.employee_id, DateTime.Now.ToString("yyyy-MM-dd"));

                    // Success requires any record for this employee in this store today; a valid
                    // PIN with no record for today is refused.
                    if (checkLog.Any())
                    {
                        // The display name is employee_firstname, one space, then employee_name.
                        var response = new { name = associate_info.employee_firstname + " " + associate_info.employee_name, id = associate_info.employee_id };
                        return ResponseHelper.OkResponse(response, $"Login successfully");
                    }
                    else
                    {
                        return ResponseHelper.BadRequestResponse($"Associate authentication required");
                    }

                }
                else
                {
                    return ResponseHelper.BadRequestResponse($"Invalid associate pin");
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving record.");
                // A fixed message is returned and the exception detail is only logged.
                return ResponseHelper.ErrorResponse("Failed to login");
            }
        }
    }
}
