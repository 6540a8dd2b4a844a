/*
 * Serves a set of POST report endpoints under api/store-reports, each scoped to the signed-in
 * user's store. Every action follows the same path. It reads the "store_id" claim from the user's
 * token and turns a named filter or explicit dates into a from/to range through DateHelpers. It
 * then builds a "From ... - To - ..." label, runs one or more StoreReportRepo queries and wraps
 * the label and rows in ResponseHelper.OkResponse. The only state shared between actions is the
 * default database collection opened in the constructor, which only FlashReport reads. Anything
 * thrown inside an action body is logged and returned through ResponseHelper.ErrorResponse, so
 * every action answers with a response object instead of letting the exception propagate.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Couchbase.Lite;
using LanlenorDbService.Modules;
using Newtonsoft.Json;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using GalvoLin.Repositories;
using GalvoLin.Helpers;
using GalvoLin.Models;
using GalvoLin.Modules;
using GalvoLin.RequestModels;


namespace GalvoLin.Controllers
{
    /// <summary>
    /// [Authorize] requires an authenticated user for every action, and that is what makes
    /// User.Claims carry the store scope each action reads. With [ApiController] and the explicit
    /// [FromForm] on each parameter, request fields are bound from form posts, not from a JSON
    /// body.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/store-reports")]
    public class StoreReportController : ControllerBase
    {
        /// <summary>
        /// Default collection of the database supplied by DatabaseModule, opened once per
        /// controller instance. Only FlashReport uses it, passing it to
        /// DateHelpers.GetFilterDateRange so that date resolution can consult stored data.
        /// </summary>
        private readonly Collection _collection;
        /// <summary>
        /// Logger shared by every action's catch block; the constructor guarantees it is not null.
        /// </summary>
        private readonly ILogger<StoreReportController> _logger;
        /// <summary>
        /// Data source for every report; each action ends in one or more calls on this repository.
        /// </summary>
        private readonly StoreReportRepo _storeReportRepo;

        /// <summary>
        /// Dependencies arrive through dependency injection. Only the logger is checked explicitly
        /// and throws ArgumentNullException when absent. The database module is used straight away
        /// to open the collection.
        /// </summary>
        public StoreReportController(StoreReportRepo storeReportRepo, DatabaseModule databaseModule, ILogger<StoreReportController> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The database and its default collection are opened during construction, outside any
            // action's try block. A failure here therefore surfaces when the framework creates the
            // controller, not as an ErrorResponse from an action.
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
            _storeReportRepo = storeReportRepo;
        }

        /// <summary>
        /// POST weekly-payments returns one week of store figures: payments, expenses, cash
        /// register differences, refund and redo totals, deposits and bank deposits. The week comes
        /// from DateHelpers.FetchTheWeekDates applied to the posted week_date, or to today when
        /// none is posted. Unlike the other actions it takes no filter field.
        /// </summary>
        [HttpPost("weekly-payments")]
        public IActionResult WeeklyPayments([FromForm] WeeklyPaymentFormRequest request)
        {
            try
            {
                // FirstOrDefault yields null when the token has no "store_id" claim, and ?.Value
                // keeps that null instead of throwing. The null case is handled just below.
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                // emp_filter is the store scope handed to every repository query in this action;
                // it starts as the claim value.
                string emp_filter = store_id;
                string week_date = request.week_date;

                // This branch runs only when the claim was missing, so store_id is null as well
                // and the fallback resolves to the empty string. For example, a token without a
                // store_id claim gives emp_filter = "" for every query below, and that is the
                // value the repository receives.
                if (emp_filter == null)
                {
                    emp_filter = store_id ?? string.Empty;
                }

                // A form posted without week_date defaults to DateHelpers.GetDateToday, so an
                // empty form still produces the current week's report.
                if (week_date == null)
                {
                    week_date = DateHelpers.GetDateToday();
                }

                // weekDates is read by its "sunday" and "saturday" keys for the label. The whole
                // map is also passed to each query and echoed in the response, so the caller can
                // see exactly which days were covered.
                var weekDates = DateHelpers.FetchTheWeekDates(week_date);
                // DATABASE_NAME and sunday_date/saturday_date are copied into locals here; only
                // the two boundary dates feed the label below.
                string DATABASE_NAME = AppConstants.DATABASE_NAME;
                string sunday_date = weekDates["sunday"];
                string saturday_date = weekDates["saturday"];

                // The label joins the two formatted boundary dates as "From <Sunday> - To -
                // <Saturday>". The exact date text depends on DateHelpers.FormatDateWithDay.
                string DateRange = "From " + DateHelpers.FormatDateWithDay(sunday_date) + " - To - " + DateHelpers.FormatDateWithDay(saturday_date);
                // Every query receives the same weekDates map and emp_filter, which keeps all
                // figures in the response on the same week and store scope.
                var WeeksPayments = _storeReportRepo.GetWeeksPayments(weekDates, emp_filter);
                var WeeksExpense = _storeReportRepo.GetWeeksExpense(weekDates, emp_filter);
                var WeeksCashRegDiff = _storeReportRepo.GetWeeksCashRegDiff(weekDates, emp_filter);
                // GetWeeksBBRefund returns an indexable result whose element 0 is exposed as
                // refund and element 1 as redo. The call appears once per element, so the
                // repository query runs twice per request. A result with fewer than two elements
                // makes the indexing throw, which the catch block turns into an error response.
                var refund = _storeReportRepo.GetWeeksBBRefund(weekDates, emp_filter)[0];
                var redo = _storeReportRepo.GetWeeksBBRefund(weekDates, emp_filter)[1];
                // GetWeeksDeposit returns a single object. Its deposit_amount, deposit_associate
                // and deposit_date members are lifted into separate top-level response fields,
                // while the bank deposit result is returned as a whole.
                var WeeksDeposit = _storeReportRepo.GetWeeksDeposit(weekDates, emp_filter);
                var WeeksBankDeposit = _storeReportRepo.GetWeeksBankDeposit(weekDates, emp_filter);
                var deposit_amount = WeeksDeposit.deposit_amount;
                var deposit_associate = WeeksDeposit.deposit_associate;
                var deposit_date = WeeksDeposit.deposit_date;

                // The anonymous object's member names become the field names of the payload given
                // to ResponseHelper.OkResponse. Renaming any of these locals, for example
                // WeeksPayments or DateRange, changes what API clients receive.
                var responsedata = new
                {
                    weekDates,
                    WeeksPayments,
                    WeeksExpense,
                    WeeksCashRegDiff,
                    WeeksBankDeposit,
                    refund,
                    redo,
                    deposit_amount,
                    deposit_associate,
                    deposit_date,
                    DateRange
                };
                return ResponseHelper.OkResponse(responsedata, "");
            }
            catch (Exception ex)
            {
                // Claim lookup, date resolution, dictionary indexing and repository errors all
                // land here. The exception is logged with its stack trace and its message is
                // returned to the caller. Every action uses the same log text, so the logged stack
                // trace, not the message, tells which endpoint failed.
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST associate-report resolves a date range and returns EmployeeAssociate rows for the
        /// caller's store. When explicit dates are incomplete it falls back to the current week,
        /// not the current month used by most other actions here.
        /// </summary>
        [HttpPost("associate-report")]
        public IActionResult AssociateReports([FromForm] AssociateReportFormRequest request)
        {
            try
            {
                // Store scope from the token, null when the claim is missing; the repository call
                // below converts that to an empty string.
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                // filter is the null-safe copy passed to DateHelpers, while the test below
                // compares the raw request.filter.
                string filter = request.filter ?? string.Empty;

                // Any value other than the exact string "None" is treated as a filter name,
                // including a missing one. A null request.filter is not equal to "None", so it
                // takes this branch and GetTheDates receives filter = "". The posted dates are
                // handed over as well, with null replaced by "".
                if (request.filter != "None")
                {
                    // GetTheDates returns a map whose "date1" and "date2" entries overwrite the
                    // request's own dates in place. A null entry is stored as the empty string, so
                    // later code never sees a null date here.
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // With filter "None", the posted dates survive only when both are non-empty.
                    // If either is null or empty, both are replaced by the "this_week" range. For
                    // example, date_from set with date_to left blank still yields the whole
                    // current week, discarding the given start.
                    if (string.IsNullOrEmpty(request.date_from) ||
                        string.IsNullOrEmpty(request.date_to))
                    {
                        var dates = DateHelpers.GetTheDates("this_week", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                // The label is built from the rewritten request dates, so it matches the range the
                // repository is asked for.
                string DateRange = "From " + DateHelpers.FormatDateWithDay(request.date_from ?? "") + " - To - " + DateHelpers.FormatDateWithDay(request.date_to ?? "");

                // The whole request, now carrying the resolved dates, goes to the repository
                // together with the claim's store id. The normalisation above must run first, or
                // the repository would see the raw form values.
                var info = _storeReportRepo.EmployeeAssociate(request, store_id ?? string.Empty);

                // Response shape shared by most actions: the rows under info_rs and the label
                // under daterange.
                var response = new
                {
                    info_rs = info,
                    daterange = DateRange
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST flash-report follows the common flow but resolves dates through
        /// DateHelpers.GetFilterDateRange, which also receives the database collection. It returns
        /// RegionBranches rows for the caller's store.
        /// </summary>
        [HttpPost("flash-report")]
        public IActionResult FlashReport([FromForm] FlashReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                // For a non-"None" filter, including a missing one sent as "", the
                // collection-backed helper supplies the range. Its map uses the keys "start" and
                // "end", not the "date1"/"date2" keys returned by GetTheDates.
                if (request.filter != "None")
                {
                    var filterDateRange = DateHelpers.GetFilterDateRange(filter, _collection);
                    // Resolved dates are written back into the request because RegionBranches
                    // reads them from the request object.
                    request.date_from = filterDateRange["start"] ?? "";
                    request.date_to = filterDateRange["end"] ?? "";
                }
                else
                {
                    // In this branch request.filter is exactly "None", so the fallback also calls
                    // GetFilterDateRange with "None". There is no separate default preset here, so
                    // the range used when a date is missing or empty is whatever that helper
                    // returns for "None".
                    if (string.IsNullOrEmpty(request.date_from) ||
                        string.IsNullOrEmpty(request.date_to))
                    {
                        var filterDateRange = DateHelpers.GetFilterDateRange(filter, _collection);

                        request.date_from = filterDateRange["start"] ?? "";
                        request.date_to = filterDateRange["end"] ?? "";
                    }
                }

                // Built after both branches, so the label reflects the dates RegionBranches will
                // read from the request.
                string DateRange = "From " + DateHelpers.FormatDateWithDay(request.date_from ?? "") + " - To - " + DateHelpers.FormatDateWithDay(request.date_to ?? "");

                // RegionBranches receives the request with its rewritten dates plus the claim's
                // store id, empty when the claim is absent.
                var info = _storeReportRepo.RegionBranches(request, store_id ?? string.Empty);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST associate-productivity-report returns per-associate production rows from one of two
        /// repository queries, chosen by request.working_status. The range defaults to the current
        /// month when explicit dates are incomplete.
        /// </summary>
        [HttpPost("associate-productivity-report")]
        public IActionResult AssociateProductivityReport([FromForm] AssociateProductivityFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                // Same date rule as associate-report: a missing filter counts as a filter name and
                // reaches GetTheDates as "".
                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    if (string.IsNullOrEmpty(request.date_from) ||
                        string.IsNullOrEmpty(request.date_to))
                    {
                        // This action's fallback filter is "this_month". It applies when either
                        // posted date is null or empty under filter "None".
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                string DateRange = "From " + DateHelpers.FormatDateWithDay(request.date_from ?? "") + " - To - " + DateHelpers.FormatDateWithDay(request.date_to ?? "");
                // info starts as an empty list of StaffDetailedProductionReportModel, and both
                // branches below replace it. The declared type means both repository methods must
                // return something assignable to that list.
                var info = new List<StaffDetailedProductionReportModel>();
                // These locals take null-safe copies of the form fields after the date rewrite, so
                // start and end hold the resolved range.
                string working_status = request.working_status ?? string.Empty;
                string associate_id = request.associate_id ?? string.Empty;
                string start = request.date_from ?? string.Empty;
                string end = request.date_to ?? string.Empty;
                string branch_filter = request.store_id ?? string.Empty;

                // Only the exact string "ready" selects StaffDetailedReady; any other value,
                // including null, "" or "Ready", goes to StaffDetailedRack. In both cases the
                // working_status string itself is forwarded as well, empty when it was not posted.
                if (request.working_status == "ready")
                {
                    // Argument order is store id, status, start, end, associate id. All are
                    // strings, so swapping two of them would still compile but query the wrong
                    // values.
                    info = _storeReportRepo.StaffDetailedReady(store_id ?? string.Empty, working_status, start, end, associate_id);
                }
                else
                {
                    // The rack query takes the same five arguments in the same order as the ready
                    // query.
                    info = _storeReportRepo.StaffDetailedRack(store_id ?? string.Empty, working_status, start, end, associate_id);
                }

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                // The label and the chosen query's rows are returned together.
                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST sales-summary-report resolves a range, with the current month as the fallback, and
        /// returns SalesSummaryReport results for the caller's store.
        /// </summary>
        [HttpPost("sales-summary-report")]
        public IActionResult SalesSummaryReport([FromForm] SalesSummaryFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                // A filter other than "None", or no filter at all, replaces both dates with the
                // GetTheDates result.
                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Under filter "None", a null or empty date on either side discards both
                    // posted dates in favour of "this_month".
                    if (string.IsNullOrEmpty(request.date_from) ||
                        string.IsNullOrEmpty(request.date_to))
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                string DateRange = "From " + DateHelpers.FormatDateWithDay(request.date_from ?? "") + " - To - " + DateHelpers.FormatDateWithDay(request.date_to ?? "");
                // Like AssociateReports, the whole request object is passed, so the resolved dates
                // reach the repository inside it and not as separate arguments.
                var results = _storeReportRepo.SalesSummaryReport(request, store_id ?? string.Empty);

                // This response differs from the rest. Rows sit under rs instead of info_rs, and
                // the caller's store_id claim value is echoed back, null when the claim is absent.
                var response = new
                {
                    daterange = DateRange,
                    rs = results,
                    store_id = store_id
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST store-items-report returns item rows for the caller's store over the resolved
        /// range. An associate_id can also be posted.
        /// </summary>
        [HttpPost("store-items-report")]
        public IActionResult StoreItemsReport([FromForm] StoreItemsFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // IsNullOrEmpty here means a blank date field posted as "" also triggers the
                    // "this_month" fallback.
                    if (string.IsNullOrEmpty(request.date_from) ||
                        string.IsNullOrEmpty(request.date_to))
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                // start and end are read after the rewrite above, so they always hold the resolved
                // range rather than the raw form values.
                string start = request.date_from ?? string.Empty;
                string end = request.date_to ?? string.Empty;
                string associate_id = request.associate_id ?? string.Empty;

                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);
                // associate_id is forwarded as an empty string when not posted; how an empty id is
                // treated is decided inside StoreItems.
                var info = _storeReportRepo.StoreItems(store_id ?? string.Empty, start, end, associate_id);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };
                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST stock-report returns stock rows for the caller's store over the resolved range,
        /// shaped by the posted report_type.
        /// </summary>
        [HttpPost("stock-report")]
        public IActionResult StockReport([FromForm] StockReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // As in the earlier actions, null and empty dates are treated alike when
                    // deciding whether to fall back to "this_month".
                    if (string.IsNullOrEmpty(request.date_from) ||
                        string.IsNullOrEmpty(request.date_to))
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                // Null-safe copies taken after the date rewrite; start and end are what the label
                // and the query use.
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var id = request.id ?? string.Empty;
                var report_type = request.report_type ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // The query is scoped by the claim's store id and varies by report_type, which
                // reaches the repository as "" when the form omits it.
                var info = _storeReportRepo.StockReport(store_id ?? string.Empty, start, end, report_type);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST referral-invoices-report returns invoices for the caller's store in the resolved
        /// range, narrowed by the posted referralor_corp_id.
        /// </summary>
        [HttpPost("referral-invoices-report")]
        public IActionResult ReferralInvoicesReport([FromForm] ReferralInvoicesFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;
                // This is the last action whose fallback checks IsNullOrEmpty; the later actions
                // test only for null.
                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    if (string.IsNullOrEmpty(request.date_from) ||
                        string.IsNullOrEmpty(request.date_to))
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                // The resolved range plus the posted filter fields are copied into null-safe
                // locals before the query.
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var referralor_corp_id = request.referralor_corp_id ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Arguments are store id, start, end and then referralor_corp_id, all strings; a
                // missing corp id is sent as "".
                var info = _storeReportRepo.ReferralInvoicesReport(store_id ?? string.Empty, start, end, referralor_corp_id);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST corporate-report returns corporate rows for the caller's store over the resolved
        /// range.
        /// </summary>
        [HttpPost("corporate-report")]
        public IActionResult CorporateReport([FromForm] CorporateReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // From this action on, the fallback tests only for null. A date posted as an
                    // empty string is kept, so date_from = "" with date_to set skips the
                    // "this_month" default. The query then runs with an empty start, and the label
                    // formats an empty date.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                // Null-safe copies are taken after the date handling, so start and end hold either
                // the resolved preset or the posted values.
                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Only the claim's store id and the range are passed to this query.
                var info = _storeReportRepo.CorporateReport(store_id ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST dryclean-report returns dry-cleaning invoice rows for the caller's store over the
        /// resolved range.
        /// </summary>
        [HttpPost("dryclean-report")]
        public IActionResult DrycleanReport([FromForm] DrycleanReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;
                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Null-only check: an empty posted date does not trigger the "this_month"
                    // default.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // DrycleanInvoiceReport takes the store id and the range only.
                var info = _storeReportRepo.DrycleanInvoiceReport(store_id ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST product-invoices-report returns invoices for one product in the caller's store over
        /// the resolved range. It binds a ProductSalesReportFormRequest.
        /// </summary>
        [HttpPost("product-invoices-report")]
        public IActionResult ProductInvoicesReport([FromForm] ProductSalesReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Null-only fallback to "this_month", as in the corporate report.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                // product_id is forwarded to the repository, as "" when not posted.
                var product_id = request.product_id ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Arguments are store id, start, end and product_id, in that order.
                var info = _storeReportRepo.ProductInvoicesReport(store_id ?? string.Empty, start, end, product_id);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST time-sheet-report returns time sheet entries for the caller's store over the
        /// resolved range.
        /// </summary>
        [HttpPost("time-sheet-report")]
        public IActionResult TimeSheetReport([FromForm] TimeSheetReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Only null dates fall back to "this_month"; empty strings pass through to the
                    // query.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                // branch_filter copies the store_id posted in the form. The query below uses the
                // store_id claim from the token instead.
                var branch_filter = request.store_id ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // TimeSheetList receives the claim's store id and the range.
                var info = _storeReportRepo.TimeSheetList(store_id ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };
                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST coupon-report returns coupon usage for the caller's store over the resolved range,
        /// narrowed by the posted discount_id.
        /// </summary>
        [HttpPost("coupon-report")]
        public IActionResult CouponReport([FromForm] CouponReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Null-only check, so a blank date field keeps its empty value.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                // discount_id selects the coupon; it reaches the repository as "" when not posted.
                var discount_id = request.discount_id ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Arguments are store id, start, end and discount_id.
                var info = _storeReportRepo.CouponReport(store_id ?? string.Empty, start, end, discount_id);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST service-coupon-report binds the same CouponReportFormRequest as coupon-report and
        /// resolves dates identically. It differs only in calling ServiceCouponReport.
        /// </summary>
        [HttpPost("service-coupon-report")]
        public IActionResult ServiceCouponReport([FromForm] CouponReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Same null-only fallback as coupon-report.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var discount_id = request.discount_id ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Same argument list as CouponReport: store id, start, end, discount_id.
                var info = _storeReportRepo.ServiceCouponReport(store_id ?? string.Empty, start, end, discount_id);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST customer-related-report returns customer rows for the caller's store over the
        /// resolved range, narrowed by the posted filter_region.
        /// </summary>
        [HttpPost("customer-related-report")]
        public IActionResult CustomerRelatedReport([FromForm] CustomerRelatedReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // An absent date falls back to "this_month"; an empty one is kept as is.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var discount_id = request.discount_id ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                // filter_region is the only optional form field this query receives, as "" when
                // omitted.
                var filter_region = request.filter_region ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Arguments are store id, start, end and filter_region.
                var info = _storeReportRepo.CustomerRelatedReport(store_id ?? string.Empty, start, end, filter_region);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST customer-corporate-report returns corporate customer rows for the caller's store
        /// over the resolved range, narrowed by corporate_type.
        /// </summary>
        [HttpPost("customer-corporate-report")]
        public IActionResult CustomerCorporateReport([FromForm] CustomerCorporateReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Null-only fallback to "this_month", matching the other actions from
                    // corporate-report on.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                // corporate_type is forwarded to the repository, as "" when not posted.
                var corporate_type = request.corporate_type ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Arguments are store id, start, end and corporate_type.
                var info = _storeReportRepo.CustomerCorporateReport(store_id ?? string.Empty, start, end, corporate_type);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST customer-report returns customer rows for the caller's store over the resolved
        /// range.
        /// </summary>
        [HttpPost("customer-report")]
        public IActionResult CustomerReport([FromForm] CustomerReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Same null-only date fallback as the neighbouring customer reports.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Only the claim's store id and the range reach CustomerReport.
                var info = _storeReportRepo.CustomerReport(store_id ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST top-performance-report returns ranked results for the caller's store. Ranking is
        /// controlled by the posted dimension, calculation, amount threshold and sort fields, over
        /// the resolved range.
        /// </summary>
        [HttpPost("top-performance-report")]
        public IActionResult TopPerformanceReport([FromForm] TopPerformanceReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // An absent date falls back to "this_month"; an empty string is kept.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                // condition here holds request.filter, the date filter name. The calculation
                // passed to the repository comes from request.condition on the next lines.
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                // calculation is read from the form field named condition, so clients post it
                // under "condition".
                var calculation = request.condition ?? string.Empty;
                var dimension = request.dimension ?? string.Empty;
                var sort = request.sort ?? string.Empty;
                // limit and amount_value are read as strings; amount_value is passed on
                // unconverted, and any numeric parsing happens in the repository.
                var limit = request.limit ?? string.Empty;
                var amount_value = request.amount_value ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Argument order is store id, start, end, dimension, calculation, amount_value,
                // sort. All are strings, so a reordering here would compile but query the wrong
                // values.
                var info = _storeReportRepo.TopPerformanceReport(store_id ?? string.Empty, start, end, dimension, calculation, amount_value, sort);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST refund-report returns refund rows for the caller's store over the resolved range.
        /// </summary>
        [HttpPost("refund-report")]
        public IActionResult RefundReport([FromForm] RefundReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Null-only date fallback to "this_month".
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // RefundReport takes the store id and the range only.
                var info = _storeReportRepo.RefundReport(store_id ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST buyback-report returns buyback rows for the caller's store over the resolved range.
        /// </summary>
        [HttpPost("buyback-report")]
        public IActionResult BuyBackReport([FromForm] BuyBackReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Null-only fallback, as in refund-report.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var emp_filter = request.emp_filter ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // BuybackReport takes the store id and the range only.
                var info = _storeReportRepo.BuybackReport(store_id ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST redo-report returns redo rows for the caller's store over the resolved range,
        /// narrowed by the posted redo_type.
        /// </summary>
        [HttpPost("redo-report")]
        public IActionResult RedoReport([FromForm] RedoReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // An absent date falls back to "this_month"; an empty one is kept.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                // redo_type is forwarded to the repository, as "" when not posted.
                var redo_type = request.redo_type ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Arguments are store id, start, end and redo_type.
                var info = _storeReportRepo.RedoReport(store_id ?? string.Empty, start, end, redo_type);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST transaction-report returns transaction rows for the caller's store over the
        /// resolved range.
        /// </summary>
        [HttpPost("transaction-report")]
        public IActionResult TransactionReport([FromForm] TransactionReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Null-only date fallback to "this_month".
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                // type copies the posted report_type; the query below is called with the store id
                // and range.
                var type = request.report_type ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // TransactionReport receives the claim's store id, start and end.
                var info = _storeReportRepo.TransactionReport(store_id ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST service-summary-report returns a summary of services for the caller's store over
        /// the resolved range.
        /// </summary>
        [HttpPost("service-summary-report")]
        public IActionResult ServiceSummaryReport([FromForm] ServiceSummaryReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Same null-only fallback as the other reports from corporate-report on.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // ServiceSummaryReport takes the store id and the range only.
                var info = _storeReportRepo.ServiceSummaryReport(store_id ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST tip-report returns tip rows for the caller's store over the resolved range. It is
        /// the only action that passes the mall_name claim to the repository.
        /// </summary>
        [HttpPost("tip-report")]
        public IActionResult TipReport([FromForm] TipsReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                // mall_name is read from the "mall_name" claim and is null when the token lacks
                // it; it is converted to "" at the repository call.
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Null-only date fallback to "this_month".
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var id = request.id ?? string.Empty;
                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                var store_type = request.store_type ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Argument order is store id, mall name, start, end. A token missing either claim
                // sends "" in that position.
                var info = _storeReportRepo.TipReport(store_id ?? string.Empty, mall_name ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST store-tip-report returns overall tip totals through StoreOverallTotalTips, scoped
        /// by the posted store_type and the caller's store.
        /// </summary>
        [HttpPost("store-tip-report")]
        public IActionResult StoreTipReport([FromForm] StoreTipsReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // An absent date falls back to "this_month"; an empty one is kept.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                var filter_branch = request.filter_branch ?? string.Empty;
                // store_type comes from the form, as "" when omitted.
                var store_type = request.store_type ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // Here store_type comes first, before the claim's store id and the range; this
                // order differs from the other actions, where the store id leads.
                var info = _storeReportRepo.StoreOverallTotalTips(store_type, store_id ?? string.Empty, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// POST customer-history-report returns the history of one customer, identified by the
        /// posted customer_id, over the resolved range.
        /// </summary>
        [HttpPost("customer-history-report")]
        public IActionResult CustomerHistoryReport([FromForm] CustomerHistoryReportFormRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string filter = request.filter ?? string.Empty;

                if (request.filter != "None")
                {
                    var dates = DateHelpers.GetTheDates(filter, request.date_from ?? "", request.date_to ?? "");
                    request.date_from = dates["date1"] ?? "";
                    request.date_to = dates["date2"] ?? "";
                }
                else
                {
                    // Null-only date fallback to "this_month", as in the other late actions.
                    if (request.date_from == null ||
                        request.date_to == null)
                    {
                        var dates = DateHelpers.GetTheDates("this_month", request.date_from ?? "", request.date_to ?? "");

                        request.date_from = dates["date1"] ?? "";
                        request.date_to = dates["date2"] ?? "";
                    }
                }

                var start = request.date_from ?? string.Empty;
                var end = request.date_to ?? string.Empty;
                var condition = request.filter ?? string.Empty;
                // customer_id becomes the lookup key, "" when omitted. customer_name is read from
                // the form as well.
                var customer_id = request.customer_id ?? string.Empty;
                var customer_name = request.customer_name ?? string.Empty;
                string DateRange = "From " + DateHelpers.FormatDateWithDay(start) + " - To - " + DateHelpers.FormatDateWithDay(end);

                // The lookup is keyed by customer_id, start and end; the store id claim is not
                // among its arguments, so the rows are selected by customer and range alone.
                var info = _storeReportRepo.CustomerHistoryDetails(customer_id, start, end);

                var response = new
                {
                    daterange = DateRange,
                    info_rs = info
                };

                return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }
    }
}
