/*
 * Checks an associate's PIN for the caller's store and returns that associate's record only if
 * they have clocked in at that store. A failed PIN check or a missing time-in both return a
 * success response with empty data and a message, not an error.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog.Configuration;
using LanlenorDbService.Modules;
using GalvoLin.RequestModels;
using GalvoLin.Repositories;
using System.Linq;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Helpers;
using Couchbase.Lite.Query;
using Couchbase.Lite;
using GalvoLin.Modules;

namespace GalvoLin.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/employee")]
    public class EmployeeController : ControllerBase
    {
        private readonly Collection _collection;
        private readonly ILogger<EmployeeController> _logger;
        private readonly EmployeeRepo _employeeRepo;


        public EmployeeController(EmployeeRepo employeeRepo, DatabaseModule databaseModule, ILogger<EmployeeController> logger)
        {
            // Only the logger is null-checked; the repository and collection are stored as given.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _employeeRepo = employeeRepo;
            var db = databaseModule.GetDatabase();
            _collection = db.GetDefaultCollection();

        }
        [HttpPost("check-employee-credential")]
        public IActionResult CheckEmployeeCredential([FromForm] EmployeeVerificationRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                var dbName = AppConstants.DATABASE_NAME;

                // A missing PIN becomes an empty string, which is still sent to the PIN check.
                string employeePin = request.employeePin ?? string.Empty;

                // The PIN check receives only the PIN, not the store; a null result ends the
                // request, so clients must read the data and message rather than the status.
                var empRes = _employeeRepo.VerifyAssociatePin(employeePin);
                if (empRes == null)
                    return ResponseHelper.OkResponse("", "Associate not logged in or invalid associate id");

                // Time-in is checked for the claims' store and the matched employee id; only the
                // exact string "Notcheckin" blocks, and any other result lets the record through.
                var empTimeInRes = _employeeRepo.CheckBranchEmployeeTimeIn(storeId, empRes.employee_id);
                if (empTimeInRes == "Notcheckin")
                    return ResponseHelper.OkResponse("", "Please log in your self :");

                // On success the payload is the associate record returned by the PIN check.
                return ResponseHelper.OkResponse(empRes);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

    }


}
