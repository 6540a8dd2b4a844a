/*
 * Exposes authorized endpoints for a health and safety checklist. They return the active question
 * categories in five groups, page through saved surveys for a date range, create a survey from a
 * JSON-encoded question list, fetch one survey by id, and replace the questions of an existing
 * survey. Surveys are read and written only through HealthSafetySurveyRepo, and categories only
 * through CategoryRepo. Store id, store name and email are read from the caller's claims. Every
 * action catches any exception, logs it and returns ResponseHelper's error response carrying the
 * exception message.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using LanlenorDbService.Modules;
using GalvoLin.Helpers;
using GalvoLin.Models.Core.HealthSafetyModel;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Modules;
using GalvoLin.RequestModels;
using GalvoLin.Repositories;
using System.Security.Claims;
using static System.Net.Mime.MediaTypeNames;


namespace GalvoLin.Controllers;

[Authorize]
[ApiController]
[Route("api/health-safety-survey")]
public class HealthSafetySurveyController : ControllerBase
{

    private readonly Collection _collection;
    private readonly ILogger<HealthSafetySurveyController> _logger;
    private readonly HealthSafetySurveyRepo _safetySurveyRepo;
    private readonly CategoryRepo _categoryRepo;

    public HealthSafetySurveyController(HealthSafetySurveyRepo safetySurveyRepo, CategoryRepo categoryRepo, DatabaseModule databaseModule, ILogger<HealthSafetySurveyController> logger)
    {
        // The logger is the only constructor argument checked for null; the repositories and
        // database module are used as given.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _safetySurveyRepo = safetySurveyRepo;
        _categoryRepo = categoryRepo;
        var db = databaseModule.GetDatabase();
        _collection = db.GetDefaultCollection();

    }


    [HttpGet("question-list")]
    public IActionResult GetQuestions()
    {

        try
        {

            // Each group is looked up by its fixed category name, and each list becomes one
            // property of the response object, named after its local variable. freezerCategories
            // carries the "Hs Health and Safety Board" group.
            var fireCategories = _categoryRepo.GetAllCategoryActive("Hs Fire Prevention");
            var firstAidCategories = _categoryRepo.GetAllCategoryActive("Hs First Aid");
            var facilitiesCategories = _categoryRepo.GetAllCategoryActive("Hs Facilities Inspection");
            var freezerCategories = _categoryRepo.GetAllCategoryActive("Hs Health and Safety Board");
            var generalInfoCategories = _categoryRepo.GetAllCategoryActive("Hs General Information");


            var questionObject = new
            {
                fireCategories,
                firstAidCategories,
                facilitiesCategories,
                freezerCategories,
                generalInfoCategories

            };

            return ResponseHelper.OkResponse(questionObject);

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving receipt content");
            return ResponseHelper.ErrorResponse(ex.Message);
        }

    }

    [HttpPost("get-all-survey")]
    public IActionResult GetAllSurvey([FromForm] GetSafetySurveyRequest request)
    {
        try
        {
            var filter = request.filter ?? string.Empty;
            var dateFrom = request.dateFrom ?? string.Empty;
            var dateTo = request.dateTo ?? string.Empty;

            var database = AppConstants.DATABASE_NAME;
            var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
            var branchName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
            var email = User.Claims.FirstOrDefault(c => c.Type == "email")?.Value;


            // Paging is one-based. If PAGE_LIMIT were 10, page 1 gives offset 0 and page 3 gives
            // offset 20. A currentPage of 0 or less yields a negative offset, which is passed on
            // unchanged.
            var page = request.currentPage;
            var limit = AppConstants.PAGE_LIMIT;
            var offset = (page - 1) * limit;


            // This compares the raw request.filter, not the coalesced copy. A null filter is
            // therefore not "None", and it reaches GetTheDates as an empty string.
            if (request.filter != "None")

            {
                var dates = DateHelpers.GetTheDates(filter, dateFrom, dateTo);
                dateFrom = dates["date1"] ?? "";
                dateTo = dates["date2"] ?? "";

            }
            else
            {
                // With filter "None", the caller's own dates are kept only when both are supplied.
                // If either one is empty, both are replaced by the "this_month" range.
                if (dateFrom == "" || dateTo == "")
                {

                    var dates = DateHelpers.GetTheDates("this_month", dateFrom, dateTo);
                    dateFrom = dates["date1"] ?? "";
                    dateTo = dates["date2"] ?? "";

                }
            }


            // The page of rows and the total count use the same resolved range, so Count describes
            // every match and not just this page.
            var safetySurveys = _safetySurveyRepo.HealthSafetySurveys(dateFrom, dateTo, limit, offset);
            var countSafetySurvey = _safetySurveyRepo.CountSafetySurvey(dateFrom, dateTo);

            // The resolved dates are echoed back so the client sees the range actually queried,
            // even when it sent none.
            var surveyObject = new
            {
                SafetySurveys = safetySurveys,
                Limit = limit,
                Count = countSafetySurvey,
                Page = page,
                DateFrom = dateFrom,
                DateTo = dateTo

            };

            return ResponseHelper.OkResponse(surveyObject);

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving store deposits.");
            return ResponseHelper.ErrorResponse(ex.Message);
        }
    }

    [HttpPost("save-survey")]
    public IActionResult SaveSurvey([FromForm] NewSurveyRequest request)
    {

        try
        {

            var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
            var branchName = User.Claims.FirstOrDefault(c => c.Type == "mall_name")?.Value;
            var email = User.Claims.FirstOrDefault(c => c.Type == "email_address")?.Value;

            var surveyObj = new HealthSafetyModel();


            // The new survey id is derived from the caller's store id.
            var idString = UtilityHelpers.GenerateUniqueID(storeId);


            if (!string.IsNullOrEmpty(request.surveyQuestions))
            {
                // Malformed JSON throws inside the try block and comes back as an error response
                // with the parser's message.
                var surveyQuestions = JsonConvert.DeserializeObject<List<SurveyQuestion>>(request.surveyQuestions);

                if (surveyQuestions != null)
                {
                    surveyObj.SurveyQuestions = surveyQuestions;
                    surveyObj.AssociateId = request.associateId;
                    surveyObj.AssociateName = request.associateName;
                    surveyObj.Id = idString;
                    surveyObj.StoreId = storeId;
                    surveyObj.StoreName = branchName;
                    surveyObj.StoreEmail = email;
                    surveyObj.CreatedDate = UtilityHelpers.GetDateToday();
                    surveyObj.UpdatedDate = UtilityHelpers.GetDateToday();
                    // Type is the fixed discriminator that marks these records as health and
                    // safety surveys.
                    surveyObj.Type = "health_safety";

                }

            }


            var saveSurvey = _safetySurveyRepo.Create(surveyObj);

            // Create's boolean result alone chooses between the success message and the failure
            // message.
            return saveSurvey ? ResponseHelper.OkResponse("", "Health and Safety Survey saved successfully") : ResponseHelper.ErrorResponse("Failed to store survey, please try again");


        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while trying to save survey.");
            return ResponseHelper.ErrorResponse(ex.Message);
        }
    }


    [HttpGet("single-survey/{id}")]
    public IActionResult FetchSingleSurvey(string id)
    {

        try
        {

            // A null route id is turned into an empty string before the lookup, and the result is
            // wrapped in an OK response as returned.
            var survey = _safetySurveyRepo.GetSingleSurvey(id ?? string.Empty);
            return ResponseHelper.OkResponse(survey);

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving safety survey.");
            return ResponseHelper.ErrorResponse(ex.Message);
        }

    }


    [HttpPost("update-survey")]
    public IActionResult UpdateSafetySurvey([FromForm] NewSurveyRequest request)
    {

        try
        {

            var storeId = User.Claims.FirstOrDefault(c => c.Type == "store_id")?.Value;
            // The existing survey is loaded by the id sent in the form, not from the route.
            var survey = _safetySurveyRepo.GetSingleSurvey(request.id ?? string.Empty);


            if (!string.IsNullOrEmpty(request.surveyQuestions))
            {
                var surveyQuestions = JsonConvert.DeserializeObject<List<SurveyQuestion>>(request.surveyQuestions);

                // Questions are replaced only when the JSON parses, the survey exists and its
                // StoreId equals the caller's store_id claim. Associate and store fields stay as
                // they were stored.
                if (surveyQuestions != null && survey != null && survey.StoreId == storeId)
                {
                    survey.SurveyQuestions = surveyQuestions;
                    survey.UpdatedDate = UtilityHelpers.GetDateToday();
                    survey.Type = "health_safety";
                    var updateSurvey = _safetySurveyRepo.Update(survey);

                    return updateSurvey ? ResponseHelper.OkResponse("", "Survey updated successfully") : ResponseHelper.ErrorResponse("Sorry cannot update safety survey");
                }
            }

            // Empty questions, a missing survey and a survey owned by another store all end here
            // with the same message.
            return ResponseHelper.ErrorResponse("Sorry cannot update health and safety survey");


        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving store deposits.");
            return ResponseHelper.ErrorResponse(ex.Message);
        }

    }






}
