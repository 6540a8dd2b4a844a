/*
 * Serves an authorized form-posted API for weekly staff scheduling of the caller's store. The
 * index action reads branch hour and rate settings and resolves the selected week plus its
 * neighbours from a search date. It then runs a series of repository reads keyed on that week's
 * Sunday, Saturday or following Sunday, and returns them all in one payload. The add action passes
 * the posted schedule and projection to the repository and reports success or failure. Both
 * actions take the store from the store_id claim.
 */
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Couchbase.Lite;
using Microsoft.Extensions.Logging;
using static GalvoLin.Helpers.DateHelpers;
using GalvoLin.Repositories;
using GalvoLin.RequestModels;
using GalvoLin.Modules;
using System.Linq;
using GalvoLin.Helpers;
using System.Dynamic;
using GalvoLin.Models.Core;
using Newtonsoft.Json;

namespace GalvoLin.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller, since the store comes from the caller's claims.
    /// </summary>
    [Authorize]
[ApiController]
    [Route("api/sa")]
    public class ScheduleAssistanceController : ControllerBase
    {
        private readonly Collection _collection;
        private readonly ILogger<ScheduleAssistanceController> _logger;
        private readonly SaRepo _saRepo;
        /// <summary>
        /// A null logger throws. The collection is taken from the database default collection once,
        /// at construction.
        /// </summary>
        public ScheduleAssistanceController(LanlenorDbService.Modules.DatabaseModule databaseModule, SaRepo saRepo, ILogger<ScheduleAssistanceController> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Couchbase.Lite.Database database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
            _saRepo = saRepo;
        }

        [HttpPost("index")]
        public IActionResult GetDetails([FromForm] SARequest request)
        {
            try
            {
                string? storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string? mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string database_name = AppConstants.DATABASE_NAME;
                // A missing store_id claim is replaced by the literal "0000" here and in every
                // repository call below, so queries never receive a null store.
                var branch_details = _saRepo.GetBranchDetails(storeId ?? "0000");

                // Each setting missing from branch_details becomes 0 through the null-coalesce
                // before conversion. For example, a branch with no overtime_rate yields 0.0.
                double regular_hrs = Convert.ToDouble(branch_details["regular_hrs"] ?? 0);
                double daily_hrs = Convert.ToDouble(branch_details["daily_hrs"] ?? 0);
                double break_hrs = Convert.ToDouble(branch_details["break_hrs"] ?? 0);
                double stat_holiday_rate = Convert.ToDouble(branch_details["stat_holiday_rate"] ?? 0);
                double overtime_rate = Convert.ToDouble(branch_details["overtime_rate"] ?? 0);

                // Week number transitions
                var (previous_week_no, previous_week_date) = _saRepo.WeekNoTransition("previous", request.search_date);
                var (next_week_no, next_week_date) = _saRepo.WeekNoTransition("next", request.search_date);
                
                // Fetch week dates
                var selected_week_dates = _saRepo.FetchWeekDates(request.search_date);
                // Fetch associate and shift schedules
                var associate_list = _saRepo.GetAssociateList(selected_week_dates["sunday"], selected_week_dates["saturday"], storeId ?? "0000");
                
                var shift_list = _saRepo.FetchShiftTiming(selected_week_dates["sunday"], selected_week_dates["saturday"], storeId ?? "0000");

                // Projected sales and store hours are looked up by the week's Saturday alone, not
                // by a date range.
                var projected_sales = _saRepo.GetProjectedSales(selected_week_dates["saturday"], storeId ?? "0000");

                var fetch_record_week_actual = _saRepo.FetchRecordWeekActual(selected_week_dates["sunday"], selected_week_dates["saturday"], storeId ?? "0000");

                // The overtime and stat holiday rates read from branch settings feed the actual
                // labour calculation, so a branch missing those settings is computed with rates of
                // 0.
                var fetch_record_actual_labour = _saRepo.FetchRecordActualLabour(selected_week_dates["sunday"], selected_week_dates["saturday"], overtime_rate, stat_holiday_rate, storeId ?? "0000");
                
                var fetch_store_hours = _saRepo.FetchStoreHours(selected_week_dates["saturday"], storeId ?? "0000");
                
                 // Unlike the other range reads, this one runs from Sunday to the following Sunday
                 // rather than to Saturday.
                 var fetch_record_week_rack = _saRepo.FetchRecordWeekRack(selected_week_dates["sunday"], selected_week_dates["next_sunday"], storeId ?? "0000");


                
                
                // branch_name echoes the raw claim, so it can be null even though queries used
                // "0000". store_size is a fixed value, not read from the branch.
                var data = new{
                    regular_hrs = regular_hrs,
                daily_hrs = daily_hrs,
                break_hrs = break_hrs,
                stat_holiday_rate = stat_holiday_rate,
                overtime_rate = overtime_rate,
                previous_week_date = previous_week_date,
                next_week_date = next_week_date,
                date = selected_week_dates,
                branch_name = storeId,
                associate_list = associate_list,
                shift_list = shift_list,
                projected_sales = projected_sales,
                fetch_record_week_actual = fetch_record_week_actual,
                fetch_record_actual_labour = fetch_record_actual_labour,
                fetch_store_hours = fetch_store_hours,
                fetch_record_week_rack = fetch_record_week_rack,
                store_size = 5000
                };
                
                // Return the response using ResponseHelper
                return ResponseHelper.OkResponse(data, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving customer");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

    [HttpPost("add-schedule")]
        public IActionResult AddSchedule([FromForm] CreateSARequest request)
        {
            try
            {
                string? storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string? mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string database_name = AppConstants.DATABASE_NAME;
                // Success is decided only by comparing the returned string with "failed". Any
                // other value counts as saved.
                string response = _saRepo.CreateSchedule(request.schedule, request.proj_schedule, request.week_end_date, storeId ?? "0000");
                if (response == "failed"){
                    // A failed save still uses OkResponse, and only the message differs. Clients
                    // must check the data or message rather than the response kind.
                    return ResponseHelper.OkResponse(response, "Failed to save schedule");
                }
                
                return ResponseHelper.OkResponse(response, "Saved successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving customer info");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }
    }
}
