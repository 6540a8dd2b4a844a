/*
 * Runs the laundry back-room workflow against one Couchbase Lite collection: it lists the week's
 * orders, loads the detail of a single order, and moves invoice services between the statuses
 * rack, pending, ready and cancel. Each status change follows the same steps. The stored invoice
 * document is read, either as a mutable document or as an InvoiceModel from TransactionRepo. The
 * matching entries in invoice_services are changed, a history entry for each item is added to
 * invoice_process, and the whole document is saved back under the id "invoice_" plus the invoice
 * id. Query results are turned into models by serializing them to JSON and deserializing that
 * JSON, and BackroomHelpers does the grouping and extraction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.JavaScript;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using Serilog;
using LanlenorDbService.Modules;
using GalvoLin.Helpers;
using GalvoLin.Models;
using GalvoLin.Models.Core.CustomerModel;
using GalvoLin.Models.Core.EmployeeModel;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Modules;
using Document = Couchbase.Lite.Document;

namespace GalvoLin.Repositories;

public class BackroomRepo
{
    /// <summary>
    /// Holds invoice, service and employee documents alike; queries tell them apart by their type
    /// field, and direct lookups by the "invoice_" or "employee_" id prefix.
    /// </summary>
    private readonly Collection _collection;
    /// <summary>
    /// Used only to load an invoice as an InvoiceModel before BarcodeOrderEmployee and
    /// SavePrepOrder edit it in memory.
    /// </summary>
    private readonly TransactionRepo _transactionRepo;

    public BackroomRepo(DatabaseModule databaseModule,
        TransactionRepo transactionRepo)
    {
        // Every method here reads from and writes to the database's default collection.
        var database = databaseModule.GetDatabase();
        _collection = database.GetDefaultCollection();
        _transactionRepo = transactionRepo;
    }

    // Function to Get invoices of the weeks from Laudry Board Page

    public List<BkrWeekOrdersModel> GetOrdersOfTheWeek(string weekDate, string branchId, string status)
    {
        var databaseName = AppConstants.DATABASE_NAME;
        // The SQL filter uses the wide window from GetFirstDayOfLastMonth to
        // GetLastDayOfNextMonth, while weekDates is passed on so that ProcessOrdersOfWeek can
        // narrow the result to the week.
        var weekDates = DateHelpers.FetchTheWeekDates(weekDate);
        var firstLastMonthDate = DateHelpers.GetFirstDayOfLastMonth(weekDate);
        var lastNextMonthDate = DateHelpers.GetLastDayOfNextMonth(weekDate);

        // An invoice matches when any of its services has the requested working_status. When
        // status is 'dryCleaning', a service whose service_id is '12' also matches, whatever its
        // own status. The invoice must also have a due date in the window, belong to the branch
        // and have type 'invoice'.
        using var query = _collection.CreateQuery(
            $@"
                SELECT * 
                FROM {databaseName} invoice 
                    WHERE ANY ins IN invoice.invoice_services SATISFIES ins.working_status = $status
                        OR ($status = 'dryCleaning' AND ins.service_id = '12') END 
                    AND invoice.due_date BETWEEN $firstDate AND $lastDate 
                    AND invoice.store_id = $branchId 
                    AND invoice.type = 'invoice'
            ");
        // The dates are bound as strings, so BETWEEN compares them as text; this gives date order
        // only if due_date and the helper dates share the same sortable format.
        query.Parameters = new Parameters()
            .SetString("status", status)
            .SetString("firstDate", firstLastMonthDate)
            .SetString("lastDate", lastNextMonthDate)
            .SetString("branchId", branchId);
        var results = query.Execute();
        // With SELECT * and the alias invoice, each result row holds the whole document under the
        // key "invoice".
        var resultsList = results
            .Select(result => result.ToDictionary())
            .ToList();
        var invoices = new List<InvoiceModel>();
        foreach (var dict in resultsList)
        {
            if (dict.TryGetValue("invoice", out var invoiceObj) && invoiceObj != null)
            {
                // The row dictionary goes through JSON so that Newtonsoft maps its snake_case keys
                // onto InvoiceModel; a row without an "invoice" entry, or one that deserializes to
                // null, is left out.
                var invoiceJson = JsonConvert.SerializeObject(invoiceObj);
                var invoice = JsonConvert.DeserializeObject<InvoiceModel>(invoiceJson);

                if (invoice != null)
                {
                    invoices.Add(invoice);
                }
            }
        }

        // Grouping by the dates of the week and any further status filtering are left to the
        // helper; this method only supplies the candidate invoices.
        var weekOrders = BackroomHelpers.ProcessOrdersOfWeek(invoices, weekDates, status);
        return weekOrders;
    }

    /// <summary>
    /// Returns the order detail built by ExtractInvoiceService from the joined rows for one
    /// invoice. workingStatus and reqType are passed through unchanged to decide which services it
    /// includes.
    /// </summary>
    public BkrOrderModel GetSingleOrderDetails(string invoiceId, string reqType, string workingStatus)
    {
        var databaseName = AppConstants.DATABASE_NAME;

        // The LEFT JOIN produces one row for each service document referenced by any of the
        // invoice's services. Each row has the invoice fields flattened by invoice.*, plus that
        // service's picture as image and its id as service_id.
        using var query = _collection.CreateQuery(
            $@"
                SELECT invoice.*, service.picture AS image, service.id AS service_id
                FROM {databaseName} invoice 
                LEFT JOIN {databaseName} AS service ON service.type = 'service'
                AND ANY v IN invoice.invoice_services SATISFIES v.service_id = service.id END
                WHERE invoice.id = $invoiceId
                AND invoice.type = 'invoice'
            ");
        query.Parameters = new Parameters().SetString("invoiceId", invoiceId);
        var results = query.Execute();
        var resultsList = results
            .Select(result => result.ToDictionary())
            .ToList();

        var invoiceData = BackroomHelpers.ExtractInvoiceService(resultsList, workingStatus, reqType);
        return invoiceData;
    }

    /// <summary>
    /// Assigns the selected services to an employee and marks them pending. It returns false only
    /// when the invoice document does not exist. selectedServiceName, selectedServiceQty and
    /// selectedOrderBills are read by the position of each entry in selectedItems, so each must
    /// have at least as many entries or the indexing throws.
    /// </summary>
    public bool setOrderToEmployee(string invoiceId, string employeeId, List<string> selectedItems,
        List<string> selectedServiceName, List<int> selectedServiceQty, List<double> selectedOrderBills, string branchId)
    {
        // Documents are stored under the prefixed id, so the bare invoice id must not already
        // carry the "invoice_" prefix.
        var docId = $"invoice_{invoiceId}";
        var document = _collection.GetDocument(docId);
        if (document == null)
        {
            return false;
        }

        var mutableDoc = document.ToMutable();
        // A document missing either array starts with an empty one, so the save below creates the
        // field.
        var invoiceProcess = mutableDoc.GetArray("invoice_process")?.ToMutable() ?? new MutableArrayObject();
        var invoiceServices = mutableDoc.GetArray("invoice_services")?.ToMutable() ?? new MutableArrayObject();
        
        // Every service is scanned for every selected item. An item id that matches no service
        // changes nothing here, but it still gets a process entry in the next loop.
        foreach (var itemId in selectedItems)
        {
            for (var i = 0; i < invoiceServices.Count; i++)
            {
                var service = invoiceServices.GetDictionary(i)?.ToMutable();
                // Services are matched on their own "id" field, not on service_id, so one selected
                // id targets a single line of the invoice.
                if (service == null || service.GetString("id") != itemId) continue;

                service.SetString("working_employee", employeeId);
                // Start time and date use the machine's local clock, formatted as HH:mm and
                // yyyy-MM-dd, for example 14:05 and 2024-03-09.
                service.SetString("start_time", DateTime.Now.ToString("HH:mm"));
                service.SetString("start_date", DateTime.Now.ToString("yyyy-MM-dd"));
                service.SetString("working_status", "pending");
                invoiceServices.SetDictionary(i, service);
            }

            // Putting the array back after each pass leaves the same final document as setting it
            // once, because the array object is shared.
            mutableDoc.SetArray("invoice_services", invoiceServices);
        }
        
        // The history entries line up with selectedItems by position. With items [A, B], names
        // [Shirt, Coat], quantities [2, 1] and bills [4.5, 9.0], the method appends A/Shirt/2/4.5
        // and then B/Coat/1/9.0, both pending.
        var processIndex = 0;
        foreach (var itemId in selectedItems)
        {
            var process = new MutableDictionaryObject();
            process.SetString("date", DateTime.Now.ToString("yyyy-MM-dd"));
            process.SetString("time", DateTime.Now.ToString("HH:mm"));
            process.SetString("branch_id", branchId);
            process.SetString("employee_id", employeeId);
            process.SetString("invoice_id", invoiceId);
            process.SetString("item_id", itemId);
            process.SetString("item_name", selectedServiceName[processIndex]);
            process.SetInt("qty", selectedServiceQty[processIndex]);
            process.SetDouble("total_bill", selectedOrderBills[processIndex]);
            process.SetString("status", "pending");
            invoiceProcess.AddDictionary(process);
            processIndex++;
        }

        mutableDoc.SetArray("invoice_process", invoiceProcess);

        // All service and history changes reach storage in this single save; nothing is written
        // before it.
        _collection.Save(mutableDoc);
        return true;
    }

    /// <summary>
    /// Same flow and list rules as setOrderToEmployee, but the matched services are marked ready
    /// with a completion time. Their working_employee and start fields stay as they were.
    /// </summary>
    public bool setOrderToComplete(string invoiceId, string employeeId, List<string> selectedItems,
        List<string> selectedServiceName, List<int> selectedServiceQty, List<double> selectedOrderBills, string branchId)
    {
        var docId = $"invoice_{invoiceId}";
        var document = _collection.GetDocument(docId);
        if (document == null)
        {
            return false;
        }
        var mutableDoc = document.ToMutable();
        var invoiceProcess = mutableDoc.GetArray("invoice_process")?.ToMutable() ?? new MutableArrayObject();
        var invoiceServices = mutableDoc.GetArray("invoice_services")?.ToMutable() ?? new MutableArrayObject();
        
        foreach (var itemId in selectedItems)
        {
            for (var i = 0; i < invoiceServices.Count; i++)
            {
                var service = invoiceServices.GetDictionary(i)?.ToMutable();
                if (service == null || service.GetString("id") != itemId) continue;
                service.SetString("completed_time", DateTime.Now.ToString("HH:mm"));
                service.SetString("completed_date", DateTime.Now.ToString("yyyy-MM-dd"));
                service.SetString("working_status", "ready");
                invoiceServices.SetDictionary(i, service);
            }

            mutableDoc.SetArray("invoice_services", invoiceServices);
        }
        
        // The employee passed in is recorded only in the history entries, not on the services.
        var processIndex = 0;
        foreach (var itemId in selectedItems)
        {
            var status = new MutableDictionaryObject();
            status.SetString("date", DateTime.Now.ToString("yyyy-MM-dd"));
            status.SetString("time", DateTime.Now.ToString("HH:mm"));
            status.SetString("branch_id", branchId);
            status.SetString("employee_id", employeeId);
            status.SetString("invoice_id", invoiceId);
            status.SetString("item_id", itemId);
            status.SetString("item_name", selectedServiceName[processIndex]);
            status.SetInt("qty", selectedServiceQty[processIndex]);
            status.SetDouble("total_bill", selectedOrderBills[processIndex]);
            status.SetString("status", "ready");
            invoiceProcess.AddDictionary(status);
            processIndex++;
        }

        mutableDoc.SetArray("invoice_process", invoiceProcess);
        
        _collection.Save(mutableDoc);
        return true;
    }

    /// <summary>
    /// Same flow and list rules as setOrderToEmployee, but the matched services are marked cancel,
    /// and the history entries get the status cancel.
    /// </summary>
    public bool setOrderToCancel(string invoiceId, string employeeId, List<string> selectedItems,
        List<string> selectedServiceName, List<int> selectedServiceQty, List<double> selectedOrderBills, string branchId)
    {
        var docId = $"invoice_{invoiceId}";
        var document = _collection.GetDocument(docId);
        if (document == null)
        {
            return false;
        }
        var mutableDoc = document.ToMutable();
        var invoiceProcess = mutableDoc.GetArray("invoice_process")?.ToMutable() ?? new MutableArrayObject();
        var invoiceServices = mutableDoc.GetArray("invoice_services")?.ToMutable() ?? new MutableArrayObject();
        
        foreach (var itemId in selectedItems)
        {
            for (var i = 0; i < invoiceServices.Count; i++)
            {
                var service = invoiceServices.GetDictionary(i)?.ToMutable();
                if (service == null || service.GetString("id") != itemId) continue;
                // Start and completion fields are set to empty strings rather than removed, so the
                // keys stay in the document.
                service.SetString("completed_time", "");
                service.SetString("completed_date", "");
                // The cancelling employee is stored as working_employee on the service, replacing
                // whoever was working on it.
                service.SetString("working_employee", employeeId);
                service.SetString("start_time", "");
                service.SetString("start_date", "");
                service.SetString("working_status", "cancel");
                invoiceServices.SetDictionary(i, service);
            }

            mutableDoc.SetArray("invoice_services", invoiceServices);
        }
        
        var processIndex = 0;
        foreach (var itemId in selectedItems)
        {
            var status = new MutableDictionaryObject();
            status.SetString("date", DateTime.Now.ToString("yyyy-MM-dd"));
            status.SetString("time", DateTime.Now.ToString("HH:mm"));
            status.SetString("branch_id", branchId);
            status.SetString("employee_id", employeeId);
            status.SetString("invoice_id", invoiceId);
            status.SetString("item_id", itemId);
            status.SetString("item_name", selectedServiceName[processIndex]);
            status.SetInt("qty", selectedServiceQty[processIndex]);
            status.SetDouble("total_bill", selectedOrderBills[processIndex]);
            status.SetString("status", "cancel");
            invoiceProcess.AddDictionary(status);
            processIndex++;
        }

        mutableDoc.SetArray("invoice_process", invoiceProcess);

        _collection.Save(mutableDoc);
        return true;
    }

    /// <summary>
    /// Builds one row for each invoice service, pairing its start and completion times with the
    /// names of its working employee. It returns an empty list when the invoice document is missing
    /// or cannot be deserialized.
    /// </summary>
    public List<BkrEmployeeWorkedOnModel> GetEmployeeWorkedOrder(string invoiceId)
    {
        var docId = $"invoice_{invoiceId}";
        var document = _collection.GetDocument(docId);
        if (document == null)
        {
            return new List<BkrEmployeeWorkedOnModel>();
        }

        // The stored document is converted to a dictionary and sent through JSON so that it
        // deserializes into InvoiceModel.
        var docDict = document.ToDictionary();
        var docJson = JsonConvert.SerializeObject(docDict);
        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(docJson);

        if (invoice != null)
        {
            var empWorkOrder = new List<BkrEmployeeWorkedOnModel>();
            var invoiceServices = invoice.InvoiceServices ?? new List<InvoiceService>();
            foreach (var service in invoiceServices)
            {
                // docId and document are reused for each service's employee lookup, so they no
                // longer refer to the invoice after this point.
                docId = $"employee_{service.WorkingEmployee}";
                document = _collection.GetDocument(docId);
                if (document == null) continue;
                var empDocDict = document.ToDictionary();
                var empDocJson = JsonConvert.SerializeObject(empDocDict);
                // The employee names come from the working employee's document; a service with no
                // such document gets no row.
                var employee = JsonConvert.DeserializeObject<GalvoLin.Models.Core.EmployeeModel.EmployeeModel>(empDocJson);

                // Service fields come from the invoice. The name fields use ?. so that a null
                // deserialization result leaves them null instead of throwing.
                var workorders = new BkrEmployeeWorkedOnModel
                {
                    ServiceName = service.ServiceName,
                    EmployeeId = service.WorkingEmployee,
                    EmployeeFirstName = employee?.EmployeeFirstname,
                    EmployeeName = employee?.EmployeeName,
                    StartDate = service.StartDate,
                    StartTime = service.StartTime,
                    CompletedDate = service.CompletedDate,
                    CompletedTime = service.CompletedTime

                };
                empWorkOrder.Add(workorders);
            }

            return empWorkOrder;
        }

        return new List<BkrEmployeeWorkedOnModel>();
    }

    /// <summary>
    /// Applies a scanned barcode action (rack, pending or ready) to a whole invoice or to one item,
    /// and returns a status message. Any other combination returns "failed". An invoice barcode
    /// touches every service that is not checked OUT and not already ready. An item barcode touches
    /// only the service whose Id equals the scanned id.
    /// </summary>
    public string BarcodeOrderEmployee(string id, string empId, string actionType, string invType, string branchId)
    {
        const string statusRack = "rack";
        const string statusPending = "pending";
        const string statusReady = "ready";

        // time/date and processTime/processDate come from separate clock reads, so across a minute
        // or day boundary they can differ by one step.
        var time = DateTime.Now.ToString("HH:mm");
        var date = DateTime.Now.ToString("yyyy-MM-dd");

        var employeeId = empId;
        var processTime = DateTime.Now.ToString("HH:mm");
        var processDate = DateTime.Now.ToString("yyyy-MM-dd");

        // invType chooses between whole-invoice handling and single-item handling; the actionType
        // branches inside each differ only in the service fields they set.
        if (invType == "invoice")
        {
            if (actionType == statusRack)
            {
                // A missing invoice becomes an empty model, so its service loop does nothing; the
                // document lookup below then decides whether the result is "failed".
                var editInvoice = _transactionRepo.GetSingleInvoice(id) ?? new InvoiceModel();
                var invoiceServices = editInvoice.InvoiceServices ?? new List<InvoiceService>();
                foreach (var service in invoiceServices)
                {
                    // Services already checked OUT are never changed by a barcode scan.
                    if (service.CheckStatus == "OUT") continue;
                    // A ready service is skipped, so a rack scan never moves finished work back.
                    if (service.WorkingStatus != statusReady)
                    {
                        service.WorkingStatus = statusRack;
                        var invProcess = new InvoiceProcess
                        {
                            Date = date,
                            Time = time,
                            BranchId = branchId,
                            EmployeeId = employeeId,
                            InvoiceId = id,
                            ItemId = service.ServiceId,
                            TotalBill = service.TotalBill,
                            ItemName = service.ServiceName,
                            Qty = service.Qty,
                            Status = statusRack
                        };
                        // A history entry is recorded only when the model already has a process
                        // list; with a null list the status change is still saved, but no entry is
                        // added.
                        editInvoice.InvoiceProcess?.Add(invProcess);
                    }
                }

                // The document is looked up by the loaded model's Id, not by the scanned id.
                var docId = $"invoice_{editInvoice.Id}";
                var document = _collection.GetDocument(docId);
                if (document == null)
                {
                    return "failed";
                }

                var mutableDoc = document.ToMutable();
                var docToSave = editInvoice.ToDocument(mutableDoc);
                _collection.Save(docToSave);
                return "Invoice status updated to rack successfully";
            }

            if (actionType == statusPending)
            {
                var editInvoice = _transactionRepo.GetSingleInvoice(id) ?? new InvoiceModel();
                
                var invoiceServices = editInvoice.InvoiceServices ?? new List<InvoiceService>();
                foreach (var service in invoiceServices)
                {
                    if (service.CheckStatus == "OUT") continue;
                    if (service.WorkingStatus != statusReady)
                    {
                        // A pending scan also claims the service for the scanning employee and
                        // restarts its start time, even if one was already set.
                        service.WorkingStatus = statusPending;
                        service.WorkingEmployee = employeeId;
                        service.StartDate = date;
                        service.StartTime = time;
                        var invProcess = new InvoiceProcess
                        {
                            Date = date,
                            Time = time,
                            BranchId = branchId,
                            EmployeeId = employeeId,
                            InvoiceId = id,
                            ItemId = service.ServiceId,
                            TotalBill = service.TotalBill,
                            ItemName = service.ServiceName,
                            Qty = service.Qty,
                            Status = statusPending
                        };
                        editInvoice.InvoiceProcess?.Add(invProcess);
                    }
                }

                var docId = $"invoice_{editInvoice.Id}";
                var document = _collection.GetDocument(docId);
                if (document == null)
                {
                    return "failed";
                }

                var mutableDoc = document.ToMutable();
                var docToSave = editInvoice.ToDocument(mutableDoc);
                _collection.Save(docToSave);
                return "Invoice status updated to pending successfully";
            }

            // Past this check only a ready action remains, so the block that follows runs only for
            // ready.
            if (actionType != statusReady) return "failed";
            {
                var editInvoice = _transactionRepo.GetSingleInvoice(id) ?? new InvoiceModel();
                var invoiceServices = editInvoice.InvoiceServices ?? new List<InvoiceService>();
                foreach (var service in invoiceServices)
                {
                    if (service.CheckStatus == "OUT") continue;
                    if (service.WorkingStatus != statusReady)
                    {
                        service.WorkingStatus = statusReady;
                        service.WorkingEmployee = employeeId;
                        service.CompletedDate = processDate;
                        service.CompletedTime = processTime;
                        // A service finished without ever being started gets its completion time
                        // as its start time too. Only an empty-string start date is filled this
                        // way; a null one is left as it is.
                        if (service.StartDate == "")
                        {
                            service.StartDate = processDate;
                            service.StartTime = processTime;
                        }

                        var invProcess = new InvoiceProcess
                        {
                            Date = date,
                            Time = time,
                            BranchId = branchId,
                            EmployeeId = employeeId,
                            InvoiceId = id,
                            ItemId = service.ServiceId,
                            TotalBill = service.TotalBill,
                            ItemName = service.ServiceName,
                            Qty = service.Qty,
                            Status = statusReady
                        };
                        editInvoice.InvoiceProcess?.Add(invProcess);
                    }
                }

                var docId = $"invoice_{editInvoice.Id}";
                var document = _collection.GetDocument(docId);
                if (document == null)
                {
                    return "failed";
                }

                var mutableDoc = document.ToMutable();
                var docToSave = editInvoice.ToDocument(mutableDoc);
                _collection.Save(docToSave);
                return "Invoice status updated to ready successfully";
            }
        }

        // Any invType other than invoice or item ends here with "failed".
        if (invType != "item") return "failed";
        {
            // An item barcode starts with its 14-character invoice id, so the first 14 characters
            // load the invoice and go into each process entry's InvoiceId; a shorter id is used whole.
            var invoiceIdFromItem = id.Length >= 14 ? id.Substring(0, 14) : id;
            // Special Case When user want process selected due to print it
            if (id.Length == 16)
            {
                // A 16-character id, for example 14 invoice characters plus a 2-character suffix,
                // loads its invoice from the prefix and then acts only on the service whose Id is
                // the full 16 characters.
                if (actionType == statusRack)
                {
                    var editInvoice = _transactionRepo.GetSingleInvoice(invoiceIdFromItem) ?? new InvoiceModel();
                    var invoiceServices = editInvoice.InvoiceServices ?? new List<InvoiceService>();
                    foreach (var service in invoiceServices)
                    {
                        // One condition skips every service that is not the scanned one, is
                        // checked OUT, or is already ready; so scanning a ready item changes no
                        // service, yet the invoice is still saved.
                        if (service.Id != id || service.CheckStatus == "OUT" ||
                            service.WorkingStatus == statusReady) continue;
                        service.WorkingStatus = statusRack;
                        // In the single-item branches ItemId holds the scanned service Id, whereas
                        // the whole-invoice branches store the service's ServiceId.
                        var invProcess = new InvoiceProcess
                        {
                            Date = date,
                            Time = time,
                            BranchId = branchId,
                            EmployeeId = employeeId,
                            InvoiceId = invoiceIdFromItem,
                            ItemId = id,
                            TotalBill = service.TotalBill,
                            ItemName = service.ServiceName,
                            Qty = service.Qty,
                            Status = statusRack
                        };
                        editInvoice.InvoiceProcess?.Add(invProcess);
                    }

                    var docId = $"invoice_{editInvoice.Id}";
                    var document = _collection.GetDocument(docId);
                    if (document == null)
                    {
                        return "failed";
                    }

                    var mutableDoc = document.ToMutable();
                    var docToSave = editInvoice.ToDocument(mutableDoc);
                    _collection.Save(docToSave);
                    return "Item status updated to rack successfully";
                }

                if (actionType == statusPending)
                {
                    var editInvoice = _transactionRepo.GetSingleInvoice(invoiceIdFromItem) ?? new InvoiceModel();
                    var invoiceServices = editInvoice.InvoiceServices ?? new List<InvoiceService>();
                    foreach (var service in invoiceServices)
                    {
                        if (service.Id != id || service.CheckStatus == "OUT" ||
                            service.WorkingStatus == statusReady) continue;
                        service.WorkingStatus = statusPending;
                        service.WorkingEmployee = employeeId;
                        service.StartDate = date;
                        service.StartTime = time;

                        var invProcess = new InvoiceProcess
                        {
                            Date = date,
                            Time = time,
                            BranchId = branchId,
                            EmployeeId = employeeId,
                            InvoiceId = invoiceIdFromItem,
                            ItemId = id,
                            TotalBill = service.TotalBill,
                            ItemName = service.ServiceName,
                            Qty = service.Qty,
                            Status = statusPending
                        };
                        editInvoice.InvoiceProcess?.Add(invProcess);
                    }

                    var docId = $"invoice_{editInvoice.Id}";
                    var document = _collection.GetDocument(docId);
                    if (document == null)
                    {
                        return "failed";
                    }

                    var mutableDoc = document.ToMutable();
                    var docToSave = editInvoice.ToDocument(mutableDoc);
                    _collection.Save(docToSave);
                    return "Item status updated to pending successfully";
                }

                if (actionType == statusReady)
                {
                    var editInvoice = _transactionRepo.GetSingleInvoice(invoiceIdFromItem) ?? new InvoiceModel();
                    var invoiceServices = editInvoice.InvoiceServices ?? new List<InvoiceService>();
                    foreach (var service in invoiceServices)
                    {
                        if (service.Id != id || service.CheckStatus == "OUT" ||
                            service.WorkingStatus == statusReady) continue;
                        service.WorkingStatus = statusReady;
                        service.WorkingEmployee = employeeId;
                        service.CompletedDate = processDate;
                        service.CompletedTime = processTime;
                        if (service.StartDate == "")
                        {
                            service.StartDate = processDate;
                            service.StartTime = processTime;
                        }

                        var invProcess = new InvoiceProcess
                        {
                            Date = date,
                            Time = time,
                            BranchId = branchId,
                            EmployeeId = employeeId,
                            InvoiceId = invoiceIdFromItem,
                            ItemId = id,
                            TotalBill = service.TotalBill,
                            ItemName = service.ServiceName,
                            Qty = service.Qty,
                            Status = statusReady
                        };
                        editInvoice.InvoiceProcess?.Add(invProcess);
                    }

                    var docId = $"invoice_{editInvoice.Id}";
                    var document = _collection.GetDocument(docId);
                    if (document == null)
                    {
                        return "failed";
                    }

                    var mutableDoc = document.ToMutable();
                    var docToSave = editInvoice.ToDocument(mutableDoc);
                    _collection.Save(docToSave);
                    return "Item status updated to ready successfully";
                }

                // A 16-character item id with an unknown actionType ends here.
                return "failed";
            }

            // Item ids of any length other than 16 are not handled and return "failed".
            return "failed";
        }
    }

    /// <summary>
    /// Builds the receipt for one invoice from the same joined rows as GetSingleOrderDetails,
    /// pairing each invoice service with the picture of its matching service document.
    /// </summary>
    public BkrOrderModel GetPrepReceipt(string invoiceId)
    {
        var databaseName = AppConstants.DATABASE_NAME;

        using var query = _collection.CreateQuery(
            $@"
                SELECT invoice.*, service.picture AS image, service.id AS service_id
                FROM {databaseName} invoice 
                LEFT JOIN {databaseName} AS service ON service.type = 'service'
                AND ANY v IN invoice.invoice_services SATISFIES v.service_id = service.id END
                WHERE invoice.id = $invoiceId
                AND invoice.type = 'invoice'
            ");
        query.Parameters = new Parameters().SetString("invoiceId", invoiceId);
        var results = query.Execute();
        var resultsList = results
            .Select(result => result.ToDictionary())
            .ToList();

        // The full query result is written to the log at Information level each time this runs.
        Log.Information("resultsList: " + JsonConvert.SerializeObject(resultsList, Formatting.Indented));
        var invoiceData = new BkrOrderModel();
        if (resultsList == null)
        {
            return invoiceData;
        }
        var invoice = new InvoiceModel();
        var orderService = new List<BkrOrderServiceModel>();
        // invoice is replaced on every row, so the returned invoice comes from the last row read,
        // and a row without a usable "invoice" entry yields an empty model.
        foreach (var item in resultsList)
        {
            var invoiceItem = item.ContainsKey("invoice") 
                ? item["invoice"] as Dictionary<string, object> ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
                
            var invoiceJson = JsonConvert.SerializeObject(invoiceItem);
            invoice = JsonConvert.DeserializeObject<InvoiceModel>(invoiceJson) ?? new InvoiceModel();
            
            var invoiceService = invoice.InvoiceServices ?? new List<InvoiceService>();
            
            foreach (var service in invoiceService)
            {
                var serviceId = service.ServiceId ?? string.Empty;
                var rowServiceId = item.ContainsKey("service_id") 
                    ? item["service_id"]?.ToString() ?? ""
                    : "";
                    
                // Within a row, only the services whose ServiceId equals the row's joined
                // service_id are added, so each service line appears once for each row that
                // carries its service document.
                if (serviceId != rowServiceId) continue;
                
                var serviceObj = new ServiceModel
                {
                    Picture = item.ContainsKey("image") 
                        ? item["image"]?.ToString() ?? ""
                        : ""
                };
                
                var orderServiceItem = new BkrOrderServiceModel
                {
                    InvoiceService = service,
                    Service = serviceObj
                };
                
                orderService.Add(orderServiceItem);
            }
        }
        
        invoiceData.Invoice = invoice;
        // Lines are collected in row order and then reversed; rows for service X and then Y give
        // Y's lines first.
        invoiceData.OrderService = orderService.AsEnumerable().Reverse().ToList();

        return invoiceData;
    }

    /// <summary>
    /// Records a preparation entry for each selected sub-item of the invoice services and saves the
    /// invoice. It returns "added", or "failed" when the invoice document does not exist. Each
    /// salesId entry has the form serviceId_salesItemId.
    /// </summary>
    public string SavePrepOrder(string invType, string invoiceId, string employeeId, List<string> salesId,
        string workingStatus, string branchId)
    {
        var invoice = _transactionRepo.GetSingleInvoice(invoiceId) ?? new InvoiceModel();
        var processTime = DateTime.Now.ToString("HH:mm");
        var processDate = DateTime.Now.ToString("yyyy-MM-dd");
        var invoiceServices = invoice.InvoiceServices ?? new List<InvoiceService>();
        foreach (var service in invoiceServices)
        {
            foreach (var itemPrep in salesId)
            {
                // Only the first two underscore-separated parts are used, so an entry without an
                // underscore throws when split[1] is read, and anything after a second underscore
                // is ignored.
                var split = itemPrep.Split('_', StringSplitOptions.None).ToList();
                var id = split[0];
                var salesItemId = split[1];
                var itemPreps = service.ItemList ?? new List<ItemList>();
                // An entry applies to every invoice service with that ServiceId, so two lines of
                // the same service each get their own history entry.
                if (id != service.ServiceId) continue;
                foreach (var prepItem in itemPreps)
                {
                    // SalesItemId is compared as text, so the second part must match its ToString
                    // form exactly.
                    if (prepItem.SalesItemId.ToString() != salesItemId) continue;
                    // Each preparation entry records zero quantity and the whole service's
                    // TotalBill. Its name joins the service and item names, for example "Suit /
                    // Jacket".
                    var saveItem = new InvoiceProcess
                    {
                        Date = processDate,
                        Time = processTime,
                        BranchId = branchId,
                        EmployeeId = employeeId,
                        InvoiceId = invoiceId,
                        ItemId = prepItem.SalesItemId.ToString(),
                        TotalBill = service.TotalBill,
                        ItemName = service.ServiceName + " / " + prepItem.ItemName,
                        Qty = 0,
                        Status = workingStatus,
                    };
                    // As in BarcodeOrderEmployee, entries are kept only when the invoice model
                    // already has a process list.
                    invoice.InvoiceProcess?.Add(saveItem);
                }
            }
        }

        // The document is looked up only after the model is edited, so a missing invoice is
        // detected here and nothing is saved.
        var docId = $"invoice_{invoiceId}";
        var document = _collection.GetDocument(docId);
        if (document == null)
        {
            return "failed";
        }

        var mutableDoc = document.ToMutable();
        var docToSave = invoice.ToDocument(mutableDoc);
        _collection.Save(docToSave);
        return "added";
    }
}
