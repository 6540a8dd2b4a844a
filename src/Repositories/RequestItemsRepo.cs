/*
 * Creates, lists and edits request tickets, stored as documents with the id "ticket_" plus a
 * generated code. GetTickets filters by date range and status, and optionally by store and request
 * type. Insert builds a new ticket and takes the requesting employee's id and name from
 * EmployeeRepo. Update, SeenComments and SaveComment each load the ticket, deserialise it into
 * TicketModel through JSON, change fields, and save the model back onto a mutable copy of the
 * stored document. SeenStatus works as a read flag: SeenComments sets it to "seen", while Insert,
 * Update and SaveComment set it back to "not_seen".
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Models.Core.TicketModel;
using GalvoLin.Modules;

namespace GalvoLin.Repositories
{
    public class RequestItemsRepo
{
    private readonly Collection _collection;
    private readonly EmployeeRepo _employeeRepo;

    public RequestItemsRepo(LanlenorDbService.Modules.DatabaseModule databaseModule, EmployeeRepo employeeRepo)
    {
        // EmployeeRepo is kept so that Insert can look up the requesting employee's id and name.
        var database = databaseModule.GetDatabase();
        _collection = database.GetDefaultCollection();
        _employeeRepo = employeeRepo;
    }

public List<TicketModel> GetTickets(
    string status, string startDate, string endDate,
    string requestType, string storeType, string storeId)
{
    string DATABASE_NAME = AppConstants.DATABASE_NAME;
    var resultList = new List<Dictionary<string, object>>();
    
    // Only the exact value "single_store" adds the store clause and binds storeId; any other
    // storeType lists tickets from every store.
    string storeFilter = storeType == "single_store" ? "AND t.store_id = $storeId" : "";

    // One Parameters instance serves both queries; SetString adds to that same instance, so the
    // calls below do not need to reassign it.
    var parameters = new Parameters()
        .SetString("startDate", startDate)
        .SetString("endDate", endDate)
        .SetString("status", status);
    if (storeType == "single_store")
    {
        parameters.SetString("storeId", storeId);
    }
    
    // Query based on request_type
    if (requestType == "All")
    {
        // requestType "All" drops the request_type condition; for example, status "Open" with
        // storeType "single_store" returns that store's Open tickets of every request type, newest
        // date first.
        var querySql = $@"
                    SELECT t.* FROM {DATABASE_NAME} t
                      WHERE t.date BETWEEN $startDate AND $endDate 
                      AND t.status = $status 
                      {storeFilter}
                      AND t.type = 'ticket'
                      ORDER BY t.date DESC
                ";

        using (var query = _collection.CreateQuery(querySql))
        {
            query.Parameters = parameters;
            var result = query.Execute();
            resultList = result.Select(result => result.ToDictionary()).ToList();
        }
    }
    else
    {
        var querySql = $@"
                    SELECT t.* FROM {DATABASE_NAME} t
                      WHERE t.date BETWEEN $startDate AND $endDate 
                      AND t.status = $status 
                      AND t.request_type = $requestType 
                      {storeFilter}
                      AND t.type = 'ticket'
                      ORDER BY t.date DESC
                ";

        using (var query = _collection.CreateQuery(querySql))
        {
            query.Parameters = parameters.SetString("requestType", requestType);
            var result = query.Execute();
            resultList = result.Select(result => result.ToDictionary()).ToList();
        }
    }
    
    // Map to TicketModel
    List<TicketModel> tickets = new List<TicketModel>();
    
    // Rows hold each document under the alias "t"; rows that lack it, or that deserialise to null,
    // are skipped.
    foreach (var item in resultList)
    {
        if (item.TryGetValue("t", out var tResult) && tResult != null)
        {
            var json = JsonConvert.SerializeObject(tResult);
            var ticket = JsonConvert.DeserializeObject<TicketModel>(json);

            if (ticket != null)
            {
                tickets.Add(ticket);
            }
        }
    }
    
    return tickets;
}
    
       public string Insert(List<CatList> catList, string requestType, string urgencyLevel, string description, string status, string hqStatus, string itemName, string employeeId, string branchId, string branchName)
       {
           var commentList = new List<Comment>();
    
           // add branch id
           var uniqueCode = UtilityHelpers.GenerateUniqueID(branchId);
    
           // add comment for the request
           if (description != "")
           {
               // Only an exactly empty description skips the opening comment; when added, the
               // comment records the branch as its StoreId.
               var comment = new Comment
               {
                   Date = UtilityHelpers.GetDateToday(),
                   Message = description,
                   StoreId = branchId, 
               };
        
               commentList.Add(comment);
           }
    
           // If the employee document is missing, GetSngleEmployee returns an empty model, so the
           // ticket takes that model's default id and name instead of failing.
           var emp = _employeeRepo.GetSngleEmployee(employeeId);
    
           // A new ticket starts as not_seen with empty update fields, and Date and UpdatedDate
           // both take today's date.
           var request = new TicketModel
           {
               Id = uniqueCode,
               Comments = commentList,
               EmployeeId = emp.employee_id,
               EmployeeName = emp.employee_name,
               StoreId = branchId,
               StoreName = branchName,
               Date = UtilityHelpers.GetDateToday(),
               RequestType = requestType,
               UrgencyLevel = urgencyLevel,
               ItemName = itemName,
               CatList = catList,
               Status = status,
               HqStatus = hqStatus,
               SeenStatus = "not_seen",
               UpdateAssociate = "",
               UpdatedStatusAssociate = "",
               UpdatedDate = UtilityHelpers.GetDateToday(),
               Type = "ticket"
           };

           var  customId = "ticket_" + request.Id;
           var mutableDoc = new MutableDocument(customId);

           // add values to the document
           var updatedDoc = request.ToDocument(mutableDoc);

           _collection.Save(updatedDoc);

           // The generated code is returned, not the full document id; Update, SeenComments,
           // SaveComment and SingleComment take this code and add the "ticket_" prefix themselves.
           return uniqueCode;
       }
       
       
     /// <summary>
     /// Returns false when the ticket document is missing or cannot be read as a TicketModel;
     /// otherwise it overwrites the editable fields and records employeeId as UpdateAssociate.
     /// </summary>
     public bool Update(List<CatList> catList, string id, string requestType, string urgencyLevel, string status, string itemName, string employeeId)
     {
         var customId = "ticket_" + id;
         var doc = _collection.GetDocument(customId);

         if (doc == null)
         {
             return false;
         }

         var dict = doc.ToDictionary();
         var json = JsonConvert.SerializeObject(dict);
         var item = JsonConvert.DeserializeObject<TicketModel>(json);

         if (item != null)
         {
             item.RequestType = requestType;
             item.UrgencyLevel = urgencyLevel;
             item.SeenStatus = "not_seen";
             item.UpdatedDate = UtilityHelpers.GetDateToday();
             item.ItemName = itemName;
             item.CatList = catList;
             item.UpdateAssociate = employeeId;

             var updated = true;
             // Status becomes Received only when the list is non-empty and no entry has Status
             // "Ordered". Entries with statuses Received and Cancelled give Received, a single
             // Ordered entry leaves the stored status unchanged, and an empty list never changes
             // it.
             if (catList.Count > 0)
             {
                 foreach (var v in catList)
                 {
                     if (v.Status == "Ordered")
                     {
                         updated = false;
                         break;
                     }
                 }

                 if (updated)
                 {
                     item.Status = "Received";
                 }
             }

             // The edited model is written onto a mutable copy of the stored document and saved
             // under the same id.
             var mutableDoc = doc.ToMutable();

             // add values to the document
             var updatedDoc = item.ToDocument(mutableDoc);

             _collection.Save(updatedDoc);
             return true;
         }

         return false;
     }

      public bool SeenComments(string id)
           {
               var customId = "ticket_" + id;
               var doc = _collection.GetDocument(customId);

               if (doc == null)
               {
                   return false;
               }

               var dict = doc.ToDictionary();
               var json = JsonConvert.SerializeObject(dict);
               var item = JsonConvert.DeserializeObject<TicketModel>(json);

               if (item != null)
               {
                   // Marks the ticket's comments as read; SaveComment and Update set the flag back
                   // to not_seen.
                   item.SeenStatus = "seen";;
    
                   var mutableDoc = doc.ToMutable();
    
                   // add values to the document
                   var updatedDoc = item.ToDocument(mutableDoc);
    
                   _collection.Save(updatedDoc);
                   return true;
               }

               return false;
           }

     public bool SaveComment(string id, string description, string storeId)
     {
         var customId = "ticket_" + id;
         var doc = _collection.GetDocument(customId);

         if (doc == null)
         {
             return false;
         }

         var dict = doc.ToDictionary();
         var json = JsonConvert.SerializeObject(dict);
         var item = JsonConvert.DeserializeObject<TicketModel>(json);

         if (item != null)
         {
             var comment = new Comment
             {
                 Message = description,
                 Date = UtilityHelpers.GetDateToday(),
                 StoreId = storeId
             };
             // A ticket whose Comments is null gets a new list holding just this comment.
             if (item.Comments != null)
             {
                 item.Comments.Add(comment);
             }
             else
             {
                 List<Comment> comments = new List<Comment>();
                 comments.Add(comment);
                 item.Comments = comments;
             }

             // A new comment marks the ticket unseen again and moves UpdatedDate to today.
             item.SeenStatus = "not_seen";
             item.UpdatedDate = UtilityHelpers.GetDateToday();

             var mutableDoc = doc.ToMutable();

             // add values to the document
             var updatedDoc = item.ToDocument(mutableDoc);

             _collection.Save(updatedDoc);
             return true;
         }

         return false;
     }


     // single comment
     public TicketModel? SingleComment(string id)
     {
         // Returns the whole ticket, comments included, or null when no document has this id.
         var customId = "ticket_" + id;
         var doc = _collection.GetDocument(customId);

         if (doc == null)
         {
             return null;
         }

         var dict = doc.ToDictionary();
         var json = JsonConvert.SerializeObject(dict);
         var item = JsonConvert.DeserializeObject<TicketModel>(json);

         return item;
     }

    }
}
