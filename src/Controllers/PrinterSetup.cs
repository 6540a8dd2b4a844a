/*
 * Stores and edits printer records in the Couchbase Lite default collection, scoped to the store
 * in the caller's "store_id" claim. Add builds a document with id "printer_" plus store id plus a
 * millisecond timestamp and type "printer". Lists filter on that type and the caller's branch_id.
 * Update reloads the document by rebuilding the same id and changes it only when branch_id matches
 * the caller's store.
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
    [Route("api/printer-setup")]
    public class PrinterSetup : ControllerBase
    {
        private readonly Collection _collection;
        private readonly ILogger<PrinterSetup> _logger;
        public PrinterSetup(DatabaseModule databaseModule, ILogger<PrinterSetup> logger)
        {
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

                // The database name is interpolated into the query, while the store id is bound as
                // $branchId. A missing claim binds an empty string.
                var queryString = ($@"
                SELECT p.*
                FROM {database} AS p
                WHERE p.type = 'printer'
                AND p.branch_id = $branchId
                ");

                using (IQuery queryObject = _collection.CreateQuery(queryString))
                {
                    queryObject.Parameters = new Parameters().SetString("branchId", storeId ?? string.Empty);
                    var resultQuery = queryObject.Execute();
                    // Each row's document properties become a dictionary. ToList runs the query
                    // before it is disposed.
                    var result = resultQuery.Select(result => result.ToDictionary()).ToList();

                    return ResponseHelper.OkResponse(result);
                }

            } catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving setup content");
                return ResponseHelper.ErrorResponse(ex.Message);
            }

        }


        [HttpPost("add")]
        public IActionResult Add([FromForm] RequestModels.PrinterSetupRequest request)
        {
            try
            {
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var branchName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;

                // The stamp has 15 digits, from two-digit year to milliseconds. For store id "12",
                // printer_id is "12" followed by them, and the document id is "printer_12…".
                var timestap = DateTime.Now.ToString("yyMMddHHmmssfff");
                var idString  = storeId + timestap;
                var docId = "printer_" + idString;

                var document = new MutableDocument(docId);
                // printer_id holds the id without its prefix. Update prepends "printer_" to
                // request.id, so clients send this value.
                document.SetString("printer_id", idString);
                document.SetString("type", "printer");
                document.SetString("printer_name", request.name);
                document.SetString("printer_type", request.type);
                // fontsize starts as the string "0", and Update never changes it.
                document.SetString("fontsize", "0");
                document.SetString("status", request.status);
                document.SetString("branch_id", storeId);
                document.SetString("created_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                document.SetString("updated_date", "");

                _collection.Save(document);

                return ResponseHelper.OkResponse(new { item_id = docId }, "Printer setup saved successfully");

            } catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving printer receipt");
                return ResponseHelper.ErrorResponse("Failed to save printer setup");
            }
        }


        [HttpPatch("update")]
        public IActionResult Update([FromForm] RequestModels.PrinterSetupRequest request)
        {
            try
            {

              
                var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                var docId = "printer_" + request.id;
                var document = _collection.GetDocument(docId);
                // Missing documents and documents owned by another store both get the same
                // "Document not found" reply.
                if(document == null || document.GetString("branch_id") != storeId)
                {
                    return ResponseHelper.ErrorResponse("Document not found");
                }

                // Name, type, status and updated_date are overwritten. printer_id, branch_id,
                // fontsize and created_date keep their stored values.
                var mutableDocument = document.ToMutable();
                mutableDocument.SetString("printer_name", request.name);
                mutableDocument.SetString("printer_type", request.type);
                mutableDocument.SetString("status", request.status);
                mutableDocument.SetString("updated_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));

                _collection.Save(mutableDocument);
                return ResponseHelper.OkResponse(new { item_id = docId }, "Printer setup updated successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating printer setup");
                return ResponseHelper.ErrorResponse("Failed to update printer setup");
            }
        }


    }

}
