using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using Microsoft.AspNetCore.Http;
using GalvoLin.Modules;
using GalvoLin.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using GalvoLin.Models.Core.HealthSafetyModel;

namespace GalvoLin.Repositories
{
    public class HealthSafetySurveyRepo
    {
        private readonly Collection _collection;
        private readonly SharedResourcesRepo _shareResourceRepo;
        private readonly EmployeeRepo _employeeRepo;


        public HealthSafetySurveyRepo(LanlenorDbService.Modules.DatabaseModule databaseModule, SharedResourcesRepo shareResourceRepo, EmployeeRepo employeeRepo)
        {
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
            _shareResourceRepo = shareResourceRepo;
            _employeeRepo = employeeRepo;
        }

public int CountSafetySurvey(string startDate, string endDate)
{
    var DATABASE_NAME = AppConstants.DATABASE_NAME;
    // startDate and endDate are bound as strings, so BETWEEN compares created_date as text, both
    // ends inclusive; the bounds must use the same format as the stored dates.
    var querySql = $@"
                SELECT COUNT(m.id) AS total_count
                FROM {DATABASE_NAME} m
		        WHERE m.type = 'health_safety' 
                AND m.created_date BETWEEN $startDate AND $endDate
            
            ";

    using (var query = _collection.CreateQuery(querySql))
    {
        query.Parameters = new Parameters()
            .SetString("startDate", startDate)
            .SetString("endDate", endDate);

        // The aggregate returns a single row; if no row comes back, the fallback "0" gives a count
        // of 0.
        var result = query.Execute();

        // Get the result count from the first row
        int count = Convert.ToInt32(result.FirstOrDefault()?["total_count"]?.ToString() ?? "0");
        return count;
    }
}
public List<HealthSafetyModel> HealthSafetySurveys(string startDate, string endDate, int pageLimit, int offset)
{
    var DATABASE_NAME = AppConstants.DATABASE_NAME;

    // pageLimit and offset are written into the SQL text rather than bound; with pageLimit 10 and
    // offset 20 the query skips the 20 newest matches and returns the next 10, newest first.
    var querySql = $@"
                SELECT m.*
                    FROM {DATABASE_NAME} m
		            WHERE m.type = 'health_safety' 
                    AND m.created_date BETWEEN $startDate AND $endDate 
                    ORDER BY m.created_date DESC
                    LIMIT {pageLimit} OFFSET {offset}";

    using (var query = _collection.CreateQuery(querySql))
    {
        query.Parameters = new Parameters()
            .SetString("startDate", startDate)
            .SetString("endDate", endDate);

        var result = query.Execute();
        var resultList = result.Select(result => result.ToDictionary()).ToList();
        var finalResult = new List<HealthSafetyModel>();

        // Loop over each result and convert to HealthSafetyModel
        foreach (var item in resultList)
        {
            // Rows from m.* hold the document under the alias "m"; rows that lack it, or that
            // deserialise to null, are skipped.
            if (item.TryGetValue("m", out var mResult) && mResult != null)
            {
                var json = JsonConvert.SerializeObject(mResult);
                var survey = JsonConvert.DeserializeObject<HealthSafetyModel>(json);

                if (survey != null)
                {
                    finalResult.Add(survey); // Add the deserialized object to the list
                }
            }
        }

        return finalResult; // Return the list of HealthSafetyModel objects
    }
}


        // save health and safety

      public bool Create(HealthSafetyModel survey)
      {
          // A fresh MutableDocument under this id; the method returns true whenever Save does not
          // throw.
          var customId = "health_safety_" + survey.Id;
          var mutableDoc = new MutableDocument(customId);

          // add values to the document
          var updatedDoc = survey.ToDocument(mutableDoc);

          _collection.Save(updatedDoc);

          return true;
      }
// Get Single Survey
public HealthSafetyModel? GetSingleSurvey(string id)
{
    var customId = "health_safety_" + id;
    var doc = _collection.GetDocument(customId);

    if (doc == null)
    {
        return null; // return default if not found
    }

    var dict = doc.ToDictionary();
    var json = JsonConvert.SerializeObject(dict);
    // The stored dictionary is round-tripped through JSON so HealthSafetyModel is filled by its
    // property mapping.
    var item = JsonConvert.DeserializeObject<HealthSafetyModel>(json);

    return item ?? null; // return default if deserialization fails
}


      public bool Update(HealthSafetyModel survey)
      {
        var customId = "health_safety_" + survey.Id;
        var doc = _collection.GetDocument(customId);

        if (doc == null)
        {
            return false;
        }

        var mutableDoc = doc.ToMutable();

        // add values to the document
        var updatedDoc = survey.ToDocument(mutableDoc);

        _collection.Save(updatedDoc);
        return true;
      }
    }
}
