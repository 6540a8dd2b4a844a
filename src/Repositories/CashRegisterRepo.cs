/*
 * Stores and reads cash register documents in the database's default collection, and works out the
 * amounts a register should hold at the end of a day. Registers are saved under the key
 * "cash_register_" plus their RegisterId. Insert, create, GetSingleCashRegister and
 * UpdateCashRegister all build that key the same way, so they must stay in step. The listing,
 * counting and open-check methods find registers through N1QL queries on their type field instead.
 * The paged listing joins each register with its branch and its manager through the two injected
 * repositories. StatedAmountArr adds up one day's invoice payments for each payment type, then
 * takes that store's expenses for the day off the cash total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Helpers;
using GalvoLin.Models;
using GalvoLin.Models.Core.CashRegister;
using GalvoLin.Modules;
using GalvoLin.Models.Core.BranchModel;
using GalvoLin.Models.Core.InvoiceModel;
using LanlenorDbService.Modules;

namespace GalvoLin.Repositories
{
    public class CashRegisterRepo
    {
        /// <summary>
        /// This is the default collection of the database that DatabaseModule provides. Every
        /// query, read and save in this class goes through it.
        /// </summary>
        private readonly Collection _collection;
        /// <summary>
        /// The two repositories below are used only by CashRegisterToday, to attach a branch record
        /// and a manager record to each listed register.
        /// </summary>
        private readonly SharedResourcesRepo _shareResourceRepo;
        private readonly EmployeeRepo _employeeRepo;

        public CashRegisterRepo(DatabaseModule databaseModule, SharedResourcesRepo shareResourceRepo, EmployeeRepo employeeRepo)
        {
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
            _shareResourceRepo = shareResourceRepo;
            _employeeRepo = employeeRepo;
        }

        /// <summary>
        /// Counts the cash_register documents of one branch whose date falls in the range, with
        /// both ends included. The dates are bound as strings, so BETWEEN compares them as text,
        /// and the stored date format must sort in date order. The WHERE clause matches
        /// CashRegisterToday, so this count gives the total for its pages.
        /// </summary>
        public int CountCashRegister(string startDate, string endDate, string branchId)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            var queryString = $@"
             SELECT COUNT(cr.register_id) AS total_count
                    FROM {databaseName} cr
		            WHERE cr.type = 'cash_register' 
                    AND cr.date BETWEEN $startDate AND $endDate 
		            AND cr.branch_id = $branchId
            ";
            using (var query = _collection.CreateQuery(queryString))
            {
                query.Parameters = new Parameters()
                    .SetString("startDate", startDate)
                    .SetString("endDate", endDate)
                    .SetString("branchId", branchId);
                var results = query.Execute();
                // If there is no row or no total_count value, the chain falls back to "0", so a
                // branch with no registers returns 0 instead of throwing.
                int count = Convert.ToInt32(results.FirstOrDefault()?["total_count"]?.ToString() ?? "0");
                return count;
            }
        }



        /// <summary>
        /// Returns one page of the registers that CountCashRegister counts, newest date first.
        /// Example: a count of 45 with pageLimit 20 gives three pages, and the third page uses
        /// offset 40 and holds 5 rows. pageLimit and offset go straight into the query text, not
        /// through Parameters.
        /// </summary>
        public List<CrtQueryResult> CashRegisterToday(string startDate, string endDate, string branchId, int pageLimit, int offset)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            var queryString = $@"
                SELECT cr.*
                    FROM {databaseName} cr
		            WHERE cr.type = 'cash_register' 
                    AND cr.date BETWEEN $startDate AND $endDate 
		            AND cr.branch_id = $branchId
                    ORDER BY cr.date DESC
                    LIMIT {pageLimit} OFFSET {offset}";

            using (var query = _collection.CreateQuery(queryString))
            {
                query.Parameters = new Parameters()
                    .SetString("startDate", startDate)
                    .SetString("endDate", endDate)
                    .SetString("branchId", branchId);
                var results = query.Execute();
                var results2 = results.Select(result => result.ToDictionary()).ToList();

                List<CrtQueryResult> cashRegisters = new List<CrtQueryResult>();

                foreach (var item in results2)
                {
                    // Rows with no "cr" entry, or a null one, are skipped without notice, so the
                    // page can hold fewer items than pageLimit.
                    if (item.TryGetValue("cr", out var catDat) && catDat != null)
                    {
                        // The row dictionary is turned into JSON and back, so that Newtonsoft maps
                        // the stored keys onto CashRegisterModel's properties.
                        string serializedData = JsonConvert.SerializeObject(catDat);
                        CashRegisterModel cashRegister = JsonConvert.DeserializeObject<CashRegisterModel>(serializedData);
                        if (cashRegister != null)
                        {
                            // A null BranchId or ManagerId is looked up as an empty string. Each
                            // listed register costs two more reads, one for the branch and one for
                            // the employee.
                            BranchModel branch = _shareResourceRepo.GetSingleBranch(cashRegister.BranchId ?? "");
                            EmployeeModel employee = _employeeRepo.GetSngleEmployee(cashRegister.ManagerId ?? "");

                            cashRegisters.Add(new CrtQueryResult
                            {
                                branch = branch,
                                employee = employee,
                                cashRegister = cashRegister
                            });
                        }


                    }
                }

                return cashRegisters;
            }
        }


        /// <summary>
        /// The document is saved under the prefixed key "cash_register_" + RegisterId, where
        /// GetSingleCashRegister and UpdateCashRegister look it up.
        /// </summary>
        public bool Insert(CashRegisterModel cash_register)
        {
            var mutableDoc = new MutableDocument($"cash_register_{cash_register.RegisterId}");
            MutableDocument documentData = cash_register.ToDocument(mutableDoc);
            _collection.Save(documentData);
            // There is no false path here. The method returns true once Save returns.
            return true;
        }

        /// <summary>
        /// Returns null both when no document exists under the prefixed key and when the stored
        /// data deserializes to null.
        /// </summary>
        public CashRegisterModel? GetSingleCashRegister(string registerId)
        {
            // Callers pass the bare register id. Passing an id that already carries the prefix
            // would produce "cash_register_cash_register_...", and no document would be found.
            string id = $"cash_register_{registerId}";
            var document = _collection.GetDocument(id);

            if (document == null)
            {
                return null;
            }


            // Convert the Couchbase document to a dictionary
            var dictionary = document.ToDictionary();

            // Serialize the dictionary to a JSON string
            string serializedString = JsonConvert.SerializeObject(dictionary);

            CashRegisterModel? objCashRegister = JsonConvert.DeserializeObject<CashRegisterModel>(serializedString);

            if (objCashRegister == null)
            {
                return null;
            }

            else
            {
                return objCashRegister;
            }
        }


        /// <summary>
        /// Returns false without saving anything when no document exists yet, so this method never
        /// creates a register. Use Insert or create for that.
        /// </summary>
        public bool UpdateCashRegister(CashRegisterModel register)
        {
            string documentId = $"cash_register_{register.RegisterId}";
            var existingDoc = _collection.GetDocument(documentId);

            if (existingDoc == null)
            {
                return false;
            }

            // Modify the document
            var mutableDoc = existingDoc.ToMutable();
            // The model is written onto a mutable copy of the stored document, so the save updates
            // that existing document under the same key.
            MutableDocument documentData = register.ToDocument(mutableDoc);


            _collection.Save(documentData);
            return true;
        }

        /// <summary>
        /// Works out the expected per-type totals for one day and one store. Sales add to a total,
        /// while refunds and buybacks take away from it. Store expenses for the day are then taken
        /// off the cash total only.
        /// </summary>
        public StatedAmountArrModel StatedAmountArr(string date, string storeId)
        {


            double StatedTips = 0;
            double StatedCash = 0;
            double StatedDebit = 0;
            double StatedVisa = 0;
            double StatedMaster = 0;
            double StatedAmex = 0;
            double StatedGiftcard = 0;
            double StatedDiscover = 0;
            List<InvoicePayment> payments = new List<InvoicePayment>();

            // These two dates limit invoice.date to a window around the requested day that
            // DateHelpers computes. An invoice dated outside that window is not read, even when it
            // has a payment on the day.
            string firstDateThirdMonth = DateHelpers.GetFirstDayOfLastMonth(date);
            string lastDateNextMonth = DateHelpers.GetLastDayOfNextMonth(date);

            string databaseName = AppConstants.DATABASE_NAME;
            // The ANY clause selects whole invoices that have at least one payment with trans_date
            // equal to the day. The matched invoices still carry all of their payments, including
            // payments made on other days.
            var query = $@"
                SELECT invoice.* FROM {databaseName} invoice 
                WHERE  ANY ip IN invoice.invoice_payment SATISFIES ip.trans_date = $date  END 
                    AND invoice.type = 'invoice'
                    AND invoice.store_id = $storeId  
                    AND invoice.date BETWEEN $firstDate AND $lastDate";
            using (var queryIterator = _collection.CreateQuery(query))
            {
                queryIterator.Parameters = new Parameters()
                    .SetString("date", date)
                    .SetString("storeId", storeId)
                    .SetString("firstDate", firstDateThirdMonth)
                    .SetString("lastDate", lastDateNextMonth);
                var results = queryIterator.Execute();
                var results2 = results.Select(result => result.ToDictionary()).ToList();

                foreach (var item in results2)
                {
                    if (item.TryGetValue("invoice", out var catDat) && catDat != null)
                    {
                        string serializedData = JsonConvert.SerializeObject(catDat);
                        InvoiceModel invoiceModel = JsonConvert.DeserializeObject<InvoiceModel>(serializedData);
                        if (invoiceModel != null)
                        {
                            // An invoice with a null payment list adds nothing, instead of failing
                            // in AddRange.
                            List<InvoicePayment> invoicePayments = invoiceModel.InvoicePayment ?? [];
                            payments.AddRange(invoicePayments);
                        }
                    }
                }

                // This date check is needed because payments holds every payment of each matched
                // invoice. Without it, payments from other days on the same invoice would be
                // counted as well.
                foreach (InvoicePayment invoicePayment in payments)
                {
                    if (DateHelpers.IsDatesEqual(date, invoicePayment.TransDate ?? ""))
                    {
                        // Payment types and sources are matched as exact, case-sensitive strings.
                        // A payment type outside these eight, or a source other than invoice,
                        // refund or buyback, is left out of every total. A null TransTotalAmount
                        // counts as 0.
                        if (invoicePayment.PaymentType == "Cash")
                        {
                            if (invoicePayment.TransSource == "invoice")
                            {
                                // Example: a Cash invoice of 100, a Cash refund of 20 and a Cash
                                // buyback of 10 on the same day leave StatedCash at 70, before
                                // expenses are taken off.
                                StatedCash += invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "refund")
                            {
                                StatedCash -= invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "buyback")
                            {
                                StatedCash -= invoicePayment.TransTotalAmount ?? 0;
                            }

                        }
                        else if (invoicePayment.PaymentType == "Debit")
                        {
                            if (invoicePayment.TransSource == "invoice")
                            {
                                StatedDebit += invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "refund")
                            {
                                StatedDebit -= invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "buyback")
                            {
                                StatedDebit -= invoicePayment.TransTotalAmount ?? 0;
                            }

                        }
                        else if (invoicePayment.PaymentType == "Visa")
                        {
                            if (invoicePayment.TransSource == "invoice")
                            {
                                StatedVisa += invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "refund")
                            {
                                StatedVisa -= invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "buyback")
                            {
                                StatedVisa -= invoicePayment.TransTotalAmount ?? 0;
                            }

                        }
                        else if (invoicePayment.PaymentType == "MasterCard")
                        {
                            if (invoicePayment.TransSource == "invoice")
                            {
                                StatedMaster += invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "refund")
                            {
                                StatedMaster -= invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "buyback")
                            {
                                StatedMaster -= invoicePayment.TransTotalAmount ?? 0;
                            }

                        }
                        else if (invoicePayment.PaymentType == "Amex")
                        {
                            if (invoicePayment.TransSource == "invoice")
                            {
                                StatedAmex += invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "refund")
                            {
                                StatedAmex -= invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "buyback")
                            {
                                StatedAmex -= invoicePayment.TransTotalAmount ?? 0;
                            }

                        }
                        else if (invoicePayment.PaymentType == "Discover")
                        {
                            if (invoicePayment.TransSource == "invoice")
                            {
                                StatedDiscover += invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "refund")
                            {
                                StatedDiscover -= invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "buyback")
                            {
                                StatedDiscover -= invoicePayment.TransTotalAmount ?? 0;
                            }

                        }
                        else if (invoicePayment.PaymentType == "Gift Card")
                        {
                            if (invoicePayment.TransSource == "invoice")
                            {
                                StatedGiftcard += invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "refund")
                            {
                                StatedGiftcard -= invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "buyback")
                            {
                                StatedGiftcard -= invoicePayment.TransTotalAmount ?? 0;
                            }

                        }
                        else if (invoicePayment.PaymentType == "Tip")
                        {
                            if (invoicePayment.TransSource == "invoice")
                            {
                                StatedTips += invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "refund")
                            {
                                StatedTips -= invoicePayment.TransTotalAmount ?? 0;
                            }
                            else if (invoicePayment.TransSource == "buyback")
                            {
                                StatedTips -= invoicePayment.TransTotalAmount ?? 0;
                            }
                        }
                    }
                }


                // get subtract amount to stated cash
                var expenseQuery = _collection.CreateQuery($@"
                SELECT SUM(expense.amount) AS total 
                FROM {databaseName} expense
		        WHERE expense.date =  $date
                AND expense.branch_id = $storeId 
                AND expense.type = 'store_expense' 
            ");

                // The expense sum is filtered on branch_id, while the invoices above are filtered
                // on store_id. The same storeId value is bound to both.
                using (var expenseQueryIterator = expenseQuery)
                {
                    expenseQueryIterator.Parameters = new Parameters()
                        .SetString("date", date)
                        .SetString("storeId", storeId);
                    var expenseResults = expenseQueryIterator.Execute();
                    // Check expenses in expenseResults to give cash amount
                    double subtractStoreExpenses = Convert.ToDouble(expenseResults.FirstOrDefault()?[0]?.Value ?? 0.0);
                    // Only cash is reduced by expenses. The card, gift card and tip totals are
                    // returned exactly as summed.
                    StatedCash -= subtractStoreExpenses;

                    var StatedAmountArrModel = new StatedAmountArrModel
                    {
                        StatedCash = StatedCash,
                        StatedVisa = StatedVisa,
                        StatedDebit = StatedDebit,
                        StatedAmex = StatedAmex,
                        StatedDiscover = StatedDiscover,
                        StatedMaster = StatedMaster,
                        StatedGiftcard = StatedGiftcard,
                        StatedTips = StatedTips

                    };

                    return StatedAmountArrModel;
                }
            }
        }

        //CreateRegisterLink
        public bool create(CashRegisterModel cashRegister)
        {
            // register id with tablename
            string registerId = $"cash_register_{cashRegister.RegisterId}";
            var mutableDoc = new MutableDocument(registerId);
            MutableDocument documentData = cashRegister.ToDocument(mutableDoc);
            _collection.Save(documentData);
            return true;
        }

        //ChecRegisterOpenToday
        public int CheckRegisterOpenToday(string branchId)
        {
            var dateToday = UtilityHelpers.GetDateToday();
            string databaseName = AppConstants.DATABASE_NAME;
            // Today's date is placed directly into the query text, while branchId is bound as a
            // parameter.
            var queryString = $@"
                SELECT cr.*
                FROM {databaseName} cr
                WHERE 
                    (
                        cr.date = '{dateToday}'
                        OR cr.status_type = 'open'
                    )
                    AND cr.branch_id = $branchId
                    AND cr.type = 'cash_register'
            ";

            using (var query = _collection.CreateQuery(queryString))
            {
                query.Parameters = new Parameters()
                    .SetString("branchId", branchId);
                var results = query.Execute();
                // The result is enumerated once to count the rows, so the method returns the
                // number of matching registers, not just whether any exist.
                return results.Count();
            }
        }

    }

}
