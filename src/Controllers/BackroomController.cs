/*
 * Serves authorized backroom endpoints, all POST with form bodies, that read weekly and single
 * orders and move orders through work states on behalf of a store associate. Each action reads the
 * store id from the caller's "store_id" claim where it needs one, hands storage work to
 * BackroomRepo, and wraps the outcome with ResponseHelper. Any exception is logged and its message
 * is returned as an error response. The state-changing actions share one gate: the supplied pin is
 * resolved to an associate through EmployeeRepo, and that associate must be checked in at the
 * claimed store before any repository write is attempted.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Authorization;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.Extensions.Configuration;
using GalvoLin.Repositories;
using GalvoLin.Modules;
using GalvoLin.RequestModels;
using LanlenorDbService.Modules;
using GalvoLin.Models;
using GalvoLin.Helpers;

namespace GalvoLin.Controllers
{
  /// <summary>
  /// Requires an authenticated caller. Claims are read from that identity, so a token without a
  /// store_id claim gives a null store id rather than a rejection here.
  /// </summary>
  [Authorize]
  [ApiController]
  [Route("api/backroom")]
  public class BackroomController : ControllerBase
  {
    private readonly Collection _collection;
    private readonly ILogger<BackroomController> _logger;
    private readonly BackroomRepo _backroomRepo;
    private readonly EmployeeRepo _employeeRepo;
    public BackroomController(
      BackroomRepo backroomRepo,
      EmployeeRepo employeeRepo,
      DatabaseModule databaseModule,
      ILogger<BackroomController> logger)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _backroomRepo = backroomRepo;
      _employeeRepo = employeeRepo;
      // Runs on every construction. ASP.NET Core builds a controller per request by default, so
      // the database and collection are resolved for each request.
      var database = databaseModule.GetDatabase();
      _collection = database.GetDefaultCollection();
    }

    /// <summary>
    /// Returns one week of orders for the caller's store, plus the previous and next week dates so
    /// a client can page through weeks.
    /// </summary>
    [HttpPost("orders-of-the-week")]
    public IActionResult GetOrderOfTheWeek([FromForm] BackroomRequest request)
    {
      try
      {
        var storeIDClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
        var mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
        var DATABASE_NAME = AppConstants.DATABASE_NAME;

        // An absent week date falls back to today, formatted yyyy-MM-dd, so the week helpers and
        // the repository receive the same shape as a date sent by the client.
        if (string.IsNullOrEmpty(request.week_date))
        {
            DateTime currentDate = DateTime.Now;
            request.week_date = currentDate.ToString("yyyy-MM-dd");
        }
        (int prevWeekNo, string prevWeekDate) = UtilityHelpers.WeekNoTransition("previous", request.week_date);
        (int nextWeekNo, string nextWeekDate) = UtilityHelpers.WeekNoTransition("next", request.week_date);
        var weekDate = DateHelpers.FetchTheWeekDates(request.week_date);
        // The status filter defaults to "rack" when the form omits it. The date passed here is the
        // possibly defaulted week date.
        var ordersoftheweek = _backroomRepo.GetOrdersOfTheWeek(request.week_date,storeIDClaim,request.status ?? "rack");

        // A client moves to another week by posting prev_week_date or next_week_date back as
        // week_date.
        var result = new {
            prev_week_date = prevWeekDate,
            next_week_date = nextWeekDate,
            orders_of_the_week = ordersoftheweek
        };
        
        return ResponseHelper.OkResponse(result, "");
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error retrieving store deposits.");
        return ResponseHelper.ErrorResponse(ex.Message);
        }
    }


    /// <summary>
    /// Looks up one order by invoice id. Only the invoice id is required.
    /// </summary>
    [HttpPost("single-order-details")]
    public IActionResult GetSingleOrderDetails([FromForm] AssociateOrderRequest request)
    {
      try
      {
        var invoiceId = request.invoice_id;
        // Working status and request type default to empty strings, so the repository never
        // receives null for them.
        var workingStatus = request.working_status??string.Empty;
        var reqType = request.req_type??string.Empty;
        if (string.IsNullOrEmpty(invoiceId))
        {
          return ResponseHelper.ErrorResponse("Invoice ID is required.");
        }        
        var orderDetails = _backroomRepo.GetSingleOrderDetails(invoiceId,reqType,workingStatus);
        return ResponseHelper.OkResponse(orderDetails, "");
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error retrieving single order details.");
        return ResponseHelper.ErrorResponse(ex.Message);
      }
    }

    
    /// <summary>
    /// Applies one order action for the associate identified by pin and replies with a message
    /// naming the resulting state.
    /// </summary>
    [HttpPost("save-order-status")]
    public IActionResult SaveOrderStatus([FromForm] SaveOrderStatusRequest request)
    {
      try
      {
        // Each selected_* form field arrives as a JSON array string. The four parsed lists are
        // passed together to whichever repository call the action selects.
        var selItem = UtilityHelpers.ParseJsonList<string>(request.selected_items);
        var selOrderBill = UtilityHelpers.ParseJsonList<double>(request.selected_order_bills);
        var selServiceQty = UtilityHelpers.ParseJsonList<int>(request.selected_service_qty);
        var selServiceName = UtilityHelpers.ParseJsonList<string>(request.selected_service_name);
        var invoiceId = request.invoice_id??string.Empty;
        var pin = request.pin??string.Empty;
        var orderAction = request.order_action;

        var storeIDClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
        var mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;

        // The employee id used for every later check and write comes from the verified associate
        // record, not from the form.
        var associate = _employeeRepo.VerifyAssociatePin(pin);
        if(associate == null){
          return ResponseHelper.ErrorResponse("Invalid associate pin");
        }
        var employeeId = associate.employee_id;
        // Only the exact value "Notcheckin" blocks the action; any other result lets it continue.
        var emp_timeIn = _employeeRepo.CheckBranchEmployeeTimeIn(storeIDClaim,employeeId);
        if(emp_timeIn == "Notcheckin"){
          return ResponseHelper.ErrorResponse("Please log in your self :");
        }
        // order_action selects the transition: "start" assigns the order to the associate
        // (reported as pending), "ready" completes it and "cancel" cancels it. Any other value,
        // including null, ends in the generic failure reply.
        if(orderAction == "start"){
          bool setOrderPending = _backroomRepo.setOrderToEmployee(invoiceId,employeeId,selItem,selServiceName,selServiceQty,selOrderBill,storeIDClaim);
          if (setOrderPending)
          {
            return ResponseHelper.OkResponse("", "Order status updated to pending");
          }
          else
          {
            return ResponseHelper.ErrorResponse("Failed to update order status.");
          }
        }else if(orderAction == "ready"){
          bool setOrderReady = _backroomRepo.setOrderToComplete(invoiceId,employeeId,selItem,selServiceName,selServiceQty,selOrderBill,storeIDClaim);
          if (setOrderReady)
          {
            return ResponseHelper.OkResponse("", "Order status updated to ready");
          }
          else
          {
            return ResponseHelper.ErrorResponse("Failed to update order status.");
          }
        }else if(orderAction == "cancel"){
          bool setOrderCancel = _backroomRepo.setOrderToCancel(invoiceId,employeeId,selItem,selServiceName,selServiceQty,selOrderBill,storeIDClaim);
          if (setOrderCancel)
          {
            return ResponseHelper.OkResponse("", "Order status updated to cancel");
          }
          else
          {
            return ResponseHelper.ErrorResponse("Failed to update order status.");
          }
        }else{
          return ResponseHelper.ErrorResponse("Failed to update order status.");
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error retrieving single order details.");
        return ResponseHelper.ErrorResponse(ex.Message);
      }
    }

    /// <summary>
    /// Returns the orders worked by the employee or record named by the form id. An empty id is
    /// rejected before the repository is called.
    /// </summary>
    [HttpPost("employee-worked-orders")]
    public IActionResult EmployeeWorkedOrder([FromForm] GeneralFormRequest request)
    {
      try
      {
        var id = request.id;
        if (string.IsNullOrEmpty(id))
        {
          return ResponseHelper.ErrorResponse("Invoice ID is required.");
        }        
        var orders = _backroomRepo.GetEmployeeWorkedOrder(id);
        return ResponseHelper.OkResponse(orders, "");
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error retrieving single order details.");
        return ResponseHelper.ErrorResponse(ex.Message);
      }
    }


    /// <summary>
    /// Records a barcode scan against an associate. The scanned id's length decides whether it is
    /// treated as a whole invoice or a single item.
    /// </summary>
    [HttpPost("barcode-order-employee")]
    public IActionResult BarcodeOrderEmployee([FromForm] ScanReceiptRequest request)
    {
      try
      {
        var storeIDClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
        var InvItemId = request.inv_item??string.Empty;
        var empId = request.emp_id??string.Empty;
        var actionType = request.action_type??string.Empty;
        var invType =  string.Empty;

        // The emp_id field is verified as an associate pin, the same way the pin field is in
        // SaveOrderStatus.
        var associate = _employeeRepo.VerifyAssociatePin(empId);
        if(associate == null){
          return ResponseHelper.ErrorResponse("Invalid associate pin");
        }
        var employeeId = associate.employee_id;
        var emp_timeIn = _employeeRepo.CheckBranchEmployeeTimeIn(storeIDClaim,employeeId);
        if(emp_timeIn == "Notcheckin"){
          return ResponseHelper.ErrorResponse("Please log in your self :");
        }
        // A 14-character id is an invoice and a 16-character id is an item. For example, a
        // 15-character id returns "Invalid Scanned Id", and an empty id reaches the outer else
        // with the same message.
        if (!string.IsNullOrEmpty(InvItemId))
        {
          if (InvItemId.Length == 14)
          {
            invType = "invoice";
          }
          else if (InvItemId.Length == 16)
          {
            invType = "item";
          }
          else if (InvItemId.Length != 14 && InvItemId.Length != 16)
          {
            return ResponseHelper.ErrorResponse("Invalid Scanned Id");
          }

          if (invType == "item" || invType == "invoice")
          {        
            // The associate must exist either as a branch employee of this store or as an HQ
            // employee. The request is rejected only when both lookups return null.
            var empBranchDetail = _employeeRepo.CheckEmployeeExistBranch(storeIDClaim, employeeId);
            var empHqDetails = _employeeRepo.GetSingleHqEmployee(storeIDClaim, employeeId);
            if (empBranchDetail == null && empHqDetails == null)
            {
              return ResponseHelper.ErrorResponse("Invalid  Employee ID");
            }  
            // The repository signals failure with the literal "failed". Any other string it
            // returns is passed to the client as the success message.
            var result = _backroomRepo.BarcodeOrderEmployee(InvItemId,employeeId,actionType,invType,storeIDClaim);
            if(result!="failed"){
              return ResponseHelper.OkResponse("", result);
            }
            else
            {
              return ResponseHelper.ErrorResponse("Failed to update order status");
            }        
          }
          else
          {
            return ResponseHelper.ErrorResponse("Invalid Invoice or Item ID");
          }
        }
else
        {
          return ResponseHelper.ErrorResponse("Invalid Scanned Id");
        }


      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error retrieving single order details.");
        return ResponseHelper.ErrorResponse(ex.Message);
      }
    }

    /// <summary>
    /// Returns prep receipt data for the given id. An empty id is rejected before the repository is
    /// called.
    /// </summary>
    [HttpPost("prep-receipt")]
    public IActionResult PrepReceipt([FromForm] GeneralFormRequest request)
    {
      try
      {
        var id = request.id;
        if (string.IsNullOrEmpty(id))
        {
          return ResponseHelper.ErrorResponse("Invoice ID is required.");
        }        
        var orders = _backroomRepo.GetPrepReceipt(id);
        return ResponseHelper.OkResponse(orders, "");
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error retrieving single order details.");
        return ResponseHelper.ErrorResponse(ex.Message);
      }
    }


    /// <summary>
    /// Saves a prep entry for the selected service items of an invoice, after the same pin and
    /// check-in gate as the other write actions.
    /// </summary>
    [HttpPost("prep-order")]
    public IActionResult PrepOrder([FromForm] PrepOrderRequest request)
    {
      try
      {
        var storeIDClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
        var InvId = request.invoice_id??string.Empty;
        var InvType =  string.Empty;
        var empId = request.employee_id??string.Empty;
        var actionType = request.action_type??string.Empty;
        var selItem = UtilityHelpers.ParseJsonList<string>(request.item_id);
        
        
        var associate = _employeeRepo.VerifyAssociatePin(empId);
        if(associate == null){
          return ResponseHelper.ErrorResponse("Invalid associate pin");
        }
        var employeeId = associate.employee_id;
        var emp_timeIn = _employeeRepo.CheckBranchEmployeeTimeIn(storeIDClaim,employeeId);
        if(emp_timeIn == "Notcheckin"){
          return ResponseHelper.ErrorResponse("Please log in your self :");
        }

        // An id of exactly 14 characters is classed as an invoice. Every other length, including
        // zero for a missing id, is classed as an item.
        if (InvId.Length == 14)
        {
          InvType = "invoice";
        }
        else if (InvId.Length != 14)
        {
          InvType = "item";
        }
        else if (InvId.Length != 14)
        {
          return ResponseHelper.ErrorResponse("Invalid Scanned Id");
        }


        // At least one service item must be selected. This is checked after the pin gate, so a bad
        // pin is reported before an empty selection.
        if(selItem.Count < 1){
          return ResponseHelper.ErrorResponse("Please choose any service item for prep");
        }
        var empBranchDetail = _employeeRepo.CheckEmployeeExistBranch(storeIDClaim, employeeId);
        var empHqDetails = _employeeRepo.GetSingleHqEmployee(storeIDClaim, employeeId);
        if (empBranchDetail == null && empHqDetails == null)
        {
          return ResponseHelper.ErrorResponse("Invalid  Employee ID");
        }  
        // Only invoice-type ids are saved. Item-type ids get the same reply as a failed save.
        if(InvType == "invoice"){
          var result = _backroomRepo.SavePrepOrder(InvType,InvId,employeeId,selItem,actionType,storeIDClaim);
          if(result!="failed"){
            return ResponseHelper.OkResponse("", "Prep invoice  added successfully");
          }
          else
          {
            return ResponseHelper.ErrorResponse("Sorry cannot update or not found any matching service");
          }
        }else{
          return ResponseHelper.ErrorResponse("Sorry cannot update or not found any matching service");
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error retrieving single order details.");
        return ResponseHelper.ErrorResponse(ex.Message);
      }
    }

  }
}
