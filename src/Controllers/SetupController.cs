/*
 * Exposes one GET endpoint that creates a set of value indexes and one full-text index on the
 * default collection of the database supplied by DatabaseModule. The constructor resolves the
 * collection once, and the action then creates each index in turn inside a single try block. If
 * any CreateIndex call throws, the calls after it are skipped, the exception is logged, and its
 * message is returned through ResponseHelper.ErrorResponse. Indexes created before the failure
 * stay in place, because nothing removes them.
 */
using System;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using LanlenorDbService.Modules;
using GalvoLin.Controllers;
using GalvoLin.Models;
using GalvoLin.Modules;
using System.Security.Claims;

namespace GalvoLin.Controllers
{
   /// <summary>
   /// Represents an API controller for managing setup-related operations.
   /// </summary>
   [ApiController]
   [Route("api/setup")]
   public class SetupController : ControllerBase
   {
     /// <summary>
     /// Default collection, resolved once in the constructor; every index below is created on it.
     /// </summary>
     private readonly Collection _collection;
     private readonly ILogger<SetupController> _logger;

     public SetupController(DatabaseModule databaseModule, ILogger<SetupController> logger)
     {
       // A null logger fails construction at once rather than at the first logging call.
       _logger = logger ?? throw new ArgumentNullException(nameof(logger));
       // The database is fetched when the controller is constructed, and ASP.NET Core constructs a
       // controller for each request by default.
       var database = databaseModule.GetDatabase();
       _collection = database.GetDefaultCollection();
     }

     /// <summary>
     /// The route is GET api/setup/fts, although the action creates value indexes as well as the
     /// full-text index.
     /// </summary>
     [HttpGet("fts")]
     public IActionResult FtsSearch()
     {
       try
       {
         // Single-item index on type, for queries that filter on document type alone.
         _collection.CreateIndex("primary_index", 
         IndexBuilder.ValueIndex(ValueIndexItem.Expression(Expression.Property("type")))
         );
         // Composite index; the order of its items decides which filter combinations can use it,
         // starting with the leading item (branch_id, then date, then type).
         _collection.CreateIndex("branch_id_date_type_index", 
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.Property("branch_id")),
             ValueIndexItem.Expression(Expression.Property("date")),
             ValueIndexItem.Expression(Expression.Property("type"))
         )
         );
         // Same shape as the index above, but keyed on store_id instead of branch_id.
         _collection.CreateIndex("store_id_date_type_index",
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.Property("store_id")),
             ValueIndexItem.Expression(Expression.Property("date")),
             ValueIndexItem.Expression(Expression.Property("type"))
         )
         );
         // Serves lookups by employee and status within a document type.
         _collection.CreateIndex("employee_id_status_type_index",
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.Property("employee_id")),
             ValueIndexItem.Expression(Expression.Property("status")),
             ValueIndexItem.Expression(Expression.Property("type"))
         )
         );
         _collection.CreateIndex("status_code_type_index",
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.Property("status")),
             ValueIndexItem.Expression(Expression.Property("code")),
             ValueIndexItem.Expression(Expression.String("branch"))
         )
         );
         _collection.CreateIndex("due_date_store_id_type_index",
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.Property("due_date")),
             ValueIndexItem.Expression(Expression.Property("store_id")),
             ValueIndexItem.Expression(Expression.String("invoice"))
         )
         );
         _collection.CreateIndex("date_store_id_type_index",
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.Property("date")),
             ValueIndexItem.Expression(Expression.Property("store_id")),
             ValueIndexItem.Expression(Expression.String("invoice"))
         )
         );
         _collection.CreateIndex("customer_search_receipt", 
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.String("customer")),
             ValueIndexItem.Expression(Expression.Property("status")),
             ValueIndexItem.Expression(Expression.Property("contact")),
             ValueIndexItem.Expression(Expression.Property("first_name")),
             ValueIndexItem.Expression(Expression.Property("last_name"))
         )
         );
         _collection.CreateIndex("idx_date", 
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.String("date"))
         )
         );
         // Pairs employee_id with type for employee lookups that carry no status filter.
         _collection.CreateIndex("idx_employee_id_type", 
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.Property("employee_id")),
             ValueIndexItem.Expression(Expression.Property("type"))
         )
         );
         // Type-first ordering, unlike branch_id_date_type_index, so it fits queries that lead
         // with a type filter.
         _collection.CreateIndex("idx_type_branch_id", 
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.Property("type")),
             ValueIndexItem.Expression(Expression.Property("branch_id"))
         )
         );
         // Extends idx_type_branch_id with date, so a type and branch filter can also narrow or
         // order by date.
         _collection.CreateIndex("idx_type_branch_id_date", 
         IndexBuilder.ValueIndex(
             ValueIndexItem.Expression(Expression.Property("type")),
             ValueIndexItem.Expression(Expression.Property("branch_id")),
             ValueIndexItem.Expression(Expression.Property("date"))
         )
         );
           
         // Full-text index over the customer text fields, including the nested path
         // customer_reviews.customer_mood, so one MATCH against def_customer_search_index searches
         // them all together.
         var index = IndexBuilder.FullTextIndex(
           FullTextIndexItem.Property("customer_id"),
           FullTextIndexItem.Property("first_name"),
           FullTextIndexItem.Property("last_name"),
           FullTextIndexItem.Property("contact"),
           FullTextIndexItem.Property("status"),
           FullTextIndexItem.Property("email"),
           FullTextIndexItem.Property("customer_reviews.customer_mood")
         );
         _collection.CreateIndex("def_customer_search_index", index);
                 
         // Reached only if every CreateIndex call above returned without throwing.
         return ResponseHelper.OkResponse("All indexes have been successfully created.");
       }
       catch(Exception ex)
       {
         // The raw exception message is also sent back to the caller in the error response.
         _logger.LogError(ex, "Error creating fts");
         return ResponseHelper.ErrorResponse(ex.Message);
       }
       
     }
   }

}
