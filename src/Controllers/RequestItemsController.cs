/*
 * Serves an authorized form-posted API for store request tickets, covering listing, creation,
 * editing, comments, marking comments seen and fetching a single ticket. Each action reads store
 * identity from the caller's claims, replaces missing form fields with empty strings, and hands
 * the work to the request-items repository. Listing also uses the category repository to add tag
 * lists. Add and update parse a JSON category list the same way. Every action returns through the
 * shared response helper, and any exception becomes an error response carrying the exception
 * message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Couchbase.Lite;
using GalvoLin.RequestModels;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using GalvoLin.Repositories;
using GalvoLin.Helpers;
using GalvoLin.Models.Core.TicketModel;
using ResponseHelper = GalvoLin.Modules.ResponseHelper;
using GalvoLin.Models.Core.InvoiceModel;
using Newtonsoft.Json;
using GalvoLin.Models.Core;

namespace GalvoLin.Controllers
{
  /// <summary>
  /// Every action needs an authenticated caller because the claims read below come from that
  /// identity. All actions are POST with form-bound request objects.
  /// </summary>
  [Authorize]
[ApiController]
    [Route("api/request-items")]
    public class RequestItemsController : ControllerBase
    {
        private readonly Collection _collection;
        private readonly ILogger<RequestItemsController> _logger;
        private readonly RequestItemsRepo _requestItemsRepo;
        private readonly CategoryRepo _categoryRepo;
        /// <summary>
        /// A null logger throws at construction. The collection is resolved once here from the
        /// module's database default collection, so the database must be available when the
        /// controller is created.
        /// </summary>
        public RequestItemsController(
            RequestItemsRepo requestItemsRepo,
            LanlenorDbService.Modules.DatabaseModule databaseModule,
            ILogger<RequestItemsController> logger,
            CategoryRepo categoryRepo)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _requestItemsRepo = requestItemsRepo;
            Couchbase.Lite.Database database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
            _categoryRepo = categoryRepo;
        }

        [HttpPost("tickets")]
        public IActionResult GetTickets([FromForm] SearchTicketRequest request)
        {
            try
            {
                // When the caller has no store_id claim this is null, and later repository calls
                // receive that null unless the request supplies a branch.
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;

                // An explicit branch in the form wins over the caller's own store. For example, a
                // caller from store A who posts filter_branch=B lists B's tickets.
                string filter_branch = request.filter_branch ?? storeId;
                string date1 = request.date1 ?? string.Empty;
                string date2 = request.date2 ?? string.Empty;
                string filter = request.filter ?? string.Empty;
                string type = request.type ?? string.Empty;
                string status = request.status ?? string.Empty;
                string store_type = request.store_type ?? string.Empty;

                // This compares the raw request.filter, not the defaulted copy. A missing filter
                // is therefore not "None", and GetTheDates runs with an empty filter string. Only
                // a literal "None" keeps the caller's own dates.
                if (request.filter != "None")
                {
                    var theDates = DateHelpers.GetTheDates(filter, date1, date2);
                    date1 = theDates["date1"] ?? "";
                    date2 = theDates["date2"] ?? "";
                }
                else if (date1 == "" || date2 == "")
                {
                    var theDates = DateHelpers.GetTheDates("this_month", date1, date2);
                    date1 = theDates["date1"] ?? "";
                    date2 = theDates["date2"] ?? "";
                }

                // The three tag lists do not depend on any filter, so every listing response
                // carries the same category sets next to the tickets.
                var getMaintenanceCat = _categoryRepo.GetAllTags("maintenance");
                var getSuppliesCat = _categoryRepo.GetAllTags("supplies");
                var getOrderProductCat = _categoryRepo.GetAllTags("order_product");
                var tickets = _requestItemsRepo.GetTickets(status, date1, date2, type, store_type, filter_branch);
                // The resolved branch and dates are echoed back so the client sees the range
                // actually applied, which may differ from what it sent.
                var finalData = new {tickets, maintenance = getMaintenanceCat, supplies = getSuppliesCat, order_product = getOrderProductCat, filter_branch, filter_date_1 = date1, filter_date_2 = date2};
                return ResponseHelper.OkResponse(finalData, "");

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

[HttpPost("add-ticket")]
        public IActionResult AddTicket([FromForm] CreateTicketRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                // The mall name becomes empty when the claim is missing, while storeId stays null.
                // Both are passed to Insert as they are.
                var mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value ?? string.Empty;

                string employee_id = request.employee_id ?? string.Empty;
                string request_type = request.request_type ?? string.Empty;
                string urgency_level = request.urgency_level ?? string.Empty;
                string description = request.description ?? string.Empty;
                string status = request.status ?? string.Empty;
                string hq_status = request.hq_status ?? string.Empty;
                string item_name = request.item_name ?? string.Empty;
                // Deserialize cat_list from JSON string to List<CatList>
              List<CatList> categories = new List<CatList>();
            // An absent or empty cat_list skips parsing and the ticket is inserted with no
            // categories.
            if (!string.IsNullOrEmpty(request.cat_list))
            {
                try
                {
                    // The null-coalesce covers a payload of JSON null, which deserializes to null
                    // rather than throwing.
                    categories = JsonConvert.DeserializeObject<List<CatList>>(request.cat_list) ?? new List<CatList>();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to deserialize cat_list to List<CategoryModel>");
                    categories = new List<CatList>();
                }
            }
                // Insert's string result is passed back to the client unchanged as the response
                // data.
                string response = _requestItemsRepo.Insert(categories, request_type, urgency_level, description, status, hq_status, item_name, employee_id, storeId, mall_name);

                return ResponseHelper.OkResponse(response, "Added successfully");

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("update-ticket")]
        public IActionResult UpdateTicket([FromForm] UpdateTicketRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value ?? string.Empty;

                string id = request.id ?? string.Empty;
                string employee_id = request.employee_id ?? string.Empty;
                string request_type = request.request_type ?? string.Empty;
                string urgency_level = request.urgency_level ?? string.Empty;
                string status = request.status ?? string.Empty;
                string item_name = request.item_name ?? string.Empty;
                // Deserialize cat_list from JSON string to List<CatList>
              List<CatList> categories = new List<CatList>();
            // This uses the same tolerant parsing as AddTicket. Bad or missing JSON yields an
            // empty list, so the update still runs with no categories.
            if (!string.IsNullOrEmpty(request.cat_list))
            {
                try
                {
                    categories = JsonConvert.DeserializeObject<List<CatList>>(request.cat_list) ?? new List<CatList>();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to deserialize cat_list to List<CategoryModel>");
                    categories = new List<CatList>();
                }
            }
                // A false result from Update becomes an error response. An exception thrown by the
                // repository goes to the catch block instead.
                bool response = _requestItemsRepo.Update(categories, id, request_type, urgency_level, status, item_name, employee_id);
                if (response)
                {
                    return ResponseHelper.OkResponse(response, "Updated successfully");

                }
                else
                {
                    return ResponseHelper.ErrorResponse("Could not update");
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("add-comment")]
        public IActionResult AddComment([FromForm] AddCommentRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;

                string id = request.id ?? string.Empty;
                string description = request.description ?? string.Empty;
                // The comment is tied to the caller's store from the claim, which may be null.
                bool response = _requestItemsRepo.SaveComment(id, description, storeId);
                if (response)
                {
                    return ResponseHelper.OkResponse(response, "Added successfully");

                }
                else
                {
                    return ResponseHelper.ErrorResponse("Failed to add");
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("seen-comment")]
        public IActionResult SeenComment([FromForm] SeenCommentRequest request)
        {
            try
            {

                string id = request.id ?? string.Empty;
                // Only the ticket id is sent. Which comments are marked depends entirely on
                // SeenComments.
                bool response = _requestItemsRepo.SeenComments(id);
                if (response)
                {
                    return ResponseHelper.OkResponse(response, "Marked as seen successfully");

                }
                else
                {
                    return ResponseHelper.ErrorResponse("Failed to mark comment as seen");
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

[HttpPost("single-ticket")]
        public IActionResult SingleTicket([FromForm] SeenCommentRequest request)
        {
            try
            {

                string id = request.id ?? string.Empty;
                TicketModel ticket = _requestItemsRepo.SingleComment(id);
                return ResponseHelper.OkResponse(ticket, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving store deposits.");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }


    }
}
