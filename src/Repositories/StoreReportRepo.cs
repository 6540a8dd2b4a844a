/*
 * Builds per-day figures for one store's weekly report by running Couchbase Lite queries against
 * the default collection and spreading the results over the entries of a week-date dictionary.
 * Every method reads that dictionary's "sunday" and "saturday" entries as the date range, then
 * loads matching documents or groups them by date. It then walks all of the dictionary's entries
 * in enumeration order and emits one value per entry, matching dates by exact string equality.
 * Payments, expenses, register differences and bank deposits come from documents filtered by
 * branch_id, while invoices and store deposits are filtered by store_id. A day with no matching
 * row gets 0, or an empty string for text.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using LanlenorDbService.Modules;
using GalvoLin.Helpers;
using GalvoLin.Models;
using Newtonsoft.Json;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Modules;


namespace GalvoLin.Repositories;

public partial class StoreReportRepo
{
    /// <summary>
    /// The default collection of the module's database, fetched once in the constructor; every
    /// query in this class is created from it.
    /// </summary>
    private readonly Collection _collection;
    private readonly EmployeeRepo _employeeRepo;
    private readonly CorporateRepo _corporateRepo;
    private readonly SharedResourcesRepo _sharedResourceRepo;

    /// <summary>
    /// Takes the database from the module and keeps its default collection; the three repositories
    /// are stored as passed.
    /// </summary>
    public StoreReportRepo(
        DatabaseModule databaseModule,
        EmployeeRepo employeeRepo,
        CorporateRepo corporateRepo,
        SharedResourcesRepo sharedResourceRepo
    )
    {
        Database database = databaseModule.GetDatabase();
        _collection = database.GetDefaultCollection();
        _employeeRepo = employeeRepo;
        _corporateRepo = corporateRepo;
        _sharedResourceRepo = sharedResourceRepo;
    }

    /// <summary>
    /// Get Weeks Payments
    /// </summary>
    /// <param name="weekDates">Weeks Date</param>
    /// <param name="storeId">Store Id</param>
    /// <returns>List of payment</returns>
    public Dictionary<string, List<double>> GetWeeksPayments(Dictionary<string, string> weekDates,
        string storeId)
    {
        // Only this constant is interpolated into the query text; the dates and the store id are
        // bound below as named parameters.
        string databaseName = AppConstants.DATABASE_NAME;

        // Both keys must exist or the indexer throws KeyNotFoundException. BETWEEN compares these
        // bounds as strings, so the date format must sort lexically in calendar order for the
        // whole week to fall inside the range.
        var sundayDate = weekDates["sunday"];
        var saturdayDate = weekDates["saturday"];

        // One list per payment method. Each gets exactly one value per weekDates entry, so all
        // eight have the same length, and index i refers to the same day in every list.
        List<double> cash = new List<double>();
        List<double> debit = new List<double>();
        List<double> visa = new List<double>();
        List<double> master = new List<double>();
        List<double> discovery = new List<double>();
        List<double> amex = new List<double>();
        List<double> giftCard = new List<double>();
        List<double> tipList = new List<double>();

        // Grouping by reg.date yields one row per day that has cash_register documents for the
        // branch, with each method summed across that day's registers. MIN(reg.date) just returns
        // the group's date, so each row can be matched back to a weekDates value.
        var queryPaymentGetAll =
            _collection.CreateQuery(
                $"""
                                 SELECT
                                     SUM(reg.payment_summery.cash) AS cash,
                                     SUM(reg.payment_summery.debit) AS debit,
                                     SUM(reg.payment_summery.visa) AS visa,
                                     SUM(reg.payment_summery.amex) AS amex,
                                     SUM(reg.payment_summery.master) AS master,
                                     SUM(reg.payment_summery.discover) AS discover,
                                     SUM(reg.payment_summery.gift) AS gift,
                                     SUM(reg.payment_summery.tip) AS tip,
                                     MIN(reg.date) AS date
                                 FROM {databaseName} AS reg
                                 WHERE
                                     reg.date BETWEEN $sundayDate AND $saturdayDate
                                     AND reg.branch_id = $storeId
                                     AND reg.type = 'cash_register'
                                 GROUP BY reg.date
                             """);

        // The rows are read into a list inside the using block, so they are fully consumed before
        // the query is disposed.
        using (queryPaymentGetAll)
        {
            queryPaymentGetAll.Parameters = new Parameters()
                .SetString("sundayDate", sundayDate)
                .SetString("saturdayDate", saturdayDate)
                .SetString("storeId", storeId);

            var result = queryPaymentGetAll.Execute();
            var resultDictionary = result.Select(result => result.ToDictionary()).ToList();

            // Iterates every entry of weekDates, the "sunday" and "saturday" keys included, so
            // each list's length equals weekDates.Count rather than the number of days with data.
            foreach (var weeks in weekDates)
            {
                double totalCash = 0;
                double totalDebit = 0;
                double totalVisa = 0;
                double totalMaster = 0;
                double totalDiscovery = 0;
                double totalAmex = 0;
                double totalGiftCard = 0;
                double totalTip = 0;

                // Scans all grouped rows for each day. GROUP BY gives at most one row per date, so
                // the plain assignments below never overwrite an earlier match. Example: two
                // registers with cash 80 and 40 on one day arrive as a single row with cash 120,
                // and that day's cash entry becomes 120.
                foreach (var data in resultDictionary)
                {
                    var apiDate = data["date"] as string;
                    var databaseDate = weeks.Value as string;

                    if (apiDate == databaseDate)
                    {
                        // A sum that is not a number, such as null when no document has the
                        // field, counts as 0; an all-whole-number sum comes back as a long.
                        totalCash = data["cash"] is double or long ? Convert.ToDouble(data["cash"]) : 0;
                        totalDebit = data["debit"] is double or long ? Convert.ToDouble(data["debit"]) : 0;
                        totalVisa = data["visa"] is double or long ? Convert.ToDouble(data["visa"]) : 0;
                        totalMaster = data["master"] is double or long ? Convert.ToDouble(data["master"]) : 0;
                        totalAmex = data["amex"] is double or long ? Convert.ToDouble(data["amex"]) : 0;
                        totalGiftCard = data["gift"] is double or long ? Convert.ToDouble(data["gift"]) : 0;
                        totalTip = data["tip"] is double or long ? Convert.ToDouble(data["tip"]) : 0;
                        // The SQL column is "discover", but its value is returned under the key
                        // "discovery".
                        totalDiscovery = data["discover"] is double or long ? Convert.ToDouble(data["discover"]) : 0;
                    }
                }

                // A day with no matching row still appends 0 to every list, which keeps the eight
                // lists aligned by index.
                cash.Add(totalCash);
                debit.Add(totalDebit);
                visa.Add(totalVisa);
                master.Add(totalMaster);
                discovery.Add(totalDiscovery);
                amex.Add(totalAmex);
                giftCard.Add(totalGiftCard);
                tipList.Add(totalTip);
            }

            // Callers look results up by these fixed keys; "gift_card" carries the gift column and
            // "discovery" carries discover.
            return new Dictionary<string, List<double>>
            {
                { "cash", cash },
                { "master", master },
                { "visa", visa },
                { "amex", amex },
                { "discovery", discovery },
                { "debit", debit },
                { "gift_card", giftCard },
                { "tip", tipList }
            };
        }
    }

    /// <summary>
    /// Get Weeks Expense
    /// </summary>
    /// <param name="weekDates">Weeks Date</param>
    /// <param name="storeId">Store Id</param>
    /// <returns>List of expense</returns>
    public List<double> GetWeeksExpense(Dictionary<string, string> weekDates,
        string storeId)
    {
        string databaseName = AppConstants.DATABASE_NAME;

        var sundayDate = weekDates["sunday"];
        var saturdayDate = weekDates["saturday"];

        List<double> expense = new List<double>();

        // Sums amount over store_expense documents for each date, filtered by branch_id like the
        // register queries.
        var queryGetWeekExpense =
            _collection.CreateQuery(
                $"""
                                 SELECT SUM(ex.amount) AS amount,
                                 MIN(ex.date) AS date
                                 FROM {databaseName} AS ex
                                 WHERE
                                     ex.date BETWEEN $sundayDate AND $saturdayDate
                                     AND ex.branch_id = $storeId
                                     AND ex.type = 'store_expense'
                                 GROUP BY ex.date
                             """);

        using (queryGetWeekExpense)
        {
            queryGetWeekExpense.Parameters = new Parameters()
                .SetString("sundayDate", sundayDate)
                .SetString("saturdayDate", saturdayDate)
                .SetString("storeId", storeId);

            var result = queryGetWeekExpense.Execute();
            var resultDictionary = result.Select(result => result.ToDictionary()).ToList();

            // An empty result returns seven zeros at once. When rows exist, the list instead has
            // one value per weekDates entry.
            if (resultDictionary.Count > 0)
            {
                foreach (var weeks in weekDates)
                {
                    // Starts at 0 for each day. Example: expenses of 20 and 15 on one day come
                    // back as a single row with amount 35, so that day's value is 35.
                    double totalExpense = 0;

                    foreach (var data in resultDictionary)
                    {
                        var apiDate = data["date"] as string;
                        var databaseDate = weeks.Value as string;

                        if (apiDate == databaseDate)
                        {
                            // A non-numeric or missing amount counts as 0. Because rows are grouped
                            // by date, at most one row matches a given day.
                            totalExpense += data["amount"] is double or long ? Convert.ToDouble(data["amount"]) : 0;
                        }
                    }

                    expense.Add(totalExpense);
                }
            }
            else
            {
                expense = new List<double> { 0, 0, 0, 0, 0, 0, 0 };
            }

            return expense;
        }
    }

    /// <summary>
    /// Get Weeks Cash Register Difference
    /// </summary>
    /// <param name="weekDates">Week Date</param>
    /// <param name="storeId">Store Id</param>
    /// <returns>List of Cash Register</returns>
    public List<double> GetWeeksCashRegDiff(Dictionary<string, string> weekDates, string storeId)
    {
        string databaseName = AppConstants.DATABASE_NAME;

        var sundayDate = weekDates["sunday"];
        var saturdayDate = weekDates["saturday"];

        List<double> cashRegister = new List<double>();

        // For each day, MIN takes the smallest payment_summery.difference among that day's
        // cash_register documents instead of adding them. Example: registers with differences -5
        // and 3 on one day report -5.
        var queryGetWeeksCashReg =
            _collection.CreateQuery(
                $"""
                                 SELECT
                                 MIN(cr.payment_summery.difference) as total,
                                 MIN(cr.date) AS date
                                 FROM {databaseName} AS cr
                                 WHERE
                                     cr.date BETWEEN $sundayDate AND $saturdayDate
                                     AND cr.branch_id = $storeId
                                     AND cr.type = 'cash_register'
                                 GROUP BY cr.date
                             """);

        using (queryGetWeeksCashReg)
        {
            queryGetWeeksCashReg.Parameters = new Parameters()
                .SetString("sundayDate", sundayDate)
                .SetString("saturdayDate", saturdayDate)
                .SetString("storeId", storeId);

            var result = queryGetWeeksCashReg.Execute();
            var resultDictionary = result.Select(result => result.ToDictionary()).ToList();

            // Same empty-result rule as the expense method: no rows gives seven zeros.
            if (resultDictionary.Count > 0)
            {
                foreach (var weeks in weekDates)
                {
                    double totalDiff = 0;

                    foreach (var data in resultDictionary)
                    {
                        var apiDate = data["date"] as string;
                        var databaseDate = weeks.Value as string;

                        if (apiDate == databaseDate)
                        {
                            // Only the single grouped row for the day can match, so the day's
                            // value is that minimum, or 0 if it is not numeric.
                            totalDiff += data["total"] is double or long ? Convert.ToDouble(data["total"]) : 0;
                        }
                    }

                    cashRegister.Add(totalDiff);
                }
            }
            else
            {
                cashRegister = new List<double> { 0, 0, 0, 0, 0, 0, 0 };
            }

            return cashRegister;
        }
    }

    /// <summary>
    /// Get Weeks Bank deposit
    /// </summary>
    /// <param name="weekDates">Weeks Date</param>
    /// <param name="storeId">Store id</param>
    public List<double> GetWeeksBankDeposit(Dictionary<string, string> weekDates, string storeId)
    {
        string databaseName = AppConstants.DATABASE_NAME;

        var sundayDate = weekDates["sunday"];
        var saturdayDate = weekDates["saturday"];

        List<double> bankDeposit = new List<double>();

        // Deposits here are read from amount_deposit on cash_register documents and summed per
        // date; store_deposit documents are not used.
        var queryGetWeeksBankDeposit =
            _collection.CreateQuery(
                $"""
                                 SELECT SUM(ex.amount_deposit) AS amount,
                                 MIN(ex.date) AS date
                                 FROM {databaseName} AS ex
                                 WHERE
                                     ex.date BETWEEN $sundayDate AND $saturdayDate
                                     AND ex.branch_id = $storeId
                                     AND ex.type = 'cash_register'
                                 GROUP BY ex.date
                             """);

        using (queryGetWeeksBankDeposit)
        {
            queryGetWeeksBankDeposit.Parameters = new Parameters()
                .SetString("sundayDate", sundayDate)
                .SetString("saturdayDate", saturdayDate)
                .SetString("storeId", storeId);

            var result = queryGetWeeksBankDeposit.Execute();
            var resultDictionary = result.Select(result => result.ToDictionary()).ToList();

            // No rows in the week gives seven zeros, as in the methods above.
            if (resultDictionary.Count > 0)
            {
                foreach (var weeks in weekDates)
                {
                    double totalBankDeposit = 0;

                    foreach (var data in resultDictionary)
                    {
                        var apiDate = data["date"] as string;
                        var databaseDate = weeks.Value as string;

                        if (apiDate == databaseDate)
                        {
                            totalBankDeposit += data["amount"] is double or long ? Convert.ToDouble(data["amount"]) : 0;
                        }
                    }

                    bankDeposit.Add(totalBankDeposit);
                }
            }
            else
            {
                bankDeposit = new List<double> { 0, 0, 0, 0, 0, 0, 0 };
            }

            return bankDeposit;
        }
    }

    /// <summary>
    /// Returns two lists in fixed order: refunds at index 0 and buybacks at index 1, each holding
    /// one value per weekDates entry. This method has no seven-zero shortcut, so an empty query
    /// still yields a 0 for every entry.
    /// </summary>
    public List<List<double>> GetWeeksBBRefund(Dictionary<string, string> weekDates, string storeId)
    {
        string databaseName = AppConstants.DATABASE_NAME;
        List<double> buybackList = new List<double>();
        List<double> refundList = new List<double>();

        var sundayDate = weekDates["sunday"];
        var saturdayDate = weekDates["saturday"];
        // DateHelpers widens the window from the first day of the month before the week through
        // the last day of the month after it. Invoices are selected by their own date in this
        // window, but amounts are attributed by each payment's TransDate. A payment inside the
        // week therefore counts only if its invoice is dated within the window.
        var firstDayOfLastMonth = DateHelpers.GetFirstDayOfLastMonth(sundayDate);
        var lastDayOfNextMonth = DateHelpers.GetLastDayOfNextMonth(saturdayDate);

        // Filters on store_id rather than branch_id, and loads whole invoice documents because the
        // payments are nested inside them.
        var queryGetWeeksBankDeposit =
            _collection.CreateQuery(
                $"""
                                 SELECT inv.*
                                 FROM {databaseName} AS inv
                                 WHERE
                                     inv.date BETWEEN $firstDayOfLastMonth AND $lastDayOfNextMonth
                                     AND inv.store_id = $storeId
                                     AND inv.type = 'invoice'
                             """);

        using (queryGetWeeksBankDeposit)
        {
            queryGetWeeksBankDeposit.Parameters = new Parameters()
                .SetString("firstDayOfLastMonth", firstDayOfLastMonth)
                .SetString("lastDayOfNextMonth", lastDayOfNextMonth)
                .SetString("storeId", storeId);

            var result = queryGetWeeksBankDeposit.Execute();
            var resultDictionary = result.Select(result => result.ToDictionary()).ToList();

            // The invoices are deserialized once here and then reused for every day below.
            var invoices = new List<InvoiceModel>();

            // Rows without a non-null "inv" entry are skipped. Each remaining one is
            // round-tripped through JSON to map it onto InvoiceModel, and a null deserialization
            // result is dropped.
            foreach (var item in resultDictionary)
            {
                object itemValue;
                if (item.TryGetValue("inv", out itemValue) && itemValue != null)
                {
                    string invoiceItemValue = JsonConvert.SerializeObject(itemValue);
                    InvoiceModel invoice = JsonConvert.DeserializeObject<InvoiceModel>(invoiceItemValue);
                    if (invoice != null)
                    {
                        invoices.Add(invoice);
                    }
                }
            }

            // Every payment of every invoice is checked against each day, so the work grows with
            // days times invoices times payments.
            foreach (var weeks in weekDates)
            {
                double refund = 0;
                double buyback = 0;

                foreach (var invoice in invoices)
                {
                    // A null payment list is treated as empty.
                    var payments = invoice.InvoicePayment ?? new List<InvoicePayment>();
                    foreach (var payment in payments)
                    {
                        var apiDate = payment.TransDate;
                        var databaseDate = weeks.Value as string;

                        if (apiDate == databaseDate)
                        {
                            // Only a TransSource exactly equal to "refund" or "buyback" counts,
                            // compared case-sensitively, and a null TransTotalAmount adds 0.
                            // Example: a refund of 10 and buybacks of 4 and 6 on the same day give
                            // refund 10 and buyback 10.
                            if (payment.TransSource == "refund" || payment.TransSource == "buyback")
                            {
                                if (payment.TransSource == "refund")
                                {
                                    refund += payment.TransTotalAmount ?? 0;
                                }
                                else if (payment.TransSource == "buyback")
                                {
                                    buyback += payment.TransTotalAmount ?? 0;
                                }
                            }
                        }
                    }
                }

                refundList.Add(refund);
                buybackList.Add(buyback);
            }

            return new List<List<double>>
            {
                refundList, buybackList
            };
        }
    }

    /// <summary>
    /// Builds three parallel lists (deposit date, associate id and summed amount) with one item per
    /// weekDates entry. The items come from store_deposit documents whose deposit_date lies within
    /// the week's bounds.
    /// </summary>
    public WeeksDepositModel GetWeeksDeposit(Dictionary<string, string> weekDates, string storeId)
    {
        string databaseName = AppConstants.DATABASE_NAME;

        var depositDateList = new List<string>();
        var depositAssociateList = new List<string>();
        var depositAmountList = new List<double>();

        var sundayDate = weekDates["sunday"];
        var saturdayDate = weekDates["saturday"];
        var firstDayOfLastMonth = DateHelpers.GetFirstDayOfLastMonth(sundayDate);
        var lastDayOfNextMonth = DateHelpers.GetLastDayOfNextMonth(saturdayDate);

        // Groups by deposit_date and filters on store_id. Amounts are summed across all deposits
        // of a day, but MIN(dp.employee_id) keeps only the lowest employee id when several
        // deposits share a date.
        var queryGetWeeksBankDeposit =
            _collection.CreateQuery(
                $"""
                                 SELECT
                                 SUM(dp.amount)   AS amount,
                                 MIN(dp.deposit_date) AS deposit_date,
                                 MIN(dp.employee_id)  AS associate_id
                                 FROM {databaseName} AS dp
                                 WHERE
                                     dp.deposit_date BETWEEN $sundayDate AND $saturdayDate
                                     AND dp.store_id = $storeId
                                     AND dp.type = 'store_deposit'
                                 GROUP BY dp.deposit_date
                             """);

        using (queryGetWeeksBankDeposit)
        {
            queryGetWeeksBankDeposit.Parameters = new Parameters()
                .SetString("sundayDate", sundayDate)
                .SetString("saturdayDate", saturdayDate)
                .SetString("storeId", storeId);

            var result = queryGetWeeksBankDeposit.Execute();
            var resultDictionary = result.Select(result => result.ToDictionary()).ToList();

            if (resultDictionary.Count > 0)
            {
                foreach (var weeks in weekDates)
                {
                    double totalBankDeposit = 0;
                    // These are the values a day keeps when it has no deposit row: empty strings
                    // and 0.
                    string depositDate = "";
                    string depositAssociate = "";


                    foreach (var data in resultDictionary)
                    {
                        var apiDate = data["deposit_date"] as string;
                        var databaseDate = weeks.Value as string;

                        if (apiDate == databaseDate)
                        {
                            totalBankDeposit += data["amount"] is double or long ? Convert.ToDouble(data["amount"]) : 0;
                            // On a match this equals the day's own date, so a non-empty
                            // depositDate marks a day that had deposits.
                            depositDate = data["deposit_date"] as string ?? "";
                            // The associate id is kept only if it is a string; null or any other
                            // type becomes an empty string.
                            depositAssociate = data["associate_id"] as string ?? "";
                        }
                    }

                    depositDateList.Add(depositDate);
                    depositAssociateList.Add(depositAssociate);
                    depositAmountList.Add(totalBankDeposit);
                }

                return new WeeksDepositModel
                {
                    deposit_date = depositDateList,
                    deposit_associate = depositAssociateList,
                    deposit_amount = depositAmountList
                };
            }
            else
            {
                // A week with no deposit rows returns placeholder lists of seven empty strings and
                // seven zeros.
                return new WeeksDepositModel
                {
                    deposit_date = new List<string> { "", "", "", "", "", "", "" },
                    deposit_associate = new List<string> { "", "", "", "", "", "", "" },
                    deposit_amount = new List<double> { 0, 0, 0, 0, 0, 0, 0 }
                };
            }
        }
    }
}
