/*
 * Exposes authenticated HTTP endpoints for a store's daily cash register, taking form-posted
 * requests: opening it, listing and fetching it, updating its counts, reconciling, closing it, and
 * logging manual drawer openings. Handlers that need a store read it from the caller's "store_id"
 * claim. They load or build a CashRegisterModel through CashRegisterRepo, replace one section of
 * it (opening counts, end counts, payment summary with drawer totals, or status) and write the
 * whole record back with UpdateCashRegister. SaveTodaysBalance creates the record with every
 * section filled, and the update handlers need that record to exist under the posted id. Every
 * handler catches exceptions, logs them and returns their message as an error response.
 */
using System;
using System.Linq;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GalvoLin.Models;
using GalvoLin.Models.Core.CashRegister;
using GalvoLin.RequestModels;
using GalvoLin.Modules;
using LanlenorDbService.Modules;
using GalvoLin.Repositories;
using GalvoLin.Helpers;
using Newtonsoft.Json.Linq;
using GalvoLin.Models.Core.DrawerModel;
using System.Security.Claims;

namespace GalvoLin.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller, because the handlers read the store from the
    /// user's claims. All routes are POST and bind their input from form fields, not a JSON body.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/cash-register")]
    public class CashRegisterController : ControllerBase
    {
        /// <summary>
        /// Default collection of the database that DatabaseModule supplies; reads and writes in
        /// this controller go through the two repositories.
        /// </summary>
        private readonly Collection _collection;
        private readonly ILogger<CashRegisterController> _logger;
        /// <summary>
        /// Reads and writes the cash register records that every action except OpenStoreDrawer
        /// works on.
        /// </summary>
        private readonly CashRegisterRepo _cashRegisterRepo;
        /// <summary>
        /// Stores drawer-opening history entries for OpenStoreDrawer.
        /// </summary>
        private readonly StoreDrawerRepo _storeDrawerRepo;

        public CashRegisterController(DatabaseModule databaseModule,ILogger<CashRegisterController> logger, CashRegisterRepo cashRegisterRepo, StoreDrawerRepo storeDrawerRepo)
        {
            // Only the logger is checked for null here; the repositories and database module are
            // used as given.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The database is obtained once per controller instance, and its default collection is
            // kept for the lifetime of the request.
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
            _cashRegisterRepo = cashRegisterRepo;
            _storeDrawerRepo = storeDrawerRepo;
        }

        /// <summary>
        /// Returns one page of registers for a branch and date range, plus the total count, so the
        /// client can build pagination from PageLimit, TotalCount and CurrentPage.
        /// </summary>
        [HttpPost("cash-register-today")]
        public IActionResult CashRegisterToday([FromForm] SearchCashRegisterRequest request)
        {
            try
            {
                // The "mall_name" claim is read the same way as "store_id"; a missing claim yields
                // null rather than an exception because of the null-conditional access.
                string database_name = AppConstants.DATABASE_NAME;
                var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                var storeId = storeClaim?.Value;
                var mallClaim = User.Claims.FirstOrDefault(c => c.Type == "mall_name");
                var mallName = mallClaim?.Value;

                // A branch posted in the form takes precedence; the caller's own store id is used
                // only when none is sent.
                string branch = request.branch ?? storeId;
                // A missing page number becomes 0 here rather than 1.
                int currentPage = request.current_page.GetValueOrDefault();
                string date_from = request.date_from ?? string.Empty;
                string date_to = request.date_to ?? string.Empty;
                string filter = request.filter ?? string.Empty;

                int pageLimit = AppConstants.PAGE_LIMIT;
                // Pages are 1-based: with a page limit of 10, page 3 gives offset (3 - 1) * 10 =
                // 20, so rows 21 to 30 are returned. A missing page (0) gives an offset of minus
                // one page limit.
                int offset = (currentPage - 1) * pageLimit;

                // Any filter other than exactly "None", including a missing one (which reaches
                // GetTheDates as an empty string), is handed to GetTheDates together with the
                // posted dates, and the range it returns replaces them.
                if(request.filter != "None")
                {
                    // GetTheDates returns an indexable result keyed by "date1" and "date2" for the
                    // start and end of the range; a null entry is turned into an empty string.
                    var dates = DateHelpers.GetTheDates(filter, date_from, date_to);
                    date_from = dates["date1"] ?? "";
                    date_to = dates["date2"] ?? "";
                }
                else if (date_from == "" || date_to == "")
                {
                    // With filter "None", a range with either end missing falls back to the
                    // "this_month" preset; if both dates are posted, they are passed to the
                    // repository unchanged.
                    var dates = DateHelpers.GetTheDates("this_month", date_from, date_to);
                    date_from = dates["date1"] ?? "";
                    date_to = dates["date2"] ?? "";
                }


                // The list and the count take the same range and branch, so TotalCount describes
                // the whole result set that the paged list is cut from.
                var cashRegisterList = _cashRegisterRepo.CashRegisterToday(date_from, date_to, branch, pageLimit, offset);
                var total = _cashRegisterRepo.CountCashRegister(date_from, date_to, branch);
                // The resolved dates are echoed back so the client can show which range a preset
                // filter turned into.
                var response = new
                {
                    CashRegisterList = cashRegisterList,
                    PageLimit = pageLimit,
                    TotalCount = total,
                    CurrentPage = currentPage,
                    date_from = date_from,
                    date_to = date_to
                };

                return ResponseHelper.OkResponse(response);
            }
            catch(Exception ex)
            {
                // The same log text is used in every handler of this controller; only the
                // exception object tells them apart.
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Looks up one register by the posted register_id and returns it as is; a missing id is
        /// sent to the repository as an empty string.
        /// </summary>
        [HttpPost("single-cash-register")]
        public IActionResult SingleCashRegister([FromForm] SearchCashRegisterRequest request)
        {
            try
            {
                string registerId = request.register_id ?? string.Empty;
                // There is no null check here, so a register that is not found is passed straight
                // to OkResponse.
                CashRegisterModel cashRegister = _cashRegisterRepo.GetSingleCashRegister(registerId);
                return ResponseHelper.OkResponse(cashRegister);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Records that the store drawer was opened outside a sale, with the posted reason and
        /// source, as a "store_drawer_history" document, not as a change to the cash register.
        /// </summary>
        [HttpPost("open-store-drawer")]
        public IActionResult OpenStoreDrawer([FromForm] OpenStoreDrawerRequest request)
        {
            try
            {
                var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                var storeId = storeClaim?.Value;
                // The id is generated from the caller's store id, which is null if the claim is
                // missing.
                string storeDrawerId = UtilityHelpers.GenerateUniqueID(storeId);
                // The employee id is a fixed value, and date, time and updated timestamp all come
                // from the server clock at the moment of the request.
                DrawerHistoryModel storeDrawerHistory = new DrawerHistoryModel()
                {
                    Id = storeDrawerId,
                    EmployeeId = "5552",
                    BranchId = storeId,
                    Date = UtilityHelpers.GetDateToday(),
                    Time = UtilityHelpers.GetCurrentTime(),
                    Reason = request.reason,
                    Source = request.source,
                    UpdatedDate = UtilityHelpers.GetDateTimeCurrent(),
                    Type = "store_drawer_history"
                };

                // A false result from the repository gives an error response; the built entry is
                // returned only when the write succeeded.
                bool created = _storeDrawerRepo.create(storeDrawerHistory);
                if(created)
                {
                    return ResponseHelper.OkResponse(storeDrawerHistory, "Store drawer opened successfully.");
                }
                else
                {
                    return ResponseHelper.ErrorResponse("Failed to open store drawer.");
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the opening count of an existing register, for example when a manager corrects
        /// the morning count.
        /// </summary>
        [HttpPost("update-todays-balance")]
        public IActionResult UpdateTodaysBalance([FromForm] UpdateTodayBalanceRequest request)
        {
            try
            {
                // The register is looked up first, so an unknown or empty id ends the request
                // before anything is written.
                string registerId = request.register_id ?? string.Empty;
                var cashRegister = _cashRegisterRepo.GetSingleCashRegister(registerId);
                if(cashRegister == null)
                {
                    return ResponseHelper.ErrorResponse("Cash register not found.");
                }

                // The whole opening section is replaced, not merged: any denomination left out of
                // the form becomes 0, and a missing manager id becomes an empty string.
                var cashRegisterOpen = new CashRegisterOpen
                {
                    Hundreds = request.total_hundreds ?? 0,
                    Fifties = request.total_fifties ?? 0,
                    Twenty = request.total_twenties ?? 0,
                    Ten = request.total_tens ?? 0,
                    Five = request.total_fives ?? 0,
                    Ctwo = request.total_coins_twos ?? 0,
                    Cone = request.total_coins_ones ?? 0,
                    Czerotwofive = request.total_coins_two_five ?? 0,
                    Conezero = request.total_coins_one_zero ?? 0,
                    Czerozerofive = request.total_coins_zero_five ?? 0,
                    ManagerId = request.manager_id ?? string.Empty,
                    TotalBalance = request.total_balance ?? 0
                };
                
                cashRegister.CashRegisterOpen = cashRegisterOpen;

                // The full register record is written back, so other sections go back unchanged in
                // the same write.
                bool updated = _cashRegisterRepo.UpdateCashRegister(cashRegister);
                if(updated == true)
                {
                   return ResponseHelper.OkResponse(cashRegister, "Cash Register Updated");
                }
                else
                {
                    return ResponseHelper.ErrorResponse("Sorry cannot update cash register");
                }

            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

    
        /// <summary>
        /// Same pattern as UpdateTodaysBalance, but for the end-of-day count; the register id comes
        /// from the end_day_id field, not register_id.
        /// </summary>
        [HttpPost("update-todays-end-balance")]
        public IActionResult UpdateTodaysEndBalance([FromForm] UpdateTodayEndBalanceRequest request)
        {
            try
            {
                string registerId = request.end_day_id ?? string.Empty;
                var cashRegister = _cashRegisterRepo.GetSingleCashRegister(registerId);
                if(cashRegister == null)
                {
                     return ResponseHelper.ErrorResponse("Cash register not found.");
                }

                // The posted total goes into ClosingBalance. As with the opening count,
                // denominations left out become 0 and the earlier end section is discarded
                // entirely.
                var cashRegisterEnd = new CashRegisterEnd
                {
                   Hundreds = request.total_hundreds ?? 0,
                    Fifties = request.total_fifties ?? 0,
                    Twenty = request.total_twenties ?? 0,
                    Ten = request.total_tens ?? 0,
                    Five = request.total_fives ?? 0,
                    Ctwo = request.total_coins_twos ?? 0,
                    Cone = request.total_coins_ones ?? 0,
                    Czerotwofive = request.total_coins_two_five ?? 0,
                    Conezero = request.total_coins_one_zero ?? 0,
                    Czerozerofive = request.total_coins_zero_five ?? 0,
                    ManagerId = request.manager_id ?? string.Empty,
                    ClosingBalance = request.total_balance ?? 0
                };

                // Because the end section is a new object, the closing date and time stored on the
                // old one are not kept; CloseDrawer sets them later.
                cashRegister.CashRegisterEnd = cashRegisterEnd;

                bool updated = _cashRegisterRepo.UpdateCashRegister(cashRegister);
                if(updated == true)
                {
                   return ResponseHelper.OkResponse(cashRegister, "End of the day cash is Updated");
                }
                else
                {
                    return ResponseHelper.ErrorResponse("Sorry cannot update end of the cash");
                }

            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }
    
        /// <summary>
        /// Builds the reconciliation view for one register: its opening and closing totals, the
        /// recorded payment summary and drawer counts, and the amounts the repository states for
        /// the register's date.
        /// </summary>
        [HttpPost("register-recon")]
        public IActionResult RegisterRecon([FromForm] SearchCashRegisterRequest request)
        {
             try
            {
                var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                var storeId = storeClaim?.Value;
                string registerId = request.register_id ?? string.Empty;
                var cashRegister = _cashRegisterRepo.GetSingleCashRegister(registerId);
                if(cashRegister == null)
                {
                     return ResponseHelper.ErrorResponse("Cash register not found.");
                }

                // The stated amounts are looked up by the register's own date but by the caller's
                // store claim, not by the register's BranchId. A register without a date is
                // queried with an empty string.
                StatedAmountArrModel statedAmount = _cashRegisterRepo.StatedAmountArr(cashRegister.Date ?? "" , storeId);
                // Null-conditional access means a register missing its open, end or drawer section
                // reports null for those fields instead of failing; registers created by
                // SaveTodaysBalance have all three sections.
                var response = new
                {
                    OpenSum = cashRegister.CashRegisterOpen?.TotalBalance,
                    EndOfDaySum = cashRegister.CashRegisterEnd?.ClosingBalance,
                    PaymentSummery = cashRegister.PaymentSummery,
                    StatusType = cashRegister.StatusType,
                    TotalHundreds = cashRegister.DrawerAmount?.TotalHundreds,
                    TotalFifties = cashRegister.DrawerAmount?.TotalFifties,
                    TotalTwenties = cashRegister.DrawerAmount?.TotalTwenties,
                    TotalTens = cashRegister.DrawerAmount?.TotalTens,
                    TotalFives = cashRegister.DrawerAmount?.TotalFives,
                    TotalCoinsTwos = cashRegister.DrawerAmount?.TotalCoinsTwos,
                    TotalCoinsOnes = cashRegister.DrawerAmount?.TotalCoinsOnes,
                    TotalCoinsTwoFive = cashRegister.DrawerAmount?.TotalCoinsTwoFive,
                    TotalCoinsOneZero = cashRegister.DrawerAmount?.TotalCoinsOneZero,
                    TotalCoinsZeroFive = cashRegister.DrawerAmount?.TotalCoinsZeroFive,
                    StatedCash = statedAmount.StatedCash,
                    StatedVisa = statedAmount.StatedVisa,
                    StatedDebit = statedAmount.StatedDebit,
                    StatedAmex = statedAmount.StatedAmex,
                    StatedDiscover = statedAmount.StatedDiscover,
                    StatedMaster = statedAmount.StatedMaster,
                    StatedGiftcard = statedAmount.StatedGiftcard,
                    StatedTips = statedAmount.StatedTips
                };
                return ResponseHelper.OkResponse(response);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }
    
        /// <summary>
        /// Stores the counted, actual amounts per payment type, the counted drawer denominations
        /// and the deposit amount for a register, all in one write.
        /// </summary>
        [HttpPost("update-payment-summery")]
        public IActionResult UpdatePaymentSummery([FromForm] UpdatePaymentSummeryRequest request)
        {
            try
            {
                var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                var storeId = storeClaim?.Value;
                string registerId = request.register_id ?? string.Empty;
                var cashRegister = _cashRegisterRepo.GetSingleCashRegister(registerId);
                if(cashRegister == null)
                {
                     return ResponseHelper.ErrorResponse("Cash register not found.");
                }
                // The summary is stamped with the server's current date and time, not the
                // register's date, and replaces any earlier summary completely.
                var paymentSummary = new PaymentSummery
                {
                    ManagerId = request.manager_id ?? "",
                    Cash = request.actual_cash,
                    Debit = request.actual_debit,
                    Visa = request.actual_visa,
                    Amex = request.actual_amex,
                    Master = request.actual_master,
                    Discover = request.actual_discover,
                    Gift = request.actual_gift_card,
                    Tip = request.actual_tip,
                    Date = UtilityHelpers.GetDateToday(),
                    Time = UtilityHelpers.GetCurrentTime(),
                    EndingBalance = request.total_end_balance_val,
                    Difference = request.total_diff,
                    Notes = request.notes ?? string.Empty
                };
                 cashRegister.PaymentSummery = paymentSummary;
                // The drawer counts are replaced along with the summary, so the two always come
                // from the same request.
                var drawerAmount = new DrawerAmount
                {
                    TotalHundreds = request.total_hundreds,
                    TotalFifties = request.total_fifties,
                    TotalTwenties = request.total_twenties,
                    TotalTens = request.total_tens,
                    TotalFives = request.total_fives,
                    TotalCoinsTwos = request.total_coins_twos,
                    TotalCoinsOnes = request.total_coins_ones,
                    TotalCoinsTwoFive = request.total_coins_two_five,
                    TotalCoinsOneZero = request.total_coins_one_zero,
                    TotalCoinsZeroFive = request.total_coins_zero_five
                };
                cashRegister.DrawerAmount = drawerAmount;
                // The deposit amount is overwritten with the posted value; the initial 0 from
                // SaveTodaysBalance is kept only until this handler runs.
                cashRegister.AmountDeposit = request.amount_deposit;
                bool updated = _cashRegisterRepo.UpdateCashRegister(cashRegister);
                if(updated == true)
                {
                   return ResponseHelper.OkResponse(cashRegister, "Payment Summery is Updated");
                }
                else
                {
                    return ResponseHelper.ErrorResponse("Sorry cannot update Payment Summery");
                }

            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Marks a register closed, records who closed it and stamps the closing date and time on
        /// its end section.
        /// </summary>
        [HttpPost("close-drawer")]
        public IActionResult CloseDrawer([FromForm] CloseDrawerRequest request)
        {
            try
            {
                var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                var storeId = storeClaim?.Value;
                string registerId = request.register_id ?? string.Empty;
                var cashRegister = _cashRegisterRepo.GetSingleCashRegister(registerId);
                if(cashRegister == null)
                {
                     return ResponseHelper.ErrorResponse("Cash register not found.");
                }
                // Setting StatusType to "close" is what lets SaveTodaysBalance tell this register
                // apart from an open one.
                cashRegister.StatusType = "close";
                cashRegister.ClosedBy = request.associate_id;
                // A register created by SaveTodaysBalance always has an end section, so in that
                // case the stamp lands on the stored object that is written below.
                CashRegisterEnd cashRegisterClosed = cashRegister.CashRegisterEnd ?? new CashRegisterEnd();
                cashRegisterClosed.ClosingDate = UtilityHelpers.GetDateToday();
                cashRegisterClosed.ClosingTime = UtilityHelpers.GetCurrentTime();
                // The whole record, now holding the new status and closer, is persisted in one
                // update.
                bool updated = _cashRegisterRepo.UpdateCashRegister(cashRegister);
                if(updated == true)
                {
                   return ResponseHelper.OkResponse(cashRegister, "Cash Drawer Closed successfully");
                }
                else
                {
                    return ResponseHelper.ErrorResponse("Error cannot close Dash Drawer");
                }

            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Opens today's register for the caller's store with the posted opening count, unless the
        /// repository reports one already counted for today.
        /// </summary>
        [HttpPost("save-todays-balance")]
        public IActionResult SaveTodaysBalance([FromForm] SaveTodaysBalanceRequest request)
        {
            try
            {
                var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                var storeId = storeClaim?.Value;
                // The count comes from the repository by store; any value above zero refuses the
                // request, and the message covers both a register still open and a drawer already
                // closed today.
                var openRegistersToday = _cashRegisterRepo.CheckRegisterOpenToday(storeId);
                if(openRegistersToday > 0)
                {
                    return ResponseHelper.ErrorResponse("Please close the opened cash register or Drawer already closed for today");
                }
                else
                {
       
                    // Id and RegisterId get the same generated value, so clients can pass either
                    // to the lookup used by the other handlers.
                    var registerId = UtilityHelpers.GenerateUniqueID(storeId);
                    // Every section is created here, with zeros and empty strings where nothing is
                    // known yet. That lets the later update handlers and RegisterRecon find each
                    // section in place rather than null.
                    var cashRegister = new CashRegisterModel()
                    {
                        Id = registerId,
                        RegisterId = registerId,
                        ManagerId = request.manager_id,
                        BranchId = storeId,
                        StatusType = "open",
                        Type = "cash_register",
                        Date = UtilityHelpers.GetDateToday(),
                        ClosedBy = "",
                        AmountDeposit = 0,
                        CashRegisterOpen = new CashRegisterOpen
                        {
                            Date = UtilityHelpers.GetDateToday(),
                            Time = UtilityHelpers.GetCurrentTime(),
                            Hundreds = request.total_hundreds,
                            Fifties = request.total_fifties,
                            Twenty = request.total_twenties,
                            Ten = request.total_tens,
                            Five = request.total_fives,
                            Cone = request.total_coins_ones,
                            Conezero = request.total_coins_one_zero,
                            Ctwo = request.total_coins_twos,
                            Czerotwofive = request.total_coins_two_five,
                            Czerozerofive = request.total_coins_zero_five,
                            TotalBalance = request.total_balance
                        },
                        CashRegisterEnd = new CashRegisterEnd()
                        {
                            Hundreds = 0,
                            Fifties = 0,
                            Twenty = 0,
                            Ten = 0,
                            Five = 0,
                            Ctwo = 0,
                            Cone = 0,
                            Czerotwofive = 0,
                            Conezero = 0,
                            Czerozerofive = 0,
                            ManagerId = "",
                            ClosingBalance = 0,
                            ClosingDate = "",
                            ClosingTime = ""
                        },
                        PaymentSummery = new PaymentSummery()
                        {
                            ManagerId = "",
                            Cash = 0,
                            Debit = 0,
                            Visa = 0,
                            Amex = 0,
                            Master = 0,
                            Discover = 0,
                            Gift = 0,
                            Tip = 0,
                            Date = "",
                            Time = "",
                            EndingBalance = 0,
                            Difference = 0,
                            Notes = ""
                        },
                        DrawerAmount = new DrawerAmount()
                        {
                            TotalHundreds = 0,
                            TotalFifties = 0,
                            TotalTwenties = 0,
                            TotalTens = 0,
                            TotalFives = 0,
                            TotalCoinsTwos = 0,
                            TotalCoinsOnes = 0,
                            TotalCoinsTwoFive = 0,
                            TotalCoinsOneZero = 0,
                            TotalCoinsZeroFive = 0
                        }
                    };

                // On success the response carries an empty string as data, not the new register,
                // so the client has to fetch the list to learn its id.
                bool registerCreation = _cashRegisterRepo.create(cashRegister);
                if(registerCreation == true)
                {
                    return ResponseHelper.OkResponse("", "Cash Register Opened");
                }
                else
                {
                    return ResponseHelper.ErrorResponse("Sorry cannot open cash register");
                }
                   
                    
                }
            }
            catch(Exception ex)
            {
                // Exceptions from the claim lookup, the open-register check or the create call all
                // end here, and their message is returned to the caller.
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }   
    }
}
