/*
 * Searches employee documents for an authenticated caller. The POST search action builds a
 * Couchbase Lite query over the default collection and returns up to 50 matches as dictionaries
 * through ResponseHelper. The constructor resolves the collection once from DatabaseModule, and
 * every request handled by that controller instance reuses it. Any exception while querying is
 * logged and turned into an error response that carries the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GalvoLin.Modules;
using GalvoLin.RequestModels;
using GalvoLin.Repositories;
using GalvoLin.Models;
using LanlenorDbService.Modules;

namespace GalvoLin.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller, and each action's template is appended to this
    /// prefix, so the search action answers at api/associate/search.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/associate")]
    public class AssociateController : ControllerBase
    {
        private readonly Collection _collection;
        private readonly ILogger<AssociateController> _logger;

        public AssociateController(
            DatabaseModule databaseModule,
            ILogger<AssociateController> logger)
        {
            // Construction fails at once when no logger is injected, so the catch block can log
            // without a null check.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Get database
            var database = databaseModule.GetDatabase();

            // Get collection
            _collection = database.GetDefaultCollection();
        }

        [HttpPost("search")]
        public IActionResult GetAssociates([FromForm] GetEmployeeRequest request)
        {
            try
            {
                string store_id = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string mall_name = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;

                string database = AppConstants.DATABASE_NAME;
                string search_query = request.search_query;

                // A document matches only when its type is "employee" and search_query equals
                // exactly one of user_contact_1, employee_id, branch_id, branch_id_2 or
                // branch_id_3; for example "42" finds an employee whose id is 42 and also every
                // employee assigned to a branch coded 42. Matching is plain equality, not a
                // substring search, and the order by employee_id makes the 50-row cut repeatable.
                var query =
            QueryBuilder
                .Select(
                    SelectResult.Expression(Expression.Property("employee_id")),
                    SelectResult.Expression(Expression.Property("employee_firstname")),
                    SelectResult.Expression(Expression.Property("employee_name")),
                    SelectResult.Expression(Expression.Property("user_contact_1")),
                    SelectResult.Expression(Expression.Property("employee_email")),
                    SelectResult.Expression(Expression.Property("status")),
                    SelectResult.Expression(Expression.Property("job_class")),
                    SelectResult.Expression(Expression.Property("branch_id")),
                    SelectResult.Expression(Expression.Property("branch_id_2")),
                    SelectResult.Expression(Expression.Property("branch_id_3"))
                )
                .From(DataSource.Collection(_collection))
                .Where(
                    Expression.Property("type").EqualTo(Expression.String("employee"))
                        .And(
                            Expression.Property("user_contact_1").EqualTo(Expression.Value(search_query))
                            .Or(Expression.Property("employee_id").EqualTo(Expression.Value(search_query)))
                            .Or(Expression.Property("branch_id").EqualTo(Expression.Value(search_query)))
                            .Or(Expression.Property("branch_id_2").EqualTo(Expression.Value(search_query)))
                            .Or(Expression.Property("branch_id_3").EqualTo(Expression.Value(search_query)))
                        )
                ).OrderBy(
                    Ordering.Expression(Expression.Property("employee_id")).Ascending()
                )
                .Limit(Expression.Int(50)); // Show results 1 to 50 only


                var resultSet = query.Execute();

                // Each row becomes a dictionary keyed by the selected property names, so the
                // response fields mirror the Select list above.
                var results = resultSet
                .Select(result => result.ToDictionary())
                .ToList();

                // When nothing matches, the empty list is still returned as a success.
                return ResponseHelper.OkResponse(results, "");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving associates");
                // The exception text is passed back to the client as is.
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

    }
}
