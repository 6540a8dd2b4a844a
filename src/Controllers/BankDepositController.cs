/*
 * Lists, creates and updates store deposit documents in the default collection of the local
 * Couchbase Lite database, always scoped to the caller's store_id claim. Listing runs two SQL++
 * queries with identical joins and filters, one counting matches and one fetching a page. Dates
 * and store id are bound as parameters, while the page size and offset are written into the query
 * text. Deposits are stored under the key "store_deposit_" plus the deposit id. Update rebuilds
 * that key from the posted id and writes only when the stored store_id equals the caller's claim.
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
using GalvoLin.RequestModels;
using GalvoLin.Modules;
using LanlenorDbService.Modules;
using GalvoLin.Models;

namespace GalvoLin.Controllers
{
    /// <summary>
    /// All actions need an authenticated caller, whose store_id claim limits which deposits are
    /// listed and updated and stamps new ones.
    /// </summary>
    [Authorize]
  [ApiController]
  [Route("api/bank-deposit")]
  public class BankDepositController : ControllerBase
  {
    private readonly Collection _collection;
    private readonly ILogger<BankDepositController> _logger;
    public BankDepositController(DatabaseModule databaseModule, ILogger<BankDepositController> logger)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      var database = databaseModule.GetDatabase();
      _collection = database.GetDefaultCollection();
    }
    /// <summary>
    /// Returns one page of deposits whose creation date falls in the requested range, with the
    /// total match count for paging.
    /// </summary>
    [HttpPost("bank-deposits")]
    public IActionResult GetBankDeposits([FromForm] GetBankDepositRequest request)
    {
      try
      {
        var DATABASE_NAME = AppConstants.DATABASE_NAME;
        var dateFrom = request.date_from;
        var dateTo = request.date_to;
        var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
        // Pages start at 1. If the page limit were 20, page 3 would give an offset of (3 - 1) * 20
        // = 40, and page 1 gives 0.
        int current_page = request.current_page;
        int limit = AppConstants.PAGE_LIMIT;
        int offset = (current_page - 1) * limit;

        // The count repeats the page query's join and filters, so total_count counts the same rows
        // the pages are cut from.
        using (IQuery totalCountQuery = _collection.CreateQuery($@"
                  SELECT COUNT(dp.id) AS total_count
                  FROM {DATABASE_NAME} AS dp
                  LEFT JOIN {DATABASE_NAME} AS employee 
                  ON dp.employee_id = employee.employee_id 
                  AND employee.type = 'employee'
                  WHERE dp.date BETWEEN $date_from AND $date_to 
                      AND dp.type = 'store_deposit' 
                      AND dp.store_id = $store_id"))
        {
          // Null filters are bound as empty strings. Dates compare as stored, so bounds are
          // expected in the yyyy-MM-dd form that AddDeposit writes into date.
          totalCountQuery.Parameters = new Parameters()
            .SetString("date_from", dateFrom ?? string.Empty)
            .SetString("date_to", dateTo ?? string.Empty)
            .SetString("store_id", storeId ?? string.Empty);
          var totalCountResult = totalCountQuery.Execute();
          // An empty result or a missing total_count counts as 0.
          var totalCount =
            Convert.ToInt32(totalCountResult.FirstOrDefault()?["total_count"]?.ToString() ?? "0");

          // Filters on date, the server-side creation day, but sorts by deposit_date, the date the
          // client entered. The employee name fields come from the left join and are absent when
          // no employee matches.
          using (IQuery query = _collection.CreateQuery($@"
                SELECT dp.*, employee.employee_firstname, employee.employee_name 
                FROM {DATABASE_NAME} AS dp
                LEFT JOIN {DATABASE_NAME} AS employee 
                ON dp.employee_id = employee.employee_id 
                AND employee.type = 'employee'
                WHERE dp.date BETWEEN $date_from AND $date_to 
                    AND dp.type = 'store_deposit' 
                    AND dp.store_id = $store_id 
                ORDER BY dp.deposit_date ASC
                LIMIT {limit} OFFSET {offset}"))
          {
            query.Parameters = new Parameters()
              .SetString("date_from", dateFrom ?? string.Empty)
              .SetString("date_to", dateTo ?? string.Empty)
              .SetString("store_id", storeId ?? string.Empty);
            var results = query.Execute();
            var depositsList = results.Select(result => result.ToDictionary()).ToList();
            var response = new
            {
              deposits = depositsList,
              limit,
              total_count = totalCount,
              current_page,
              dateFrom,
              dateTo
            };

            return ResponseHelper.OkResponse(response, "");
          }
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error retrieving store deposits.");
        return ResponseHelper.ErrorResponse(ex.Message);
        }
    }
    /// <summary>
    /// Creates a new deposit document for the caller's store. The reply carries the new document
    /// key, which clients strip of its prefix when updating.
    /// </summary>
    [HttpPost("add")]
    public IActionResult AddDeposit([FromForm] BankDepositRequest request)
    {
      try
      {
        var storeIDClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
        var mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;

        // The deposit id is the store id followed by a 15-digit yyMMddHHmmssfff timestamp, so ids
        // from one store sort by creation time.
        string timestamp = DateTime.Now.ToString("yyMMddHHmmssfff");
        string depositId = storeIDClaim+timestamp;

        string documentId = "store_deposit_" + depositId;
        var saveDoc = new MutableDocument(documentId);
        saveDoc.SetString("type", "store_deposit");
        saveDoc.SetString("id", depositId);
        saveDoc.SetString("employee_id", request.associate_id);
        // deposited_store_id is the store code chosen in the form and can differ from store_id,
        // the store that recorded the deposit.
        saveDoc.SetString("deposited_store_id", request.store_code);
        saveDoc.SetString("store_id", storeIDClaim);
        saveDoc.SetString("reason", request.notes);
        saveDoc.SetString("deposit_date", request.deposit_date);
        saveDoc.SetDouble("amount", (double)request.deposit_amount);

        // date and time record when the document was written, in server local time. The list
        // endpoint filters on date.
        saveDoc.SetString("date", DateTime.Now.ToString("yyyy-MM-dd"));
        saveDoc.SetString("time", DateTime.Now.ToString("HH:mm"));
        // Starts empty and is set by UpdateDeposit.
        saveDoc.SetString("updated_date", "");

        _collection.Save(saveDoc);
        var resObj = new {
          document_id = documentId
        };
        return ResponseHelper.OkResponse(resObj, "Store Deposit saved successfully.");
      }
      catch (Exception ex)
      {
        // Unlike the listing, failures here return a fixed message, and the exception detail goes
        // only to the log.
        _logger.LogError(ex, "Error saving store deposit.");
        return ResponseHelper.ErrorResponse("Failed to save store deposit.");
      }
    }
    /// <summary>
    /// Overwrites the editable fields of an existing deposit owned by the caller's store.
    /// </summary>
    [HttpPatch("update")]
    public IActionResult UpdateDeposit([FromForm] BankDepositRequest request)
    {
      try
      {
        // The client sends the deposit id without the prefix, and the key is rebuilt the same way
        // AddDeposit builds it.
        string documentId = "store_deposit_" + request.id;
        var storeIDClaim = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;

        var documentObj = _collection.GetDocument(documentId);
        // A missing document and one belonging to another store get the same not-found reply.
        if (documentObj == null || documentObj.GetString("store_id") != storeIDClaim)
        {
          return ResponseHelper.ErrorResponse("Document not found.");
        }
        // Only the form-editable fields change; type, id, store_id, date and time keep their
        // original values.
        var updatedDoc = documentObj.ToMutable();
        updatedDoc.SetString("employee_id", request.associate_id);
        updatedDoc.SetString("deposited_store_id", request.store_code);
        updatedDoc.SetString("reason", request.notes);
        updatedDoc.SetString("deposit_date", request.deposit_date);
        updatedDoc.SetDouble("amount", (double)request.deposit_amount);
        updatedDoc.SetString("updated_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));

        _collection.Save(updatedDoc);
        var resObj = new {
          document_id = documentId
        };
        return ResponseHelper.OkResponse(resObj, "Store deposit updated successfully.");
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error updating store deposit.");
        return ResponseHelper.ErrorResponse("Failed to update store deposit.");
        }
    }

  }
 
}
