/*
 * Writes a support ticket model into a caller-supplied Couchbase Lite document and returns it,
 * with identifiers, status fields and dates stored as strings and the category and comment lists
 * stored as arrays. Saving is left to the caller.
 */
using System.Collections.Generic;
using Couchbase.Lite;
using GalvoLin.Modules;
using Couchbase.Lite.Query;
public static class TicketModelExtensions
{
    public static MutableDocument ToDocument(this GalvoLin.Models.Core.TicketModel.TicketModel instance, MutableDocument d)
        {
            d.SetString("id", instance.Id);
            d.SetString("employee_id", instance.EmployeeId);
            d.SetString("employee_name", instance.EmployeeName);
            d.SetString("store_id", instance.StoreId);
            d.SetString("pos_id", instance.PosId);
            d.SetString("company_id", instance.CompanyId);
            d.SetString("store_name", instance.StoreName);
            d.SetString("date", instance.Date);
            d.SetString("request_type", instance.RequestType);
            d.SetString("urgency_level", instance.UrgencyLevel);
            d.SetString("item_name", instance.ItemName);
            // A null CatList or Comments is replaced by a new empty List, so ToMutableArray always
            // gets a sequence and both array keys are set even when the ticket has no categories
            // or comments. This is the same fallback approach the invoice and customer mappings
            // take with Enumerable.Empty.
            d.SetArray("cat_list", (instance.CatList ?? new List<GalvoLin.Models.Core.TicketModel.CatList>()).ToMutableArray());
            d.SetString("status", instance.Status);
            d.SetArray("comments", (instance.Comments ?? new List<GalvoLin.Models.Core.TicketModel.Comment>()).ToMutableArray());
            d.SetString("seen_status", instance.SeenStatus);
            d.SetString("update_associate", instance.UpdateAssociate);
            d.SetString("updated_status_associate", instance.UpdatedStatusAssociate);
            d.SetString("updated_date", instance.UpdatedDate);
            d.SetString("type", instance.Type);
            d.SetString("hq_status", instance.HqStatus);
        return d;
    }
}
