/*
 * Serves the check-in screen of an authenticated client over three endpoints, each reading the
 * caller's store from the "store_id" claim and falling back to "0000" when it is absent. Setup
 * bundles lookup lists, the store's default schedule, the current week's date range and branch
 * taxes into one response. The referral endpoint gathers a customer's record and visit and
 * spending figures, and the invoice endpoint hands a receipt to the repository and returns its id.
 * All data work goes through CheckInRepo, and every failure is logged and returned as an error
 * response carrying the exception message.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Globalization;
using GalvoLin.Modules;
using GalvoLin.Models;
using GalvoLin.RequestModels;
using GalvoLin.Helpers;

using LanlenorDbService.Modules;
using Newtonsoft.Json;
using System.Security.Claims;
using GalvoLin.Repositories;
using System.Runtime.Versioning;

namespace GalvoLin.Controllers
{
    /// <summary>
    /// The Windows-only platform attribute marks this controller so the analyzer warns when it is
    /// used on other platforms.
    /// </summary>
    [SupportedOSPlatform("windows")]
    [Authorize]
    [ApiController]
    [Route("api/check-in")]
    public class CheckInController : ControllerBase
    {
        private readonly Collection _collection;
        private readonly ILogger<CheckInController> _logger;
        private readonly CheckInRepo _checkRepo;

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckInController"/> class.
        /// </summary>
        /// <param name="logger">Logger instance for logging check-in-related events.</param>
        public CheckInController(DatabaseModule databaseModule, CheckInRepo checkRepo, ILogger<CheckInController> logger)
        {
            // A missing logger fails construction at once, so every later LogError call can assume
            // a logger; the other injected services are not checked.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Initialize the Couchbase Lite database and collection
            Database? database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
            _checkRepo = checkRepo;
        }

        /// <summary>
        /// Each list and figure comes from its own repository call, so one failing call makes the
        /// whole response an error rather than a partial result.
        /// </summary>
        [HttpGet("setup")]
        public IActionResult GetSetup()
        {
            try
            {
                // Safely get claims from the current User context
                string? storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string? mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;

                var colors = _checkRepo.CategoryList("color");
                var conditions = _checkRepo.CategoryList("condition");
                var types = _checkRepo.CategoryList("type");
                var departments = _checkRepo.DeptList();
                // Schedules, the default schedule and taxes are all looked up by the store id, and
                // "0000" is used when the token carries no store claim.
                var schedules = _checkRepo.SchList(storeId ?? "0000");
                var schDefault = _checkRepo.GetScheduleDefault(storeId ?? "0000");
                // The default schedule value is fetched first because the single-schedule lookup
                // takes it as its key.
                var schedule = _checkRepo.GetSingleSchedule(schDefault);
                // ISO weeks start on Monday, and a date near New Year can belong to the other
                // year's week, so 1 January 2021, a Friday, gives week 53.
                int weekNumber = ISOWeek.GetWeekOfYear(DateTime.Now);
                Dictionary<string, string> weekRange = _checkRepo.FetchTheWeekDates(weekNumber);
                var taxes = _checkRepo.GetBranchTaxes(storeId ?? "0000");

                var data = new
                {
                    colors,
                    conditions,
                    types,
                    departments,
                    schedule,
                    weekRange,
                    taxes,
                    schDefault,
                    schedules
                };

                return ResponseHelper.OkResponse(data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving check in setup.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("referral-or-corp")]
        public IActionResult GetRefOrCorp([FromForm] GetRefOrCorpRequest request)
        {

            try
            {
                // Safely get claims from the current User context
                string? storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string? mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string dbName = AppConstants.DATABASE_NAME;
                // A null or empty customer id becomes "", and that same value is passed to all six
                // lookups below.
                string customerId = string.IsNullOrEmpty(request.customer_id) ? "" : request.customer_id;

                var customer = _checkRepo.GetSingleCustomer(customerId);
                var invoiceCount = _checkRepo.GetInvoiceCountForCustomer(customerId);
                var lastVisit = _checkRepo.LastVisitDate(customerId);
                var ytdVisits = _checkRepo.GetYTDVisits(customerId);
                var totalSpent = _checkRepo.GetTotalServiceAmount(customerId);
                var services = _checkRepo.GetTopUsedCustomerServices(customerId);

                var data = new
                {
                    customer,
                    invoiceCount,
                    lastVisit,
                    ytdVisits,
                    totalSpent,
                    services
                };

                return ResponseHelper.OkResponse(data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving customer info");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("create-invoice")]
        public IActionResult CreateReceipt([FromForm] ReceiptRequest request)
        {

            try
            {
                // Safely get claims from the current User context
                string? storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string? mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string dbName = AppConstants.DATABASE_NAME;

                // The store falls back to "0000" and the mall name to "" before the receipt is
                // handed over, and the id the repository returns is sent back as the response
                // data.
                var receiptId = _checkRepo.createReceipt(request.receipt, storeId ?? "0000", mallName ?? "");

                return ResponseHelper.OkResponse(receiptId, "Receipt created successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving customer info");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }


    }
}
