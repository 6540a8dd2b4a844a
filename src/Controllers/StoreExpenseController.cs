/*
 * Authorized endpoints to list, add and update store expense documents in the default collection,
 * each scoped by the caller's store_id claim. Listing runs a count query and then a paged query,
 * and both get identical parameters so the total matches the pages. Adding builds a document id
 * from the store id and a timestamp. Updating reloads the document by that id, checks its type and
 * branch, and then overwrites the editable fields.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using GalvoLin.Modules;
using GalvoLin.Models;
using GalvoLin.RequestModels;
using System;
using System.Linq;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using LanlenorDbService.Modules;
using Microsoft.AspNetCore.Authorization;

namespace GalvoLin.Controllers
{
  [Authorize]
  [ApiController]
  [Route("api/store-expense")]
  public class StoreExpenseController : ControllerBase
  {
    private readonly Collection _collection;
    private readonly ILogger<StoreExpenseController> _logger;

    public StoreExpenseController(DatabaseModule databaseModule, ILogger<StoreExpenseController> logger)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      var database = databaseModule.GetDatabase();
      _collection = database.GetDefaultCollection();
    }

    [HttpPost("expenses")]
    public IActionResult GetExpenses([FromForm] GetExpenseRequest request)
    {
      try
      {
        // A missing store_id claim becomes an empty string in the query parameters, so only
        // expenses whose branch_id is empty would match.
        var store_id = User.Claims.FirstOrDefault(c=> c.Type == "store_id")?.Value;
        var mall_name = User.Claims.FirstOrDefault(c=> c.Type == "mall_name")?.Value;

        var database = AppConstants.DATABASE_NAME;
        var dateFrom = request.date_from;
        var dateTo = request.date_to;
        var page = request.current_page;
        var limit = AppConstants.PAGE_LIMIT;
        // Worked example: with a limit of 10, page 1 gives offset 0 and page 3 gives offset 20; a
        // page of 0 or less yields a negative offset.
        var offset = (page-1) * limit;

        // Local function so that each query gets its own Parameters object with the same values;
        // null dates become empty strings.
        Parameters BuildParameters() => new Parameters()
          .SetString("date_from", dateFrom ?? string.Empty)
          .SetString("date_to", dateTo ?? string.Empty)
          .SetString("store_id", store_id ?? string.Empty);

        // Uses the same LEFT JOIN and filters as the page query, so total_rows counts exactly the
        // rows that paging can reach. The LEFT JOIN keeps expenses that have no matching employee.
        // The dates are compared as strings, so BETWEEN follows date order only for the sortable
        // yyyy-MM-dd form that AddExpense writes.
        string queryCount = $@"
                  SELECT COUNT(ex.id) AS total_count
                  FROM {database} AS ex
                  LEFT JOIN {database} AS e 
                  ON ex.employee_id = e.employee_id 
                  AND e.type = 'employee'
                  WHERE ex.date BETWEEN $date_from AND $date_to 
                      AND ex.type = 'store_expense' 
                      AND ex.branch_id = $store_id";

        using (var queryCounter = _collection.CreateQuery(queryCount))
        {
          queryCounter.Parameters = BuildParameters();

          var resultSetCounter = queryCounter.Execute();
          // If there is no result row or no total_count value, the count falls back to "0".
          var resultCounter = resultSetCounter.FirstOrDefault()?["total_count"]?.ToString() ?? "0";
          var totalRecords = Convert.ToInt32(resultCounter);

          // limit and offset are interpolated into the query text as numbers, while the request
          // dates and the store id go through named parameters.
          string query = $@"
                SELECT ex.*, e.employee_firstname, e.employee_name 
                FROM {database} AS ex
                LEFT JOIN {database} AS e 
                ON ex.employee_id = e.employee_id 
                AND e.type = 'employee'
                WHERE ex.date BETWEEN $date_from AND $date_to 
                    AND ex.type = 'store_expense' 
                    AND ex.branch_id = $store_id 
                ORDER BY ex.date DESC
                LIMIT {limit} OFFSET {offset}";

          using (var queryCommand = _collection.CreateQuery(query))
          {
            queryCommand.Parameters = BuildParameters();
            var resultSet = queryCommand.Execute();
            // Each row becomes a dictionary holding the expense fields from ex.* plus the two
            // employee name fields.
            var expenseList = resultSet.Select(result => result.ToDictionary()).ToList();
            var datasets = new {
              expense_list = expenseList,
              limit = limit,
              total_rows = totalRecords,
              current_page = page,
              date_from = dateFrom,
              date_to = dateTo,
            };
            return ResponseHelper.OkResponse(datasets);
          }
        }
        
      } catch(Exception ex) {
        _logger.LogError(ex, "Error retrieving store expenses.");
        return ResponseHelper.ErrorResponse(ex.Message);
      }
    }
    
    [HttpPost("add")]
    public IActionResult AddExpense([FromForm] SaveExpenseRequest request)
    {
      try
      {
        var store_id = User.Claims.FirstOrDefault(c=> c.Type == "store_id")?.Value;
        var mall_name = User.Claims.FirstOrDefault(c=> c.Type == "mall_name")?.Value;
        // A timestamp accurate to the millisecond; the id is the store id followed by these 15
        // digits, and the document id adds the store_expense_ prefix.
        var newDate = DateTime.Now.ToString("yyMMddHHmmssfff");
        var newIDFormat = $"{store_id}"+newDate;
        var expenseId = $"store_expense_"+newIDFormat;
        var mutableDoc = new MutableDocument(expenseId);

        mutableDoc.SetString("type", "store_expense");
        // The id field holds the id without its prefix, and UpdateExpense expects request.id in
        // this form and adds the prefix back.
        mutableDoc.SetString("id", newIDFormat);
        mutableDoc.SetString("employee_id", request.associate_id);
        mutableDoc.SetString("reason", request.reason);
        // The amount is stored as a double.
        mutableDoc.SetDouble("amount", (double)request.amount);
        mutableDoc.SetString("branch_id", store_id);
        // The date uses local server time in yyyy-MM-dd, the form the list query's BETWEEN filter
        // compares against.
        mutableDoc.SetString("date", DateTime.Now.ToString("yyyy-MM-dd"));
        // Stays empty until UpdateExpense stamps it.
        mutableDoc.SetString("updated_date", "");

        _collection.Save(mutableDoc);
        return ResponseHelper.OkResponse(new { expense_id = expenseId}, "Store expense saved successfully");
      } catch (Exception ex) {
        _logger.LogError(ex, "Error saving store expense");
        // Returns a fixed message, unlike GetExpenses, which returns ex.Message.
        return ResponseHelper.ErrorResponse("Failed to save store expense");
      }
    }
    
    [HttpPatch("update")]
    public IActionResult UpdateExpense([FromForm] SaveExpenseRequest request)
    {
      try
      {
        var store_id = User.Claims.FirstOrDefault(c=> c.Type == "store_id")?.Value;
        // Rebuilds the document id by adding the same prefix that AddExpense uses.
        var id = $"store_expense_"+request.id;

        var existingDoc = _collection.GetDocument(id);
        
        // A missing document, a document of another type, or one that belongs to another store all
        // get the same not-found response. The branch check uses an ordinal, case-sensitive
        // comparison.
        if (existingDoc == null
            || existingDoc.GetString("type") != "store_expense"
            || !string.Equals(existingDoc.GetString("branch_id"), store_id, StringComparison.Ordinal))
        {
          return ResponseHelper.ErrorResponse("Document not found");
        }

        // Only employee_id, reason, amount and updated_date change; type, id, branch_id and date
        // keep their original values.
        var mutableDoc = existingDoc.ToMutable();
        mutableDoc.SetString("employee_id", request.associate_id);
        mutableDoc.SetString("reason", request.reason);
        mutableDoc.SetDouble("amount", (double)request.amount);
        // Unlike the date field, updated_date includes hours and minutes.
        mutableDoc.SetString("updated_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        _collection.Save(mutableDoc);
        return ResponseHelper.OkResponse(new { expense_id = id}, "Store expense updated successfully");
      } catch (Exception ex) {
        _logger.LogError(ex, "Error updating store expense");
        return ResponseHelper.ErrorResponse("Failed to update store expense");
      }
    }
  }
}
