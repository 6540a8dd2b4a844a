/*
 * Serves authorized clients one GET endpoint that bundles several lookup lists from
 * SharedResourcesRepo into a single response object. The action makes six repository calls one
 * after another inside one try block. An exception from any of them discards all the lists
 * gathered so far, logs the error, and returns the exception message through
 * ResponseHelper.ErrorResponse.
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
using Microsoft.AspNetCore.Authorization;
using GalvoLin.Repositories;

namespace GalvoLin.Controllers
{
  /// <summary>
  /// Represents an API controller for retrieving shared resource lists.
  /// </summary>
  [Authorize]
  [ApiController]
  [Route("api/shared-resources")]
  public class SharedResoursesController : ControllerBase
  {
    private readonly Collection _collection;
    private readonly ILogger<SharedResoursesController> _logger;
    /// <summary>
    /// Repository that supplies every list returned by GetLists.
    /// </summary>
    private readonly SharedResourcesRepo _sharedResourcesRepo;
  
    public SharedResoursesController(DatabaseModule databaseModule, ILogger<SharedResoursesController> logger, SharedResourcesRepo
    shareResourceRepo)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      var database = databaseModule.GetDatabase();
      _collection = database.GetDefaultCollection();
      _sharedResourcesRepo = shareResourceRepo;
    }
    [HttpGet("store-list")]
    public IActionResult GetLists()
    {
        try
        {
          var branch_list = _sharedResourcesRepo.GetBranchBasic();
          var dates = _sharedResourcesRepo.GetFilterDates();
          var regions = _sharedResourcesRepo.GetRegionList();
          var products = _sharedResourcesRepo.GetAllActiveProducts();
          // GetCouponList is called twice with different filter strings: "All" fills promos and
          // "Service" fills services.
          var promos = _sharedResourcesRepo.GetCouponList("All");
          var services = _sharedResourcesRepo.GetCouponList("Service");
          // The anonymous object's property names become the keys of the JSON response.
          var response = new {
            branch_list = branch_list,
            dates = dates,
            regions = regions,
            products = products,
            promos = promos,
            services = services,
          };
          return ResponseHelper.OkResponse(response);
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, "Error retrieving setup content");
          return ResponseHelper.ErrorResponse(ex.Message);
        }
        
    }
  }

}
