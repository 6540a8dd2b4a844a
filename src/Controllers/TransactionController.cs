/*
 * Exposes the authenticated transaction endpoints under api/transaction, each a form POST that
 * reads request fields, fills defaults, calls TransactionRepo and wraps the result with
 * ResponseHelper. The void, redo, refund and buyback actions share one request shape: order_items
 * and customer_receipt arrive as JSON strings. These are deserialized, stamped with a freshly
 * generated id and the requested invoice status, then passed to the matching repository method.
 * Refund, buyback and checkout can also build a cash drawer history record, which is sent with
 * them when drawer_status is "Yes". Every action catches all exceptions, logs them and returns the
 * exception message through ResponseHelper.ErrorResponse.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Serilog.Context;
using GalvoLin.Models;
using GalvoLin.RequestModels;
using GalvoLin.Repositories;
using LanlenorDbService.Modules;
using Couchbase.Lite;


using Newtonsoft.Json;
using System.Security.Claims;
using GalvoLin.Modules;

namespace GalvoLin.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user because of the class-level Authorize attribute,
    /// and several of them read the store from that user's "store_id" claim.
    /// </summary>
    [Route("api/transaction")]
    [ApiController]
    [Authorize]
    public class TransactionController : ControllerBase
    {

        /// <summary>
        /// Default collection of the database obtained from DatabaseModule, resolved once when the
        /// controller is constructed.
        /// </summary>
        private readonly Collection _collection;
        private readonly ILogger<TransactionController> _logger;

        /// <summary>
        /// Repository that does all reading and writing for these actions; the controller only
        /// shapes input and output around it.
        /// </summary>
        private readonly TransactionRepo _transactionRepo;

        /// <summary>
        /// Only the logger is null-checked here; a null repository or database module surfaces
        /// later, inside an action or at GetDatabase.
        /// </summary>
        public TransactionController(TransactionRepo transactionRepo, DatabaseModule databaseModule, ILogger<TransactionController> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _transactionRepo = transactionRepo;

            // The database is fetched before the default collection is taken from it, so a failure
            // in DatabaseModule stops construction.
            Database database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
        }

        /// <summary>
        /// Searches invoices for a store and date range, defaulting the range to the whole current
        /// month when the client omits it.
        /// </summary>
        [HttpPost("search-invoice")]
       public IActionResult SearchInvoice([FromForm] SearchTransactionRequest request)
        {
            try
            {
                 // A missing claim gives a null store id, which is used only when the form also
                 // lacks store_code.
                 var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                 string _storeId = storeClaim?.Value;

                 // DateTime.Now is server local time, so the default month follows the server's
                 // clock, not the client's.
                 DateTime today = DateTime.Now;
                 DateTime firstDayOfCurrentMonth = new DateTime(today.Year, today.Month, 1);
                 // Adding one month to day 1 and stepping back a day lands on the month's last
                 // day: in a 30-day month the default range runs from day 01 to day 30.
                 DateTime lastDayOfCurrentMonth = firstDayOfCurrentMonth.AddMonths(1).AddDays(-1);


                 // The ?? fallbacks replace only null values, so an empty store_code or date
                 // string from the form is passed through unchanged rather than defaulted.
                 string storeCode = request.store_code ?? _storeId;
                 string invoiceid = request.invoice_id ?? string.Empty;
                 string filterType = request.filter_type ?? string.Empty;
                 // Defaults are formatted as yyyy-MM-dd, which is the format the echoed date_from
                 // and date_to take when the client omits them.
                 string dateFrom = request.date_from ?? firstDayOfCurrentMonth.ToString("yyyy-MM-dd");
                 string dateTo = request.date_to ?? lastDayOfCurrentMonth.ToString("yyyy-MM-dd");
                 string dateFilter = request.date_filter ?? string.Empty;

                 // Only the invoice id, filter type, store code and date bounds reach the
                 // repository.
                 var invoices = _transactionRepo.GetCustomerOrders(invoiceid, filterType, storeCode, dateFrom, dateTo);

                 // The effective date range is echoed back so the client can see which defaults
                 // were applied.
                 var response = new { date_from = dateFrom, date_to = dateTo, invoices = invoices };

                 return ResponseHelper.OkResponse(response, "");
            }
            catch (Exception ex)
            {
                // Any exception is logged with its stack and its message is returned to the caller
                // as the error text.
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Returns one invoice looked up by the form's id field; a missing id becomes an empty
        /// string before the lookup.
        /// </summary>
        [HttpPost("single-invoice")]
       public IActionResult SingleInvoice([FromForm] GeneralFormRequest request)
        {
            try
            {

                string invoiceid = request.id ?? string.Empty;

                // Whatever the repository returns, including null, is passed straight to
                // OkResponse.
                var invoice = _transactionRepo.GetSingleInvoice(invoiceid);

                return ResponseHelper.OkResponse(invoice, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

                /// <summary>
                /// Returns an invoice together with its schedule and fit names, flattening the
                /// commonly used invoice fields to the top level of the response.
                /// </summary>
                [HttpPost("invoice-details")]
       public IActionResult InvoiceDetails([FromForm] GeneralFormRequest request)
        {
            try
            {

                string invoiceid = request.id ?? string.Empty;

                // The ?. chains below turn a null result, a null Schedule or a null Invoice into
                // null fields instead of an exception.
                var invoice_details = _transactionRepo.GetInvoiceDetails(invoiceid);

                  var scheduleId   = invoice_details?.Schedule?.Id;
                  var scheduleName = invoice_details?.Schedule?.ScheduleName;
                  var customerName = invoice_details?.Invoice?.Customer;
                  var customerTel = invoice_details?.Invoice?.CustomerTel;
                  var referalOrCorp = invoice_details?.Invoice?.ReferalOrCorp;
                  var accountType = invoice_details?.Invoice?.AccountType;
                  var referalOrCorpId = invoice_details?.Invoice?.ReferalOrCorpId;
                  var description = invoice_details?.Invoice?.Description;
                  var defectReason = invoice_details?.Invoice?.DefectReason;
                  var dueTime = invoice_details?.Invoice?.DueTime;
                  var dueDate = invoice_details?.Invoice?.DueDate;
                  var discountMethod = invoice_details?.Invoice?.DiscountMethod;
                  var discount  =  invoice_details?.Invoice?.Discount;
                  var totalQty = invoice_details?.Invoice?.TotalQty;
                  var totalBill = invoice_details?.Invoice?.TotalBill;
                  var totalAfterDisc = invoice_details?.Invoice?.TotalAfterDisc;
                  var totalDiscount = invoice_details?.Invoice?.TotalDiscount;
                  var taxCode = invoice_details?.Invoice?.TaxCode;
                  var canadaExempt = invoice_details?.Invoice?.CanadaExempt;
                  var provinceExempt = invoice_details?.Invoice?.ProvinceExempt;
                  var invoiceServices = invoice_details?.Invoice?.InvoiceServices;
                  var pickupName = invoice_details?.Invoice?.PickupName;
                  var customerSignature  =  invoice_details?.Invoice?.CustomerSignature;
                  // The whole invoice object is also included, so the flattened fields appear
                  // twice in the payload: once at the top level and once nested.
                  var invoice   = invoice_details?.Invoice;
                  var fitNames  =  invoice_details?.FitNames;
    
    
                 // Property names here are the JSON keys the client receives, so renaming any of
                 // them changes the response contract.
                 var data = new
                 {
                    scheduleId   = scheduleId,
                    scheduleName = scheduleName,
                    customerName = customerName,
                    customerTel = customerTel,
                    referalOrCorp = referalOrCorp,
                    accountType = accountType,
                    referalOrCorpId = referalOrCorpId,
                    description = description,
                    defectReason = defectReason,
                    dueTime = dueTime,
                    dueDate = dueDate,
                    discountMethod = discountMethod,
                    discount = discount,
                    totalQty = totalQty,
                    totalBill = totalBill,
                    totalAfterDisc = totalAfterDisc,
                    totalDiscount = totalDiscount,
                    taxCode = taxCode,
                    canadaExempt = canadaExempt,
                    provinceExempt = provinceExempt,
                    invoiceServices = invoiceServices,
                    pickupName = pickupName,
                    customerSignature = customerSignature,
                    invoice = invoice,
                    fitNames = fitNames
                 };

                return ResponseHelper.OkResponse(data, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        
       /// <summary>
       /// Returns redo reasons matching a keyword; a missing keyword is sent to the repository as
       /// an empty string.
       /// </summary>
       [HttpPost("redo-reason-list")]
       public IActionResult GetRedoReasonList([FromForm] SearchForm request)
        {
            try
            {

                string keyword = request.keyword ?? string.Empty;

                var redo_reason = _transactionRepo.GetRedoReasonList(keyword);

                return ResponseHelper.OkResponse(redo_reason, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Records a void receipt for an invoice and updates the customer invoice with the
        /// requested status in a single repository call.
        /// </summary>
        [HttpPost("void-invoice")]
       public IActionResult VoidInvoice([FromForm] VoidReceiptRequest request)
        {
            try
            {
                 // The store id feeds GenerateUniqueID, so a missing claim means a null value is
                 // passed to it.
                 var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                 string _storeId = storeClaim?.Value;

                 string _void_id = UtilityHelpers.GenerateUniqueID(_storeId);

                 // The status is taken as sent and may be null; it is applied only when
                 // customer_receipt parses.
                 string inv_status = request.inv_status;

                 var void_receipt = new GalvoLin.Models.Core.VoidReceiptModel.VoidReceiptModel();
                 var customer_invoice = new GalvoLin.Models.Core.InvoiceModel.InvoiceModel();

                 // When order_items is empty or parses to null, the blank model created above is
                 // sent on without the generated id.
                 if(!string.IsNullOrEmpty(request.order_items))
                 {
                    var voidModel = JsonConvert.DeserializeObject<GalvoLin.Models.Core.VoidReceiptModel.VoidReceiptModel>(request.order_items);
                    if(voidModel != null)
                    {
                        // The same generated value fills both VoidId and Id, so the stored void
                        // record's id equals its void id.
                        voidModel.VoidId = _void_id;
                        voidModel.Id = _void_id;
                        void_receipt = voidModel;
                    }
                 }

                 // If customer_receipt is missing, a blank InvoiceModel reaches the repository and
                 // the requested status is not set on it.
                 if(!string.IsNullOrEmpty(request.customer_receipt))
                 {
                    var customerModel = JsonConvert.DeserializeObject<GalvoLin.Models.Core.InvoiceModel.InvoiceModel>(request.customer_receipt);
                    if(customerModel != null)
                    {
                        // The client-supplied status replaces whatever Status the deserialized
                        // invoice carried.
                        customerModel.Status = inv_status;
                        customer_invoice = customerModel;
                    }
                 }
                
                // The repository's boolean decides the response: true returns the void receipt
                // with its new id, false returns an error message.
                bool void_status =  _transactionRepo.VoidReceipt(void_receipt, customer_invoice);

                if(void_status )
                {
                    return ResponseHelper.OkResponse(void_receipt, "Invoice marked with void successfully");
                }else{
                    return ResponseHelper.ErrorResponse("Invoice cannot marked with voide");
                }


            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as voiding, but builds a redo receipt and calls RedoReceipt; it accepts the
        /// same request type.
        /// </summary>
        [HttpPost("redo-invoice")]
       public IActionResult RedoInvoice([FromForm] VoidReceiptRequest request)
        {
            try
            {
                 var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                 string _storeId = storeClaim?.Value;

                 // A new id is generated per request, so retrying the same request produces a
                 // second, distinct redo id.
                 string _redo_id = UtilityHelpers.GenerateUniqueID(_storeId);

                 string inv_status = request.inv_status;

                 var redo_receipt = new GalvoLin.Models.Core.VoidReceiptModel.RedoReceiptModel();
                 var customer_invoice = new GalvoLin.Models.Core.InvoiceModel.InvoiceModel();

                 if(!string.IsNullOrEmpty(request.order_items))
                 {
                    var redoModel = JsonConvert.DeserializeObject<GalvoLin.Models.Core.VoidReceiptModel.RedoReceiptModel>(request.order_items);
                    if(redoModel != null)
                    {
                        // RedoId and Id both receive the generated value, only when order_items
                        // parses to a non-null model.
                        redoModel.RedoId = _redo_id;
                        redoModel.Id = _redo_id;
                        redo_receipt = redoModel;
                    }
                 }

                 if(!string.IsNullOrEmpty(request.customer_receipt))
                 {
                    var customerModel = JsonConvert.DeserializeObject<GalvoLin.Models.Core.InvoiceModel.InvoiceModel>(request.customer_receipt);
                    if(customerModel != null)
                    {
                        customerModel.Status = inv_status;
                        customer_invoice = customerModel;
                    }
                 }
                
                // Success returns the redo receipt so the client gets the generated id back.
                bool redo_status =  _transactionRepo.RedoReceipt(redo_receipt, customer_invoice);

                if(redo_status )
                {
                    return ResponseHelper.OkResponse(redo_receipt, "Invoice marked with redo successfully");
                }else{
                    return ResponseHelper.ErrorResponse("Invoice cannot marked with redo");
                }


            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Records a refund receipt and status change and, when requested, a drawer history entry;
        /// the repository receives all three together.
        /// </summary>
        [HttpPost("refund-invoice")]
       public IActionResult RefundInvoice([FromForm] VoidReceiptRequest request)
        {
            try
            {
                 var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                 string _storeId = storeClaim?.Value;

                 string _refund_id = UtilityHelpers.GenerateUniqueID(_storeId);

                 string inv_status = request.inv_status;

                 var refund_receipt = new GalvoLin.Models.Core.VoidReceiptModel.RefundReceiptModel();
                 var customer_invoice = new GalvoLin.Models.Core.InvoiceModel.InvoiceModel();
                 // Stays null unless drawer_status is "Yes", so the repository must accept a null
                 // drawer history.
                 GalvoLin.Models.Core.DrawerModel.DrawerHistoryModel drawer_history = null;

                 if(!string.IsNullOrEmpty(request.order_items))
                 {
                    var refundModel = JsonConvert.DeserializeObject<GalvoLin.Models.Core.VoidReceiptModel.RefundReceiptModel>(request.order_items);
                    if(refundModel != null)
                    {
                        refundModel.RefundId = _refund_id;
                        refundModel.Id = _refund_id;
                        refund_receipt = refundModel;
                    }
                 }

                 if(!string.IsNullOrEmpty(request.customer_receipt))
                 {
                    var customerModel = JsonConvert.DeserializeObject<GalvoLin.Models.Core.InvoiceModel.InvoiceModel>(request.customer_receipt);
                    if(customerModel != null)
                    {
                        customerModel.Status = inv_status;
                        customer_invoice = customerModel;
                    }
                 }

                 // The comparison is exact and case-sensitive: "yes" or "YES" skips the drawer
                 // record.
                 if(request.drawer_status == "Yes")
                 {
                     string _drawer_history_id = UtilityHelpers.GenerateUniqueID(_storeId);

                     // Built after order_items is parsed because EmployeeId and Reason come from
                     // the refund receipt; with no parsed receipt both come from the blank model.
                     drawer_history =  new GalvoLin.Models.Core.DrawerModel.DrawerHistoryModel{
                            Id = _drawer_history_id,
                            EmployeeId =  refund_receipt.EmployeeId,
                            BranchId = _storeId,
                            Date = UtilityHelpers.GetDateToday(),
                            Time = UtilityHelpers.GetCurrentTime(),
                            Reason = refund_receipt.Description,
                            Source ="refund",
                            UpdatedDate = UtilityHelpers.GetDateTimeCurrent(),
                            Type = "store_drawer_history"
                      };
                 }
                
                // The receipt, updated invoice and optional drawer entry are handed over in one
                // call, and its boolean picks the response.
                bool refund_status =  _transactionRepo.RefundReceipt(refund_receipt, customer_invoice, drawer_history);

                if(refund_status )
                {
                    return ResponseHelper.OkResponse(refund_receipt, "Invoice marked with refund successfully");
                }else{
                    return ResponseHelper.ErrorResponse("Invoice cannot marked with refund");
                }


            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Buyback follows the refund flow, with a buyback receipt and a drawer entry whose source
        /// is "buyback".
        /// </summary>
        [HttpPost("buyback-invoice")]
       public IActionResult BuyBackInvoice([FromForm] VoidReceiptRequest request)
        {
            try
            {
                 var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                 string _storeId = storeClaim?.Value;

                 string _buyback_id = UtilityHelpers.GenerateUniqueID(_storeId);

                 string inv_status = request.inv_status;

                 var buyback_receipt = new GalvoLin.Models.Core.VoidReceiptModel.BuybackReceiptModel();
                 var customer_invoice = new GalvoLin.Models.Core.InvoiceModel.InvoiceModel();
                 GalvoLin.Models.Core.DrawerModel.DrawerHistoryModel drawer_history = null;

                 if(!string.IsNullOrEmpty(request.order_items))
                 {
                    var buybackModel = JsonConvert.DeserializeObject<GalvoLin.Models.Core.VoidReceiptModel.BuybackReceiptModel>(request.order_items);
                    if(buybackModel != null)
                    {
                        // The generated id is written only to Id on the buyback model.
                        buybackModel.Id = _buyback_id;
                        buyback_receipt = buybackModel;
                    }
                 }

                 if(!string.IsNullOrEmpty(request.customer_receipt))
                 {
                    var customerModel = JsonConvert.DeserializeObject<GalvoLin.Models.Core.InvoiceModel.InvoiceModel>(request.customer_receipt);
                    if(customerModel != null)
                    {
                        customerModel.Status = inv_status;
                        customer_invoice = customerModel;
                    }
                 }

                 // Same exact "Yes" check as refunds; otherwise null is sent as the drawer
                 // history.
                 if(request.drawer_status == "Yes")
                 {
                     string _drawer_history_id = UtilityHelpers.GenerateUniqueID(_storeId);

                     // The drawer reason comes from the buyback receipt's Reason field, while the
                     // refund flow uses Description.
                     drawer_history =  new GalvoLin.Models.Core.DrawerModel.DrawerHistoryModel{
                            Id = _drawer_history_id,
                            EmployeeId =  buyback_receipt.EmployeeId,
                            BranchId = _storeId,
                            Date = UtilityHelpers.GetDateToday(),
                            Time = UtilityHelpers.GetCurrentTime(),
                            Reason = buyback_receipt.Reason,
                            Source ="buyback",
                            UpdatedDate = UtilityHelpers.GetDateTimeCurrent(),
                            Type = "store_drawer_history"
                      };
                 }
                
                // Success returns the buyback receipt with its generated Id.
                bool buyback_status =  _transactionRepo.BuyBackReceipt(buyback_receipt, customer_invoice, drawer_history);

                if(buyback_status )
                {
                    return ResponseHelper.OkResponse(buyback_receipt, "Invoice marked with Buyback successfully");
                }else{
                    return ResponseHelper.ErrorResponse("Invoice cannot marked with Buyback");
                }


            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }


         /// <summary>
         /// Returns an invoice's process and transaction history as two named lists.
         /// </summary>
         [HttpPost("receipt-history")]
       public IActionResult ReceiptHistory([FromForm] GeneralFormRequest request)
        {
            try
            {

                 string invoice_id = request.id ?? string.Empty;
                 // A missing id is sent as an empty string; a null result yields both response
                 // fields as null.
                 var history =  _transactionRepo.GetInvoiceHistory(invoice_id);

                 var data = new
                 {
                     InvoiceProcess = history?.InvoiceProcess,
                     InvoiceTransaction = history?.InvoiceTransaction

                 };

                return ResponseHelper.OkResponse(data, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Stores a customer signature and pickup name against an invoice; each missing field
        /// becomes an empty string.
        /// </summary>
        [HttpPost("save-signature")]
       public IActionResult SaveSignature([FromForm] CustomerSignatureRequest request)
        {
            try
            {

                 string invoiceId = request.invoice_id??string.Empty;
                 string customerSignature = request.save_customer_signature??string.Empty;
                 string customerPickUpName = request.customer_pickup_name??string.Empty;
                 

                 // The repository's boolean alone decides success; the success response carries an
                 // empty string as data.
                 bool saved =  _transactionRepo.SaveCustomerSignature(invoiceId, customerSignature, customerPickUpName);

                if (saved){
                    return ResponseHelper.OkResponse("", "Customer signature saved successfully");
                }else{
                    return ResponseHelper.ErrorResponse("Failed to save customer signature");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Checks out an invoice from the posted receipt JSON and optionally logs a drawer history
        /// entry for it.
        /// </summary>
        [HttpPost("checkout-invoice")]
       public IActionResult CheckOutInvoice([FromForm] CheckOutReceiptRequest request)
        {
            try
            {
                 var storeClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id");
                 string _storeId = storeClaim?.Value;

                 // The invoice id is used only in the drawer reason text; the invoice itself comes
                 // from the receipt JSON.
                 string _invoiceId = request.invoice_id??string.Empty;

                 var order_invoice = new GalvoLin.Models.Core.InvoiceModel.InvoiceModel();
                 GalvoLin.Models.Core.DrawerModel.DrawerHistoryModel history = null;

                 // With no receipt or a null parse, a blank InvoiceModel is checked out.
                 if(!string.IsNullOrEmpty(request.receipt))
                 {
                    var inv_data = JsonConvert.DeserializeObject<GalvoLin.Models.Core.InvoiceModel.InvoiceModel>(request.receipt);
                    if(inv_data != null)
                    {
                        order_invoice = inv_data;
                    }
                 }

                 if(request.drawer_status == "Yes")
                 {
                     string _drawer_history_id = UtilityHelpers.GenerateUniqueID(_storeId);

                     // EmployeeId comes from the parsed receipt, and the reason embeds the form's
                     // invoice id: invoice_id "A1" gives "checkout receipt no A1", and a missing
                     // id gives "checkout receipt no ".
                     history =  new GalvoLin.Models.Core.DrawerModel.DrawerHistoryModel{
                            Id = _drawer_history_id,
                            EmployeeId =  order_invoice.EmployeeId,
                            BranchId = _storeId,
                            Date = UtilityHelpers.GetDateToday(),
                            Time = UtilityHelpers.GetCurrentTime(),
                            Reason = "checkout receipt no "+_invoiceId,
                            Source ="checkout",
                            UpdatedDate = UtilityHelpers.GetDateTimeCurrent(),
                            Type = "store_drawer_history"
                      };
                 }
                
                // Null history means no drawer entry is requested.
                bool status =  _transactionRepo.CheckOutReceipt(order_invoice, history );

                if(status )
                {
                    return ResponseHelper.OkResponse("", "Invoice checked out successfully");
                }else{
                    return ResponseHelper.ErrorResponse("Invoice cannot checked out successfully");
                }


            }
            catch (Exception ex)
            {
                // Exceptions from parsing the receipt JSON also land here and return their
                // message.
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }
        
    }
}
