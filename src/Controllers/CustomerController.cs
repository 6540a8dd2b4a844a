/*
 * Exposes customer records kept as documents in the Couchbase Lite default collection, each with
 * the id "customer_" plus its customer_id and a type of "customer". Search matches exact names,
 * contact or phone, while check-in search uses the full-text index, keeps only active customers,
 * and reduces each customer's review list to the mood of the latest review. Add builds a new
 * document and Update rewrites the same set of fields on an existing one. Single lookup and needle
 * points take the bare customer_id. The store comes from the caller's "store_id" claim.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GalvoLin.Helpers;
using GalvoLin.Models;
using GalvoLin.Modules;
using GalvoLin.Repositories;
using GalvoLin.RequestModels;
using LanlenorDbService.Modules;
using System.Security.Claims;

namespace GalvoLin.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/customer")]
    public class CustomerController : ControllerBase
    {
        /// <summary>
        /// Set once from the injected database module and shared by the search, lookup, add and
        /// update endpoints; needle points go through CustomerRepo instead.
        /// </summary>
        private readonly Collection _collection;
        private readonly ILogger<CustomerController> _logger;
        private readonly CustomerRepo _customerRepo;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerController"/> class.
        /// </summary>
        /// <param name="logger">Logger instance for logging customer-related events.</param>
        public CustomerController(DatabaseModule databaseModule, ILogger<CustomerController> logger, CustomerRepo customerRepo)
        {
            // The logger is required, and construction throws if it is null; the repository is
            // stored without a check.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Initialize the Couchbase Lite database and collection
            Database? database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
            _customerRepo = customerRepo;
        }

        [HttpPost("search")]
        public IActionResult GetCustomers([FromForm] GetCustomersRequest request)
        {

            try
            {
                // Safely get claims from the current User context
                string? storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string? mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
                string dbName = AppConstants.DATABASE_NAME;

                // A null or empty query becomes "", which matches only documents whose compared
                // fields are exactly empty strings.
                string keyword = string.IsNullOrEmpty(request.search_query) ? "" : request.search_query;
                // Each Or and And wraps the whole expression built so far, so the filter reads
                // (first OR last OR contact OR phone) AND type = "customer", and the type test
                // applies to every branch. Names are compared lowercased on both sides, so "Smith"
                // finds "smith", but contact and phone must match exactly. The query has no ORDER
                // BY, so which 20 rows come back when more match is left to the database.
                var query = QueryBuilder
                    .Select(
                        SelectResult.Expression(Expression.Property("customer_id")),
                        SelectResult.Expression(Expression.Property("first_name")),
                        SelectResult.Expression(Expression.Property("last_name")),
                        SelectResult.Expression(Expression.Property("contact")),
                        SelectResult.Expression(Expression.Property("gender")),
                        SelectResult.Expression(Expression.Property("status")),
                        SelectResult.Expression(Expression.Property("phone")),
                        SelectResult.Expression(Expression.Property("email")),
                        SelectResult.Expression(Expression.Property("branch_id"))
                    )
                    .From(DataSource.Collection(_collection))
                    .Where(
                        Function.Lower(Expression.Property("first_name")).EqualTo(Expression.Value(keyword.ToLower()))
                        .Or(Function.Lower(Expression.Property("last_name")).EqualTo(Expression.Value(keyword.ToLower())))
                        .Or(Expression.Property("contact").EqualTo(Expression.Value(keyword)))
                        .Or(Expression.Property("phone").EqualTo(Expression.Value(keyword)))
                        .And(Expression.Property("type").EqualTo(Expression.String("customer")))
                    )
                    .Limit(Expression.Int(20));

                var results = query.Execute();

                // Each row becomes a dictionary keyed by the selected property names, so a
                // property missing from a document is also missing from that row's keys.
                var customers = results.Select(result => result.ToDictionary()).ToList();

                return ResponseHelper.OkResponse(customers);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving customer");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("customer_doc")]
        public IActionResult GetCustomer([FromForm] GetSingleCustomerRequest request)
        {

            try
            {
                // The caller sends the bare id, and the prefix is added here, so customer_id
                // "0101250623120212456" reads the document "customer_0101250623120212456".
                string docId = "customer_" + request.customer_id;
                var document = _collection.GetDocument(docId);
                // GetDocument returns null when no document has this id, and that case returns the
                // same error message as the empty-dictionary check below.
                if (document == null)
                {
                    return ResponseHelper.ErrorResponse("Customer not found.");
                }

                var customer = document.ToDictionary();
                if (customer == null)
                {
                    return ResponseHelper.ErrorResponse("Customer not found.");
                }

                return ResponseHelper.OkResponse(customer);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving customer");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("add")]
        public IActionResult Add([FromForm] SaveCustomersRequest request)
        {
            try
            {
                // Runs on the request before any of its fields are copied into the document.
                NullToEmptyStringsHelper.NullToEmptyStrings(request);
                // The stamp has 15 digits, from two-digit year to milliseconds, in local time.
                var dateTimePart = DateTime.Now.ToString("yyMMddHHmmssfff"); // yyMMddHHmmssfff = 250623120212456
                string? storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
                string? mallName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;

                // The store id is prefixed so ids from different stores cannot collide. Store
                // "0101" at 2025-06-23 12:02:12.456 gives customer_id "0101250623120212456". Two
                // adds for the same store within one millisecond would produce the same id.
                string customerId = storeId! + dateTimePart;
                string docId = "customer_" + customerId;
                var document = new MutableDocument(docId);
                // The type tag is what both search endpoints filter on, so a customer document
                // without it would never be found by them.
                document.SetString("type", "customer");
                document.SetString("customer_id", customerId);
                document.SetString("first_name", request.first_name);
                document.SetString("last_name", request.last_name);
                document.SetString("email", request.email);
                document.SetString("contact", request.contact);
                document.SetString("phone", request.phone);
                // Several stored names differ from the form names: misc goes to company_name,
                // state_province to state, provincial_rate to pst_exempt and canada_rate to
                // hst_exempt.
                document.SetString("company_name", request.misc);
                document.SetString("customer_type", request.customer_type);
                document.SetString("customer_class", request.customer_class);
                document.SetString("gender", request.gender);
                document.SetString("state", request.state_province);
                document.SetString("address", request.address);
                document.SetString("city", request.city);
                document.SetString("zip_code", request.zip_code);
                document.SetString("complex", request.complex);
                document.SetString("pst_exempt", request.provincial_rate);
                document.SetString("hst_exempt", request.canada_rate);
                document.SetString("exempt1", request.exempt1);
                document.SetString("exempt2", request.exempt2);
                document.SetString("key_tags", request.key_tags);
                document.SetString("urgent_memo", request.urgent_memo);
                document.SetString("birthday", request.birthday);
                // The branch comes from the caller's claim, not from the form, and Update never
                // changes it afterwards.
                document.SetString("branch_id", storeId);
                document.SetString("status", request.status);
                // The notification flags are stored as lowercase text, so a true flag is saved as
                // the string "true" rather than as a boolean.
                document.SetString("promotion", request.promo_notification.ToString().ToLower());
                document.SetString("points_feature", request.point_feature.ToString().ToLower());
                document.SetString("enable_email", request.email_notification.ToString().ToLower());
                document.SetString("text_msg", request.sms_notification.ToString().ToLower());

                // The body measurements are stored as numbers under male_ and female_ keys, all
                // written on every save whichever gender is set.
                document.SetDouble("male_neck", request.male_neck);
                document.SetDouble("male_full_chest", request.male_full_chest);
                document.SetDouble("male_front_chest_area", request.male_front_chest_area);
                document.SetDouble("male_back_chest", request.male_back_chest);
                document.SetDouble("male_full_shoulder", request.male_full_shoulder);
                document.SetDouble("male_blazer_sleeve", request.male_blazer_sleeve);
                document.SetDouble("male_bicep", request.male_bicep);
                document.SetDouble("male_wrist", request.male_wrist);
                document.SetDouble("male_trouser_outseam", request.male_trouser_outseam);
                document.SetDouble("male_thigh", request.male_thigh);
                document.SetDouble("male_knee", request.male_knee);
                document.SetDouble("male_hips", request.male_hips);
                document.SetDouble("male_half_back_length", request.male_half_back_length);

                document.SetDouble("female_neck", request.female_neck);
                document.SetDouble("female_over_brust", request.female_over_brust);
                document.SetDouble("female_brust", request.female_brust);
                document.SetDouble("female_under_bust", request.female_under_bust);
                document.SetDouble("female_waist", request.female_waist);
                document.SetDouble("female_hips", request.female_hips);
                document.SetDouble("female_neck_heal", request.female_neck_heal);
                document.SetDouble("female_arm_length", request.female_arm_length);
                document.SetDouble("female_shoulder_seam", request.female_shoulder_seam);
                document.SetDouble("female_bicep", request.female_bicep);
                document.SetDouble("female_forearm", request.female_forearm);
                document.SetDouble("female_wrist", request.female_wrist);

                // Reviews and store credit arrive as JSON array text, and a null value is treated
                // as "[]" so the document always gets an array field.
                var reviewsArray = UtilityHelpers.ConvertJsonArrayToMutableArray(request.reviews ?? "[]");
                document.SetArray("customer_reviews", reviewsArray);

                document.SetDouble("cust_store_credit", request.cust_store_credit);

                var storeCreditArray = UtilityHelpers.ConvertJsonArrayToMutableArray(request.store_credit ?? "[]");
                document.SetArray("store_credit", storeCreditArray);

                document.SetString("last_sale_old", "");

                // The creation date keeps only the day, while updated_date also carries the time,
                // both in server local time.
                document.SetString("created_date", DateTime.Now.ToString("yyyy-MM-dd"));
                document.SetString("updated_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                _collection.Save(document);

                // The returned value is the full document id with its "customer_" prefix, whereas
                // the lookup and update endpoints expect the bare customer_id and add the prefix
                // themselves.
                return ResponseHelper.OkResponse(new
                {
                    customerId = docId
                },
                "Customer saved successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving customer");
                // Unlike the other endpoints, a save failure returns a fixed message and the
                // exception detail only reaches the log.
                return ResponseHelper.ErrorResponse("Failed to save customer");
            }
        }

        [HttpPatch("update")]
        public IActionResult Update([FromForm] SaveCustomersRequest request)
        {
            try
            {
                NullToEmptyStringsHelper.NullToEmptyStrings(request);

                // The bare customer_id from the form is prefixed the same way Add built the id.
                string docId = "customer_" + request.customer_id;
                var document = _collection.GetDocument(docId);
                if (document == null)
                {
                    return ResponseHelper.ErrorResponse("Document not found");
                }

                // Every field below is overwritten from the request, so a field left out of the
                // form replaces the stored value rather than keeping it. type, customer_id,
                // branch_id, created_date and last_sale_old are not touched and keep their values
                // from Add.
                var mutableDoc = document.ToMutable();
                mutableDoc.SetString("first_name", request.first_name);
                mutableDoc.SetString("last_name", request.last_name);
                mutableDoc.SetString("email", request.email);
                mutableDoc.SetString("contact", request.contact);
                mutableDoc.SetString("phone", request.phone);
                mutableDoc.SetString("company_name", request.misc);
                mutableDoc.SetString("customer_type", request.customer_type);
                mutableDoc.SetString("customer_class", request.customer_class);
                mutableDoc.SetString("gender", request.gender);
                mutableDoc.SetString("state", request.state_province);
                mutableDoc.SetString("address", request.address);
                mutableDoc.SetString("city", request.city);
                mutableDoc.SetString("zip_code", request.zip_code);
                mutableDoc.SetString("complex", request.complex);
                mutableDoc.SetString("pst_exempt", request.provincial_rate);
                mutableDoc.SetString("hst_exempt", request.canada_rate);
                mutableDoc.SetString("exempt1", request.exempt1);
                mutableDoc.SetString("exempt2", request.exempt2);
                mutableDoc.SetString("key_tags", request.key_tags);
                mutableDoc.SetString("urgent_memo", request.urgent_memo);
                mutableDoc.SetString("birthday", request.birthday);
                mutableDoc.SetString("status", request.status);
                mutableDoc.SetString("promotion", request.promo_notification.ToString().ToLower());
                mutableDoc.SetString("points_feature", request.point_feature.ToString().ToLower());
                mutableDoc.SetString("enable_email", request.email_notification.ToString().ToLower());
                mutableDoc.SetString("text_msg", request.sms_notification.ToString().ToLower());

                mutableDoc.SetDouble("male_neck", request.male_neck);
                mutableDoc.SetDouble("male_full_chest", request.male_full_chest);
                mutableDoc.SetDouble("male_front_chest_area", request.male_front_chest_area);
                mutableDoc.SetDouble("male_back_chest", request.male_back_chest);
                mutableDoc.SetDouble("male_full_shoulder", request.male_full_shoulder);
                mutableDoc.SetDouble("male_blazer_sleeve", request.male_blazer_sleeve);
                mutableDoc.SetDouble("male_bicep", request.male_bicep);
                mutableDoc.SetDouble("male_wrist", request.male_wrist);
                mutableDoc.SetDouble("male_trouser_outseam", request.male_trouser_outseam);
                mutableDoc.SetDouble("male_thigh", request.male_thigh);
                mutableDoc.SetDouble("male_knee", request.male_knee);
                mutableDoc.SetDouble("male_hips", request.male_hips);
                mutableDoc.SetDouble("male_half_back_length", request.male_half_back_length);

                mutableDoc.SetDouble("female_neck", request.female_neck);
                mutableDoc.SetDouble("female_over_brust", request.female_over_brust);
                mutableDoc.SetDouble("female_brust", request.female_brust);
                mutableDoc.SetDouble("female_under_bust", request.female_under_bust);
                mutableDoc.SetDouble("female_waist", request.female_waist);
                mutableDoc.SetDouble("female_hips", request.female_hips);
                mutableDoc.SetDouble("female_neck_heal", request.female_neck_heal);
                mutableDoc.SetDouble("female_arm_length", request.female_arm_length);
                mutableDoc.SetDouble("female_shoulder_seam", request.female_shoulder_seam);
                mutableDoc.SetDouble("female_bicep", request.female_bicep);
                mutableDoc.SetDouble("female_forearm", request.female_forearm);
                mutableDoc.SetDouble("female_wrist", request.female_wrist);

                var reviewsArray = UtilityHelpers.ConvertJsonArrayToMutableArray(request.reviews ?? "[]");
                mutableDoc.SetArray("customer_reviews", reviewsArray);

                mutableDoc.SetDouble("cust_store_credit", request.cust_store_credit);

                var storeCreditArray = UtilityHelpers.ConvertJsonArrayToMutableArray(request.store_credit ?? "[]");
                mutableDoc.SetArray("store_credit", storeCreditArray);

                // Only updated_date is refreshed on update; created_date keeps its original day.
                mutableDoc.SetString("updated_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                _collection.Save(mutableDoc);

                return ResponseHelper.OkResponse(new
                {
                    customerId = docId
                },
                "Customer updated successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating customer");
                return ResponseHelper.ErrorResponse("Failed to update customer");
            }
        }


        [HttpPost("check-in-search")]
        public IActionResult GetCheckInSearch([FromForm] GetCheckInCustomersRequest request)
        {
            try
            {
                // Blank or whitespace-only input is rejected before querying, because the
                // full-text MATCH needs a search term.
                if (string.IsNullOrWhiteSpace(request.search_query))
                {
                    return ResponseHelper.ErrorResponse("'keyword' field cannot be empty.");
                }
                // MATCH searches the full-text index def_customer_search_index, and RANK scores
                // each hit so the best matches come first. Only active customer documents are
                // kept, and at most 20 are returned. The keyword is bound as a parameter instead
                // of being joined into the query text.
                var query = _collection.CreateQuery(@"SELECT meta().id AS id, customer_id, first_name, last_name, contact, status, email, customer_reviews, RANK(def_customer_search_index) AS rank FROM _ WHERE MATCH(def_customer_search_index, $keyword) AND type = 'customer' AND status = 'Active' ORDER BY rank DESC LIMIT 20");
                query.Parameters.SetString("keyword", request.search_query.Trim());

                var searchResults = new List<Dictionary<string, object>>();
                foreach (var result in query.Execute())
                {
                    // A string property that is missing is returned as "unknown", so every result
                    // carries the same six keys.
                    var customerInfo = new Dictionary<string, object>
                    {
                        ["customer_id"] = result.GetString("customer_id") ?? "unknown",
                        ["first_name"] = result.GetString("first_name") ?? "unknown",
                        ["last_name"] = result.GetString("last_name") ?? "unknown",
                        ["contact"] = result.GetString("contact") ?? "unknown",
                        ["status"] = result.GetString("status") ?? "unknown",
                        ["email"] = result.GetString("email") ?? "unknown",
                    };

                    // Only the last element of the review array counts. Reviews
                    // [{customer_mood:"happy"},{customer_mood:"calm"}] give "calm". A missing or
                    // empty array, a last element that is not a dictionary, or one without
                    // customer_mood all give "".
                    var reviews = result.GetArray("customer_reviews");
                    if(reviews != null && reviews.Count > 0)
                    {
                        var lastReview = reviews.GetDictionary(reviews.Count-1);
                        if(lastReview != null && lastReview.Contains("customer_mood")){
                            customerInfo["customer_reviews"] = lastReview.GetString("customer_mood") ?? "";
                        }
                        else
                        {
                            customerInfo["customer_reviews"] = "";
                        }
                    }
                    else{
                        customerInfo["customer_reviews"] = "";
                    }

                    searchResults.Add(customerInfo);
                }

                return ResponseHelper.OkResponse(searchResults);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving customer");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }

        [HttpPost("customer-needles")]
        public IActionResult GetCustomerNeedles([FromForm] GetSingleCustomerRequest request)
        {
            try
            {
                // The customer's needle points are computed by the repository from the bare
                // customer_id and returned unchanged as a number.
                double needles = _customerRepo.NeedlePoints(request.customer_id);

                return ResponseHelper.OkResponse(needles);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving customer");
                return ResponseHelper.ErrorResponse(ex.Message);
            }
        }



    }
}
