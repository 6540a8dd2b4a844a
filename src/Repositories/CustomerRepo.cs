/*
 * Reads and updates customer records in the default collection, each stored under "customer_" plus
 * the customer id. Reads turn the document into a dictionary and round-trip it through JSON into
 * the model. Writes copy an existing document into a mutable one and save it, so they never create
 * a new record. Store credit adjustments read the profile, recompute the credit and write it back
 * through the same update path.
 */
using System.Text.Json;
using Couchbase.Lite;
using Newtonsoft.Json;
using LanlenorDbService.Modules;
using GalvoLin.Models;
using GalvoLin.Models.Core.CustomerModel;
using GalvoLin.Modules;

namespace GalvoLin.Repositories;

public class CustomerRepo
{
    private readonly Collection _collection;
    
    public CustomerRepo(DatabaseModule databaseModule)
    {
        Database database = databaseModule.GetDatabase();
        _collection = database.GetDefaultCollection();
    }

    public bool CalculateNeedles(string type, string cusId, double usedNeedle, double totalNeedle )
    {
        CustomerModel cust = GetCustomerProfile(cusId);
        if(cust == null) {
            return false;
        }
        var existingStoreCredit = cust.CustStoreCredit ?? 0;
        // A missing credit counts as zero. For example, with credit 10, used 2 and total 5, "add"
        // gives 10 - 2 + 5 = 13 and "sub" gives 10 + 2 - 5 = 7. Any other type leaves the credit
        // unchanged but still saves it.
        if(type=="add") {
            existingStoreCredit = UtilityHelpers.RoundOffAmount(existingStoreCredit - usedNeedle +totalNeedle);
        }else if(type=="sub") {
            existingStoreCredit = UtilityHelpers.RoundOffAmount(existingStoreCredit + usedNeedle - totalNeedle); 
        }
        cust.CustStoreCredit = existingStoreCredit;
        bool isUpdated = UpdateCustomer(cust);
        return isUpdated;
    }
    public bool UpdateCustomer (CustomerModel customer)
    {
          
        var documentId = "customer_" + customer.CustomerId;
        var existing = _collection.GetDocument(documentId);
        // A customer with no stored document makes the update report false instead of creating
        // one.
        if(existing == null) {
            return false;
        }
        var updated = existing.ToMutable();
        var customerDoc = CustomerModelExtensions.ToDocument(customer, updated);
        _collection.Save(customerDoc);
        return true;
    }
    
    public CustomerModel? GetCustomerProfile(string? customerId)
    {
        var documentId = "customer_" + customerId;
        var document = _collection.GetDocument(documentId);
        if (document == null)
        {
            return null;
        }
        var dict = document.ToDictionary();
        var customerJsonString = JsonConvert.SerializeObject(dict);
        return JsonConvert.DeserializeObject<CustomerModel>(customerJsonString);
    }
    
    public double NeedlePoints(string customerId)
    {
        var customerProfile = GetCustomerProfile(customerId);
        if (customerProfile == null)
        {
            // An unknown customer reports zero points rather than null.
            return 0;
        }
        var storeCredit = customerProfile.CustStoreCredit ?? 0;
        return UtilityHelpers.RoundOffAmount(storeCredit);
    }
}
