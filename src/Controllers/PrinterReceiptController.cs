/*
 * Manages printer receipt documents held directly in the Couchbase Lite default collection. It
 * lists the caller's receipts, lists active branches, adds a receipt and edits one. Each receipt's
 * branch_id is the caller's "store_id" claim, and that value scopes both the listing and the
 * update. The list endpoints return the exception message on failure, while the write endpoints
 * return a fixed message.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using LanlenorDbService.Modules;
using GalvoLin.Helpers;
using GalvoLin.Modules;
using GalvoLin.Repositories;
using System.Reflection.Metadata;
using System.Security.Claims;
using static System.Net.Mime.MediaTypeNames;

namespace GalvoLin.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/printer-receipt")]
    public class PrinterReceiptController : ControllerBase
    {
        private readonly Collection _collection;
        private readonly ILogger<PrinterReceiptController> _logger;
        public PrinterReceiptController(DatabaseModule databaseModule, ILogger<PrinterReceiptController> logger)
        {
            // Only the logger is null-checked; the collection comes from the module's database.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            var db = databaseModule.GetDatabase();
            _collection = db.GetDefaultCollection();
        }

        [HttpGet("lists")]
        public IActionResult GetLists()
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var branchName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;

                var database = AppConstants.DATABASE_NAME;

                // The database name is interpolated as the FROM source, while the store id is
                // bound as the $branchId parameter rather than spliced into the text.
                var queryString = ($@"
                SELECT pr.*
                FROM {database} AS pr
                WHERE pr.type = 'printer_receipt' 
                AND pr.branch_id = $branchId
                ");

                using (IQuery queryObject = _collection.CreateQuery(queryString))
                {
                    // When the claim is missing, an empty string is bound, so only documents with
                    // an empty branch_id could match.
                    queryObject.Parameters = new Parameters().SetString("branchId", storeId ?? string.Empty);
                    var resultQuery = queryObject.Execute();
                    // pr.* turns each row into the document's properties. ToList runs the query
                    // before the using block disposes it.
                    var result = resultQuery.Select(result => result.ToDictionary()).ToList();

                    return ResponseHelper.OkResponse(result);
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving receipt content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }

        }

        [HttpGet("store-list")]
        public IActionResult GetStoreLists()
        {
            try
            {
                var database = AppConstants.DATABASE_NAME;
                // This query takes no parameters and is not limited to the caller's store.
                // TO_NUMBER orders codes numerically, so "10" sorts after "9" rather than after
                // "1".
                var queryString = "\r\n                SELECT br.code, br.mall\r\n                FROM " + database + " AS br\r\n                WHERE br.status = 'Active'\r\n" +
                    "                AND br.type = 'branch'   \r\n                ORDER BY TO_NUMBER(br.code) ASC";
             

                using (IQuery queryObject = _collection.CreateQuery(queryString))
                {
                    var resultQuery = queryObject.Execute();
                    var result = resultQuery.Select(result => result.ToDictionary()).ToList();

                    return ResponseHelper.OkResponse(result);
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }

        }


        [HttpPost("add")]
        public IActionResult Add([FromForm] RequestModels.PrinterReceiptRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var branchName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;


                // The format gives a 15-digit stamp running from two-digit year to milliseconds.
                // For store id "12", receipt_id is "12" followed by those digits, and the document
                // id is "printer_receipt_12…".
                var timestap = DateTime.Now.ToString("yyMMddHHmmssfff");
                var idString = storeId + timestap;
                var docId = "printer_receipt_" + idString;

                var document = new MutableDocument(docId);
                document.SetString("type", "printer_receipt");
                // receipt_id stores the id without its prefix. Update rebuilds the document id by
                // prepending "printer_receipt_", so clients must send this value back as id.
                document.SetString("receipt_id", idString);
                document.SetString("receipt_heading", request.heading);
                document.SetString("receipt_content", request.content);
                document.SetString("priority", request.priority);
                document.SetString("status", request.status);
                document.SetString("branch_id", storeId);
                document.SetString("created_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                // updated_date stays empty until the first successful update.
                document.SetString("updated_date", "");

                _collection.Save(document);

                return ResponseHelper.OkResponse(new { item_id = docId }, "Printer receipt saved successfully");

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving printer receipt");
                return ResponseHelper.ErrorResponse("Failed to save printer receipt");
            }
        }


        [HttpPatch("update")]
        public IActionResult Update([FromForm] RequestModels.PrinterReceiptRequest request)
        {
            try
            {


                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var docId = "printer_receipt_" + request.id;
                var document = _collection.GetDocument(docId);
                // A receipt from another store is reported as not found, just like a missing one.
                if (document == null || document.GetString("branch_id") != storeId)
                {
                    return ResponseHelper.ErrorResponse("Document not found");
                }

                // Only the four editable fields and updated_date are overwritten. type,
                // receipt_id, branch_id and created_date carry over from the stored document.
                var mutableDocument = document.ToMutable();
                mutableDocument.SetString("receipt_heading", request.heading);
                mutableDocument.SetString("receipt_content", request.content);
                mutableDocument.SetString("priority", request.priority);
                mutableDocument.SetString("status", request.status);
                mutableDocument.SetString("updated_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));

                _collection.Save(mutableDocument);
                return ResponseHelper.OkResponse(new { item_id = docId }, "Printer receipt updated successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating printer receipt");
                return ResponseHelper.ErrorResponse("Failed to update printer receipt");
            }
        }


    }

}
