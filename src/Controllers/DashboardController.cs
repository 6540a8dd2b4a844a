/*
 * Serves the store dashboard's JSON endpoints under api/dashboard, each scoped to the store taken
 * from the signed-in user's store_id claim. Most actions first turn the posted filter or explicit
 * dates into a date window. They then pass the store and that window to DashboardRepo queries and
 * wrap the results with ResponseHelper. The tiles action also compares the window's figures with
 * projected sales, repeats six metrics for the current week, and adds appointment, ticket-form and
 * checklist data from the other repositories. The Couchbase Lite default collection opened in the
 * constructor is used here only to resolve filter ranges and the current week. Any exception is
 * logged and returned as an error response.
 */
using System.Linq;
using System.Security.Claims;
using System;
using Couchbase.Lite;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Configuration;
using LanlenorDbService.Modules;
using GalvoLin.RequestModels;
using GalvoLin.Repositories;
using GalvoLin.Helpers;
using GalvoLin.Modules;
using Microsoft.AspNetCore.Authorization;
using GalvoLin.Models.Core.InvoiceModel;

namespace GalvoLin.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user because of [Authorize], which is why each one
    /// can read the store_id and mall_name claims from User; a token without store_id still reaches
    /// the repositories, with a null store id.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/dashboard")]
    public class DashboardController : ControllerBase
    {
        /// <summary>
        /// Default collection of the database from DatabaseModule, handed to DateHelpers when
        /// resolving filter ranges and the current week's bounds.
        /// </summary>
        private readonly Collection _collection;
        private readonly ILogger<DashboardController> _logger;
        private readonly DashboardRepo _dashboardRepo;
        private readonly CategoryRepo _categoryRepo;
        private readonly StoreCheckListRepo _storeCheckListRepo;

        public DashboardController(
            DatabaseModule databaseModule,
            DashboardRepo dashboardRepo,
            CategoryRepo categoryRepo,
            StoreCheckListRepo storeCheckListRepo,
            ILogger<DashboardController> logger)
        {
            // Only the logger is null-checked; a null repository is stored as is and surfaces as
            // an exception, and so an error response, on its first use in an action.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The database is fetched once per controller instance, and only its default
            // collection is kept.
            var db = databaseModule.GetDatabase();
            _collection = db.GetDefaultCollection();
            _dashboardRepo = dashboardRepo;
            _categoryRepo = categoryRepo;
            _storeCheckListRepo = storeCheckListRepo;
        }

        [HttpPost("get-top-tiles")]
        public IActionResult GetTopTiles([FromForm] DashboardFilterRequest request)
        {
            try
            {
                // Store and mall come from the caller's claims, never from the form; a missing
                // claim yields null, which flows into every repository call and into the header
                // text.
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                var dbName = AppConstants.DATABASE_NAME;

                // Null form fields become empty strings, so the comparisons below never see null;
                // a missing filter therefore becomes "", which is not "none" and is sent to
                // GetFilterDateRange.
                string filter   = request.filter   ?? string.Empty;
                string dateFrom = request.dateFrom ?? string.Empty;
                string dateTo   = request.dateTo   ?? string.Empty;

                // ═══════════════════════════════════════════════════════
                // DATE RESOLUTION
                // ═══════════════════════════════════════════════════════
                if (filter != "none")
                {
                    // Any filter other than the literal "none" overrides posted dates: the
                    // helper's start and end replace them, and a null entry becomes an empty
                    // string.
                    var range = DateHelpers.GetFilterDateRange(filter, _collection);
                    dateFrom = range["start"] ?? "";
                    dateTo   = range["end"] ?? "";
                }
                else if (dateFrom == "" || dateTo == "")
                {
                    // With filter "none", posted dates are used only when both are present; if
                    // either is blank, both are replaced by this month's range, which the helper
                    // returns under the keys date1 and date2.
                    var defaultRange = DateHelpers.GetTheDates("this_month", dateFrom, dateTo);
                    dateFrom = defaultRange["date1"] ?? "";
                    dateTo   = defaultRange["date2"] ?? "";
                }

                // Each figure for the resolved window is a separate repository call with the same
                // store and dates, made one after another; most results go into the tiles
                // unchanged.
                var avgValTransaction = _dashboardRepo.AvgTransactionValue(storeId, dateFrom, dateTo);
                var invoicesCompletedOntime = _dashboardRepo.InvCompletedOnTime(storeId, dateFrom, dateTo);
                var rushInvoices = _dashboardRepo.TotalRushInv(storeId, dateFrom, dateTo);
                var totalInvoices = _dashboardRepo.GetTotalInvoicesAmt(storeId, dateFrom, dateTo);
                var totalLabourCost = _dashboardRepo.GetTotalLabourCost(storeId, dateFrom, dateTo);
                var storeMagic = _dashboardRepo.GetStoreMagic(storeId, dateFrom, dateTo);
                var regular_customers   = _dashboardRepo.GetRegularCustomers(storeId, dateFrom, dateTo);
                var referral_customers  = _dashboardRepo.GetReferralCustomers(storeId, dateFrom, dateTo);
                var corporate_customers = _dashboardRepo.GetCorporateCustomers(storeId, dateFrom, dateTo);
                var DryCleanerAmount    = _dashboardRepo.GetDryCleanerAmount(storeId, dateFrom, dateTo);
                var ProductAmount       = _dashboardRepo.GetProductAmount(storeId, dateFrom, dateTo);
                var amt_inv_redo        = _dashboardRepo.AmtInvRedo(storeId, dateFrom, dateTo);
                var amt_inv_refund      = _dashboardRepo.AmtInvRefund(storeId, dateFrom, dateTo);
                var amt_inv_buyback     = _dashboardRepo.AmtInvBuyback(storeId, dateFrom, dateTo);
                var projected_sales = _dashboardRepo.AmountSalesYtdLy(storeId, dateFrom, dateTo);
                var projected_salesqt = _dashboardRepo.AmountSalesQuatre(storeId, dateFrom, dateTo);
                var countTotalCustomers = _dashboardRepo.GetCountTotalCustomers(storeId, dateFrom, dateTo);
                var sumTotalCorporate = _dashboardRepo.GetSumTotalCorporate(storeId, dateFrom, dateTo);
                var employee_worked_hrs = _dashboardRepo.GetEmployeeWorkedHrs(storeId, dateFrom, dateTo);
                var planned_data = _dashboardRepo.GetPlannedData(storeId, dateFrom, dateTo);
                var ProjectedSalesDates = _dashboardRepo.GetProjectedSales(storeId, dateFrom, dateTo);
                // GetProjectedSales supplies the week numbers and fiscal year matching the window;
                // a missing key falls back to "0", and a week value int.TryParse rejects becomes 0
                // in the call below.
                var projected_sales_start = UtilityHelpers.GetOrDefault(ProjectedSalesDates, "start", "0");
                var projected_sales_end = UtilityHelpers.GetOrDefault(ProjectedSalesDates, "end", "0");
                var currentYear = UtilityHelpers.GetOrDefault(ProjectedSalesDates, "fiscal_year", "0");

                // The filter name is passed along with the week span, so the projection lookup
                // gets both; for example start "10" and end "13" ask for weeks 10 to 13, while a
                // start of "abc" is sent as 0.
                var projectedSales = _dashboardRepo.FetchProjectedSales(storeId, currentYear, int.TryParse(projected_sales_start, out var weekStartNo) ? weekStartNo : 0, int.TryParse(projected_sales_end, out var weekEndNo) ? weekEndNo : 0, filter);
                var projected_corp = Convert.ToDouble(UtilityHelpers.GetOrDefault(projectedSales, "corp", "0"));
                var projected_dc = Convert.ToDouble(UtilityHelpers.GetOrDefault(projectedSales, "dc", "0"));
                var projected_prod = Convert.ToDouble(UtilityHelpers.GetOrDefault(projectedSales, "prod", "0"));
                var projected_reff = Convert.ToDouble(UtilityHelpers.GetOrDefault(projectedSales, "ref", "0"));
                var projected_walk = Convert.ToDouble(UtilityHelpers.GetOrDefault(projectedSales, "walk", "0"));

                // Get current week range
                var weekRange = DateHelpers.GetWeekRangeFormDate(_collection, DateHelpers.GetDateToday());
                // If the week lookup returns null, both bounds become empty strings and the weekly
                // figures are queried with empty dates.
                var week_start_date = weekRange?["week_start_date"] ?? string.Empty;
                var week_end_date = weekRange?["week_end_date"] ?? string.Empty;
                // The six _w tiles repeat the first six metrics for the week containing today,
                // regardless of the requested window, so both can be shown side by side.
                var avgValTransactionW = _dashboardRepo.AvgTransactionValue(storeId, week_start_date, week_end_date);
                var invoicesCompletedOntimeW = _dashboardRepo.InvCompletedOnTime(storeId, week_start_date, week_end_date);
                var rushInvoicesW = _dashboardRepo.TotalRushInv(storeId, week_start_date, week_end_date);
                var totalInvoicesW = _dashboardRepo.GetTotalInvoicesAmt(storeId, week_start_date, week_end_date);
                var totalLabourCostW = _dashboardRepo.GetTotalLabourCost(storeId, week_start_date, week_end_date);
                // In the tiles built next, each *_proj value is actual minus projected:
                // dry-cleaning of 1200 against a projection of 1000 gives 200, and a shortfall is
                // negative. Walk-in, referral, corporate and product use only the first element of
                // their sequences, where an empty sequence gives the element type's default. The
                // range strings join two values with " - ", and ?.ToString() turns a null bound
                // into an empty side.
                var storeMagicW = _dashboardRepo.GetStoreMagic(storeId, week_start_date, week_end_date);

                // ── Build tiles anonymous object ──
                var tiles = new
                {
                    avg_vals_trans = avgValTransaction,
                    inv_completed_ontime = invoicesCompletedOntime,
                    total_rush_inv = rushInvoices,
                    total_inv_amount = totalInvoices,
                    total_labour_costs = totalLabourCost,
                    store_magic = storeMagic,
                    avg_vals_trans_w = avgValTransactionW,
                    inv_completed_ontime_w = invoicesCompletedOntimeW,
                    total_rush_inv_w = rushInvoicesW,
                    total_inv_amount_w = totalInvoicesW,
                    total_labour_costs_w = totalLabourCostW,
                    store_magic_w = storeMagicW,
                    dc_amounts = DryCleanerAmount,
                    projected_dc = projected_dc,
                    dc_amounts_proj = DryCleanerAmount - projected_dc,
                    walkin = regular_customers.FirstOrDefault(),
                    projected_walk = projected_walk,
                    walkin_proj = regular_customers.FirstOrDefault() - projected_walk,
                    refferal = referral_customers.FirstOrDefault(),
                    projected_reff = projected_reff,
                    refferal_proj = referral_customers.FirstOrDefault() - projected_reff,
                    corp = corporate_customers.FirstOrDefault(),
                    projected_corp = projected_corp,
                    corp_proj = corporate_customers.FirstOrDefault() - projected_corp,
                    staff_hrs = employee_worked_hrs,
                    prod_amounts = ProductAmount.FirstOrDefault(),
                    projected_prod = projected_prod,
                    prod_amounts_proj = ProductAmount.FirstOrDefault() - projected_prod,
                    cust_counts = countTotalCustomers,
                    cust_corp = sumTotalCorporate,
                    s_range = projected_sales["current_start"]?.ToString() + " - " + projected_sales["current_end"]?.ToString(),
                    l_range = projected_sales["last_start"]?.ToString() + " - " + projected_sales["last_end"]?.ToString(),
                    amt_yearly = projected_sales["sales_ytd"],
                    amt_last = projected_sales["sales_ly"],
                    c_range = projected_salesqt["c_start"]?.ToString() + " - " + projected_salesqt["c_end"]?.ToString(),
                    l_range_proj = projected_salesqt["l_start"]?.ToString() + " - " + projected_salesqt["l_end"]?.ToString(),
                    l_name = projected_salesqt["l_name"],
                    projected_yearly = projected_salesqt["sales_ytd"],
                    projected_ystore = projected_salesqt["sales_ly"],
                    amt_inv_redo = amt_inv_redo,
                    amt_inv_buyback = amt_inv_buyback,
                    amt_inv_refund = amt_inv_refund
                };

                // These four values don't depend on the date window: appointment requests and
                // checklist records are counted per store, and the two ticket-form lists are
                // fetched without any store.
                var appoint_rem = _dashboardRepo.CountTotalRequest(storeId);
                var ticketForms = _categoryRepo.GetAllTicketForms();
                var ticketFormsLink = _categoryRepo.GetAllTicketFormsLink();
                var oldestUnlocked = _storeCheckListRepo.CountAllRecords(storeId);

                // The header text reads like "Mall (S1) | From x - To - y", with both dates passed
                // through DateHelpers.FormatDate; store_code repeats storeId, and last_sync is the
                // server's local clock when the response is built, formatted day-month-year.
                var datatosend = new
                {
                    storeId = storeId,
                    storeDetails = $"{mallName} ({storeId}) | From {DateHelpers.FormatDate(dateFrom)} - To - {DateHelpers.FormatDate(dateTo)}",
                    start_date = dateFrom,
                    end_date = dateTo,
                    filter = filter,
                    data = tiles,
                    last_sync = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),
                    appoint_rem = appoint_rem,
                    ticketforms = ticketForms,
                    ticketforms_link = ticketFormsLink,
                    store_code = storeId,
                    oldestunlocked = oldestUnlocked
                };

                return ResponseHelper.OkResponse(datatosend);
            }
            catch (Exception ex)
            {
                // A failure in date resolution or in any single query drops the whole response;
                // only the exception message reaches the client, while the full exception is
                // logged.
                _logger.LogError(ex, "Error retrieving associates");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("get-sales-graph")]
        public IActionResult GetSalesGraph([FromForm] DashboardFilterRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                var dbName = AppConstants.DATABASE_NAME;

                string filter   = request.filter   ?? string.Empty;
                string dateFrom = request.dateFrom ?? string.Empty;
                string dateTo   = request.dateTo   ?? string.Empty;

                // ═══════════════════════════════════════════════════════
                // DATE RESOLUTION
                // ═══════════════════════════════════════════════════════
                if (filter != "none")
                {
                    // Same date resolution as GetTopTiles, so a change to the filter or
                    // default-month rules has to be made in every action that repeats it.
                    var range = DateHelpers.GetFilterDateRange(filter, _collection);
                    dateFrom = range["start"] ?? "";
                    dateTo   = range["end"] ?? "";
                }
                else if (dateFrom == "" || dateTo == "")
                {
                    var defaultRange = DateHelpers.GetTheDates("this_month", dateFrom, dateTo);
                    dateFrom = defaultRange["date1"] ?? "";
                    dateTo   = defaultRange["date2"] ?? "";
                }

                // Returns only the planned data series for the resolved window, the same
                // repository call GetTopTiles makes.
                var planned_data = _dashboardRepo.GetPlannedData(storeId, dateFrom, dateTo);
                return ResponseHelper.OkResponse(planned_data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving associates");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("get-announcements")]
        public IActionResult GetAnnouncements([FromForm] DashboardFilterRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                var dbName = AppConstants.DATABASE_NAME;

                // Announcements ignore the posted filter and dates: the list comes from a limited
                // query and the count from today's announcements, both for the caller's store
                // only.
                var announcementlist = _dashboardRepo.GetAllAnnoucementsLimited(storeId);
                var totalannoucement = _dashboardRepo.CountAllAnnouncementsToday(storeId);

                var response = new
                {
                    annoucement_list = announcementlist,
                    annoucement_count = totalannoucement
                };

                return ResponseHelper.OkResponse(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving associates");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("get-top-service-depart")]
        public IActionResult GetTopServiceDepartment([FromForm] DashboardFilterRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                var dbName = AppConstants.DATABASE_NAME;

                string filter   = request.filter   ?? string.Empty;
                string dateFrom = request.dateFrom ?? string.Empty;
                string dateTo   = request.dateTo   ?? string.Empty;

                // ═══════════════════════════════════════════════════════
                // DATE RESOLUTION
                // ═══════════════════════════════════════════════════════
                if (filter != "none")
                {
                    var range = DateHelpers.GetFilterDateRange(filter, _collection);
                    dateFrom = range["start"] ?? "";
                    dateTo   = range["end"] ?? "";
                }
                else if (dateFrom == "" || dateTo == "")
                {
                    var defaultRange = DateHelpers.GetTheDates("this_month", dateFrom, dateTo);
                    dateFrom = defaultRange["date1"] ?? "";
                    dateTo   = defaultRange["date2"] ?? "";
                }

                // Services and departments are fetched for the same store and window and returned
                // together as two lists.
                var servicesList = _dashboardRepo.GetServices(storeId, dateFrom, dateTo);
                var departmetList = _dashboardRepo.GetDepartments(storeId, dateFrom, dateTo);
                var response = new
                {
                    serviceslist = servicesList,
                    departmentslist = departmetList
                };

                return ResponseHelper.OkResponse(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving associates");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("get-customers-visitings")]
        public IActionResult GetCustomersVisitings([FromForm] DashboardFilterRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                var dbName = AppConstants.DATABASE_NAME;

                string filter   = request.filter   ?? string.Empty;
                string dateFrom = request.dateFrom ?? string.Empty;
                string dateTo   = request.dateTo   ?? string.Empty;

                // ═══════════════════════════════════════════════════════
                // DATE RESOLUTION
                // ═══════════════════════════════════════════════════════
                if (filter != "none")
                {
                    var range = DateHelpers.GetFilterDateRange(filter, _collection);
                    dateFrom = range["start"] ?? "";
                    dateTo   = range["end"] ?? "";
                }
                else if (dateFrom == "" || dateTo == "")
                {
                    var defaultRange = DateHelpers.GetTheDates("this_month", dateFrom, dateTo);
                    dateFrom = defaultRange["date1"] ?? "";
                    dateTo   = defaultRange["date2"] ?? "";
                }

                // Visit data for the resolved window is returned directly as the payload, without
                // a wrapper object.
                var customerList = _dashboardRepo.GetCustomerVisitings(storeId, dateFrom, dateTo);
                return ResponseHelper.OkResponse(customerList);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving associates");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }



    }
}
