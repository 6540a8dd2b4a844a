/*
 * Reads and updates invoice documents in a Couchbase Lite default collection, keyed as
 * invoice_{id}. Each stored dictionary is mapped to InvoiceModel by serializing it to JSON and
 * deserializing it with Newtonsoft. The read methods enrich invoices with employee, customer and
 * schedule data. The receipt methods first check that the invoice exists, may then adjust needles
 * and record a drawer entry, save any receipt document, and finally write the caller's invoice
 * model onto the stored invoice. Each save is a separate call, so an exception partway through
 * keeps whatever was saved before it.
 */
using Newtonsoft.Json;
using GalvoLin.Models;
using GalvoLin.Models.Core.DrawerModel;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.VoidReceiptModel;
using GalvoLin.Modules;
using LanlenorDbService.Modules;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using System.Collections.Generic;
using System.Linq;
using GalvoLin.Models.Core.CustomerModel;

namespace GalvoLin.Repositories
{
    public class TransactionRepo
    {
        /// <summary>
        /// Every lookup and save goes to the database's default collection, fetched once in the
        /// constructor.
        /// </summary>
        private readonly Collection _collection;
        private readonly EmployeeRepo _employeeRepo;
        private readonly CategoryRepo _categoryRepo;
        private readonly CustomerRepo _customerRepo;
        private readonly StoreDrawerRepo _storeDrawerRepo;

        public TransactionRepo(DatabaseModule databaseModule, EmployeeRepo employeeRepo, CategoryRepo categoryRepo, CustomerRepo customerRepo, StoreDrawerRepo storeDrawerRepo)
        {
            Database database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
            _employeeRepo = employeeRepo;
            _categoryRepo = categoryRepo;
            _customerRepo = customerRepo;
            _storeDrawerRepo = storeDrawerRepo;
        }


        public List<InvoiceModel> GetCustomerOrders(string invoiceId, string filterType, string storeCode, string dateFrom, string dateTo)
        {
            return SearchDates(storeCode, dateFrom, dateTo);
        }

        /// <summary>
        /// Returns one store's invoices whose date lies between the two bounds, newest first.
        /// BETWEEN includes both ends, and the bounds are bound as strings, so they compare as text
        /// and must use the same format as invoice.date.
        /// </summary>
        public List<InvoiceModel> SearchDates(string storeCode, string dateFrom, string dateTo)
        {

            string bucketName = AppConstants.DATABASE_NAME;


            // The bucket name is interpolated into the FROM clause while the filter values go in
            // as named parameters. SELECT * with the alias nests each document under the key
            // invoice in every row.
            var queryString = $@"
                SELECT * 
                FROM {bucketName} invoice 
                    WHERE invoice.date BETWEEN $dateFrom AND $dateTo 
                    AND invoice.store_id = $storeCode 
                    AND invoice.type = 'invoice'
                    ORDER BY invoice.date DESC
            ";

            using (var query = _collection.CreateQuery(queryString))
            {
                var parameters = new Parameters();
                parameters.SetString("dateFrom", dateFrom);
                parameters.SetString("dateTo", dateTo);
                parameters.SetString("storeCode", storeCode);
                query.Parameters = parameters;

                var results = query.Execute();
                var queryResult = results.Select(result => result.ToDictionary()).ToList();

                var resultAll = new List<InvoiceModel>();
                foreach (var row in queryResult)
                {
                    // Rows with no invoice value, or whose JSON does not deserialize, are skipped
                    // instead of failing the whole search.
                    if (row.TryGetValue("invoice", out var invoice) && invoice != null)
                    {
                        var json = JsonConvert.SerializeObject(invoice);
                        var invoiceModel = JsonConvert.DeserializeObject<InvoiceModel>(json);
                        if (invoiceModel != null)
                        {
                            resultAll.Add(invoiceModel);
                        }
                    }
                }
                return resultAll;
            }
        }

        /// <summary>
        /// Loads one invoice by id and reverses its InvoiceServices in place, so services come back
        /// in the opposite order to how they are stored. Returns null when the document is missing.
        /// </summary>
        public InvoiceModel? GetSingleInvoice(string invoiceId)
        {
            string documentId = $"invoice_{invoiceId}";
            var document = _collection.GetDocument(documentId);
            if (document == null)
            {
                return null;
            }


            var dictionary = document.ToDictionary();
            string jsonString = JsonConvert.SerializeObject(dictionary);
            var invoiceModel = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
            if (invoiceModel != null)
            {
                invoiceModel?.InvoiceServices?.Reverse();
                return invoiceModel;
            }
            return null;
        }

        /// <summary>
        /// Combines the invoice, the schedule named by its PriceListId, the employee names from
        /// GetFitName and the customer profile into one result. Returns null if either the invoice
        /// or the schedule_ document is missing. An empty PriceListId looks up "schedule_" and gets
        /// null unless a document with that exact id exists.
        /// </summary>
        public TxnInvoiceQueryResult? GetInvoiceDetails(string invoiceId)
        {
            //get invoice details

            string documentId = $"invoice_{invoiceId}";
            var document = _collection.GetDocument(documentId);
            if (document == null)
            {
                return null;
            }


            var dictionary = document.ToDictionary();
            string jsonString = JsonConvert.SerializeObject(dictionary);
            var invoiceModel = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
            invoiceModel?.InvoiceServices?.Reverse();
            //end

            //get schedule details

            string priceListId = invoiceModel?.PriceListId ?? string.Empty;

            documentId = $"schedule_{priceListId}";
            document = _collection.GetDocument(documentId);
            if (document == null)
            {
                return null;
            }

            dictionary = document.ToDictionary();
            jsonString = JsonConvert.SerializeObject(dictionary);
            var scheduleModel = JsonConvert.DeserializeObject<ScheduleModel>(jsonString);
            //end
            List<SewInName> fitName = GetFitName(invoiceId);

            // The customer starts as an empty model and is replaced only when the invoice has a
            // CusId.
            CustomerModel customer = new CustomerModel();

            if (invoiceModel != null && invoiceModel.CusId != null)
            {
                customer = _customerRepo.GetCustomerProfile(invoiceModel.CusId);

            }
            TxnInvoiceQueryResult txnInvoiceQueryResult = new TxnInvoiceQueryResult
            {
                Invoice = invoiceModel,
                Schedule = scheduleModel,
                FitNames = fitName,
                Customer = customer
            };

            return txnInvoiceQueryResult;

        }

        /// <summary>
        /// Maps each invoice service to its working employee: id takes the service Id, en takes
        /// employee_name and ef takes employee_firstname. Services whose employee lookup returns
        /// null are left out, so the list can be shorter than InvoiceServices. Returns null only
        /// when the invoice document is missing.
        /// </summary>
        public List<SewInName>? GetFitName(string invoiceId)
        {
            string documentId = $"invoice_{invoiceId}";
            var document = _collection.GetDocument(documentId);
            if (document == null)
            {
                return null;
            }

            var dictionary = document.ToDictionary();
            string jsonString = JsonConvert.SerializeObject(dictionary);
            var invoice = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);

            List<SewInName> recordList = new List<SewInName>();

            // This freshly loaded copy is not reversed, so entries follow the stored order even
            // when GetInvoiceDetails returns the services reversed.
            foreach (InvoiceService invoiceService in invoice?.InvoiceServices ?? new List<InvoiceService>())
            {

                string workingEmployee = invoiceService.WorkingEmployee ?? string.Empty;
                EmployeeModel singleEmployee = _employeeRepo.GetSngleEmployee(workingEmployee);
                if (singleEmployee != null)
                {
                    SewInName sewInName = new SewInName
                    {
                        id = invoiceService.Id ?? string.Empty,
                        en = singleEmployee.employee_name ?? string.Empty,
                        ef = singleEmployee.employee_firstname ?? string.Empty
                    };

                    recordList.Add(sewInName);
                }

            }

            return recordList;

        }

        /// <summary>
        /// Returns the category options for the keyword, or an empty list when the category lookup
        /// returns null.
        /// </summary>
        public List<OptionModel> GetRedoReasonList(string searchKeyword)
        {
            List<OptionModel> reasons = _categoryRepo.GetAllCategoryKeyword(searchKeyword);
            return reasons ?? new();

        }

        /// <summary>
        /// The invoice is looked up first, so a missing invoice returns false with nothing saved.
        /// </summary>
        public bool VoidReceipt(VoidReceiptModel order_item, InvoiceModel customer_receipt)
        {
            var invoice_doc_original = _collection.GetDocument("invoice_" + customer_receipt.Id);


            if (invoice_doc_original == null)
                return false;

            // The void record is saved under VoidId before the invoice is written. If the invoice
            // save then throws, the void record stays saved.
            var receiptDoc = new MutableDocument(order_item.VoidId);
            receiptDoc = VoidReceiptModelExtensions.ToDocument(order_item, receiptDoc);
            _collection.Save(receiptDoc);

            receiptDoc = invoice_doc_original.ToMutable();
            receiptDoc = InvoiceModelExtensions.ToDocument(customer_receipt, receiptDoc);
            _collection.Save(receiptDoc);

            return true;
        }

        /// <summary>
        /// Same order as voiding: nothing is saved when the invoice is missing.
        /// </summary>
        public bool RedoReceipt(RedoReceiptModel order_item, InvoiceModel customer_receipt)
        {
            var invoice_doc_original = _collection.GetDocument("invoice_" + customer_receipt.Id);


            if (invoice_doc_original == null)
                return false;

            var receiptDoc = new MutableDocument(order_item.RedoId);
            receiptDoc = RedoReceiptModelExtensions.ToDocument(order_item, receiptDoc);
            _collection.Save(receiptDoc);

            receiptDoc = invoice_doc_original.ToMutable();
            receiptDoc = InvoiceModelExtensions.ToDocument(customer_receipt, receiptDoc);
            _collection.Save(receiptDoc);

            return true;
        }

        /// <summary>
        /// Follows the same order as voiding, but before any document is saved it adjusts needles
        /// and, when a drawer is given, records the drawer entry.
        /// </summary>
        public bool RefundReceipt(RefundReceiptModel order_item, InvoiceModel customer_receipt, DrawerHistoryModel drawer)
        {
            var invoice_doc_original = _collection.GetDocument("invoice_" + customer_receipt.Id);


            if (invoice_doc_original == null)
                return false;

            // Passes "sub", the customer id, 0 and NewNeedle (a null NewNeedle becomes 0). This
            // runs before the receipt save, so a failed save leaves the needles already changed.
            _customerRepo.CalculateNeedles("sub", order_item.CusId ?? string.Empty, 0, order_item.NewNeedle ?? 0);
            if (drawer != null)
            {
                _storeDrawerRepo.create(drawer!);
            }


            var receiptDoc = new MutableDocument(order_item.RefundId);
            receiptDoc = RefundReceiptModelExtensions.ToDocument(order_item, receiptDoc);
            _collection.Save(receiptDoc);

            receiptDoc = invoice_doc_original.ToMutable();
            receiptDoc = InvoiceModelExtensions.ToDocument(customer_receipt, receiptDoc);
            _collection.Save(receiptDoc);

            return true;
        }

        /// <summary>
        /// Same sequence as RefundReceipt, except the customer id comes from CustomerId and the
        /// receipt document is keyed by the buyback's Id.
        /// </summary>
        public bool BuyBackReceipt(BuybackReceiptModel order_item, InvoiceModel customer_receipt, DrawerHistoryModel drawer)
        {
            var invoice_doc_original = _collection.GetDocument("invoice_" + customer_receipt.Id);


            if (invoice_doc_original == null)
                return false;

            _customerRepo.CalculateNeedles("sub", order_item.CustomerId ?? string.Empty, 0, order_item.NewNeedle ?? 0);
            if (drawer != null)
            {
                _storeDrawerRepo.create(drawer!);
            }


            var receiptDoc = new MutableDocument(order_item.Id);
            receiptDoc = BuyBackReceiptModelExtensions.ToDocument(order_item, receiptDoc);
            _collection.Save(receiptDoc);

            receiptDoc = invoice_doc_original.ToMutable();
            receiptDoc = InvoiceModelExtensions.ToDocument(customer_receipt, receiptDoc);
            _collection.Save(receiptDoc);

            return true;
        }


        /// <summary>
        /// Loads an invoice for display and replaces each process step's EmployeeId with that
        /// employee's names, so the returned model no longer holds the ids. Nothing is saved, and
        /// services are not reversed here.
        /// </summary>
        public InvoiceModel GetInvoiceHistory(string invoiceId)
        {
            string documentId = $"invoice_{invoiceId}";
            var document = _collection.GetDocument(documentId);
            if (document == null)
            {
                return null;
            }


            var dictionary = document.ToDictionary();
            string jsonString = JsonConvert.SerializeObject(dictionary);
            var invoiceModel = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
            if (invoiceModel != null)
            {
                if (invoiceModel?.InvoiceProcess != null)
                {
                    foreach (InvoiceProcess process in invoiceModel.InvoiceProcess)
                    {
                        if (process?.EmployeeId != null)
                        {
                            EmployeeModel employee = _employeeRepo.GetSngleEmployee(process!.EmployeeId);
                            // For example, firstname "A" and name "B" give "A B".
                            process.EmployeeId = employee.employee_firstname + " " + employee.employee_name;
                        }

                    }
                }
                

                return invoiceModel;
            }
            return null;
        }

        /// <summary>
        /// Sets the signature and pickup name on an existing invoice and writes the model back onto
        /// the stored document. Returns false without saving when the document is missing or does
        /// not deserialize.
        /// </summary>
        public bool SaveCustomerSignature(string id, string sign, string pickupName)
        {
            string documentId = $"invoice_{id}";
            var document = _collection.GetDocument(documentId);
            if (document == null)
            {
                return false;
            }

            var dictionary = document.ToDictionary();
            string jsonString = JsonConvert.SerializeObject(dictionary);
            var invoiceModel = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
            if (invoiceModel != null)
            {
                invoiceModel.CustomerSignature = sign;
                invoiceModel.PickupName = pickupName;
                var mutableDocument = document.ToMutable();
                mutableDocument = InvoiceModelExtensions.ToDocument(invoiceModel, mutableDocument);
                _collection.Save(mutableDocument);

                return true;
            }
            return false;

        }

        /// <summary>
        /// The invoice is looked up first, so a missing invoice leaves needles and drawer unchanged.
        /// </summary>
        public bool CheckOutReceipt(InvoiceModel customer_receipt, DrawerHistoryModel drawer)
        {
            var invoice_doc_original = _collection.GetDocument("invoice_" + customer_receipt.Id);

            if (invoice_doc_original == null)
                return false;

            // Passes "add" with UsedNeedles and CurrentNeedles (nulls become 0). This happens
            // before the invoice save, so a later failure leaves the needles already applied.
            _customerRepo.CalculateNeedles("add", customer_receipt.CusId ?? string.Empty, customer_receipt.UsedNeedles ?? 0, customer_receipt.CurrentNeedles ?? 0);
            if (drawer != null)
            {
                _storeDrawerRepo.create(drawer!);
            }

            // Unlike the other receipt methods, checkout saves no separate receipt document; only
            // the invoice is updated.
            var invoice_mut = invoice_doc_original.ToMutable();
            invoice_mut = InvoiceModelExtensions.ToDocument(customer_receipt, invoice_mut);
            _collection.Save(invoice_mut);

            return true;
        }
    }
}
