/*
 * Builds coupon and customer reports for a store by running parameterised SQL++ queries against
 * the Couchbase Lite collection held in _collection and mapping each result row into a report
 * model. Every method follows the same path: put the database name into the FROM clause, bind the
 * caller's values as string parameters, execute, turn each row into a dictionary, then copy keys
 * into model properties, with missing or null values becoming empty strings or zero.
 * CustomerReport combines results: it looks up the active branch and then calls the scalar total
 * and count helpers, each of which runs its own query. Date bounds are bound as strings, so
 * BETWEEN compares them as text, inclusive at both ends.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Models;
using GalvoLin.Models.Core.BranchModel;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Modules;
using System.Collections.Generic;
using System.Linq;
using System;

namespace GalvoLin.Repositories
{
    public partial class StoreReportRepo
    {
        /// <summary>
        /// Returns one row per customer who used the given discount on an invoice in the store and
        /// date range. COUNT gives that customer's number of invoices and the SUMs add up bill and
        /// quantity. Every other column uses MIN and is picked separately, so one row may mix
        /// values from different invoices. For example, a customer with two invoices billed 100 and
        /// 50 gives total_inv 2 and total_bill 150, and the date shown is the smallest date string
        /// of the two.
        /// </summary>
        public List<CouponReportModel> CouponReport(string activeStoreId, string dateFrom, string dateTo, string discountId)
        {
            var couponReports = new List<CouponReportModel>();
            string dbName = AppConstants.DATABASE_NAME;
            // Only the database name is placed into the string directly. Store, dates and discount
            // go through $ parameters, so their values are never parsed as query text.
            string queryStr = @$"
                        SELECT
                        MIN(inv.id) AS id,
                        COUNT(inv.id) AS total_inv,
                        MIN(inv.date) AS date,
                        MIN(inv.time_entrance) AS time_entrance,
                        SUM(inv.total_bill) AS total_bill,
                        SUM(inv.total_qty) AS total_qty,
                        MIN(inv.employee_name) AS employee_name,
                        MIN(inv.employee_id) AS employee_id,
                        MIN(inv.branch_name) AS branch_name,
                        MIN(inv.branch_code) AS branch_code,
                        MIN(inv.cus_id) AS cus_id,
                        MIN(inv.customer) AS customer,
                        MIN(inv.customer_tel) AS customer_tel,
                        MIN(inv.discount_name) AS discount_name,
                        MIN(inv.discount_method) AS discount_method,
                        MIN(inv.discount) AS discount,
                        MIN(inv.discount_id) AS discount_id
                    FROM {dbName} AS inv
                    WHERE inv.discount_id = $discountId
                    AND inv.store_id =  $activeStoreId
                    AND inv.date BETWEEN $dateFrom AND $dateTo
                    AND inv.type = 'invoice'
                    GROUP BY inv.cus_id ";

            // The using block disposes the query when the method returns. The results are read
            // fully inside it first.
            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("discountId", discountId)
                    .SetString("activeStoreId", activeStoreId)
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo);
                var result = query.Execute();

                // ToList reads every row into dictionaries before the loop starts, so nothing is
                // read from the result set after disposal.
                var resultData = result.Select(r => r.ToDictionary()).ToList();

                foreach (var record in resultData)
                {
                    // Rows whose grouped id is missing or null are skipped, so they add nothing to
                    // the report.
                    if (record.TryGetValue("id", out var invData) && invData != null)
                    {
                        // Strings fall back to empty and numbers to 0 when a key is absent or
                        // null. The numeric Convert calls are not wrapped, so a non-numeric value
                        // or a quantity sum beyond the Int32 range throws out of the method. A
                        // fractional value is rounded to the nearest whole number, with ties going
                        // to the even one.
                        var report = new CouponReportModel
                        {
                            branchCode = record.TryGetValue("branch_code", out var bc) && bc != null ? Convert.ToString(bc) ?? string.Empty : string.Empty,
                            branchName = record.TryGetValue("branch_name", out var bn) && bn != null ? Convert.ToString(bn) ?? string.Empty : string.Empty,
                            cusId = record.TryGetValue("cus_id", out var ci) && ci != null ? Convert.ToString(ci) ?? string.Empty : string.Empty,
                            customer = record.TryGetValue("customer", out var cust) && cust != null ? Convert.ToString(cust) ?? string.Empty : string.Empty,
                            customerTel = record.TryGetValue("customer_tel", out var ct) && ct != null ? Convert.ToString(ct) ?? string.Empty : string.Empty,
                            date = record.TryGetValue("date", out var d) && d != null ? Convert.ToString(d) ?? string.Empty : string.Empty,
                            discount = record.TryGetValue("discount", out var discountVal) && discountVal != null ? Convert.ToDouble(discountVal) : 0.0,
                            discountId = record.TryGetValue("discount_id", out var di) && di != null ? Convert.ToString(di) ?? string.Empty : string.Empty,
                            discountMethod = record.TryGetValue("discount_method", out var dm) && dm != null ? Convert.ToString(dm) ?? string.Empty : string.Empty,
                            discountName = record.TryGetValue("discount_name", out var dn) && dn != null ? Convert.ToString(dn) ?? string.Empty : string.Empty,
                            employeeId = record.TryGetValue("employee_id", out var ei) && ei != null ? Convert.ToString(ei) ?? string.Empty : string.Empty,
                            employeeName = record.TryGetValue("employee_name", out var en) && en != null ? Convert.ToString(en) ?? string.Empty : string.Empty,
                            id = record.TryGetValue("id", out var id) && id != null ? Convert.ToString(id) ?? string.Empty : string.Empty,
                            timeEntrance = record.TryGetValue("time_entrance", out var timeEntrance) && timeEntrance != null ? Convert.ToString(timeEntrance) ?? string.Empty : string.Empty,
                            totalBill = record.TryGetValue("total_bill", out var totalBill) && totalBill != null ? Convert.ToDouble(totalBill) : 0.0,
                            totalInvoice = record.TryGetValue("total_inv", out var inv) && inv != null ? Convert.ToInt32(inv) : 0,
                            totalQty = record.TryGetValue("total_qty", out var totalQty) && totalQty != null ? Convert.ToInt32(totalQty) : 0
                        };
                        couponReports.Add(report);
                    }
                }


                return couponReports;
            }
        }
        /// <summary>
        /// Returns one row per matching service line rather than per customer. It selects whole
        /// invoice documents where any entry in invoice_services carries the discount id, then
        /// filters the services again in C#. For example, an invoice with three services, two of
        /// them using the discount, gives two rows. Both rows carry that invoice's full totalBill,
        /// and each row has its own service quantity.
        /// </summary>
        public List<CouponReportModel> ServiceCouponReport(string activeStoreId, string dateFrom, string dateTo, string discountId)
        {
            var couponReports = new List<CouponReportModel>();
            string dbName = AppConstants.DATABASE_NAME;
            // The ANY ... SATISFIES clause only narrows the set of invoices. The matched service
            // lines themselves are picked out further down.
            string queryStr = @$"
                SELECT inv.*
                FROM {dbName} AS inv
                WHERE inv.store_id =  $activeStoreId
                AND inv.date BETWEEN $dateFrom AND $dateTo
                AND inv.type = 'invoice'
                AND ANY ins IN inv.invoice_services SATISFIES ins.discount_id = $discountId END";

            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("discountId", discountId)
                    .SetString("activeStoreId", activeStoreId)
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo);
                var result = query.Execute();
                // All rows are loaded before the loop, as in CouponReport, so the query can be
                // disposed on return.
                var resultData = result.Select(r => r.ToDictionary()).ToList();

                foreach (var record in resultData)
                {
                    // With SELECT inv.*, each row holds the whole document nested under the alias
                    // key inv. Rows without it are skipped.
                    if (record.TryGetValue("inv", out var invData) && invData != null)
                    {
                        // Serialising the dictionary and reading it back lets Newtonsoft map the
                        // document's keys onto InvoiceModel properties, including the nested
                        // service list.
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(invData);
                        var invObj = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invObj != null)
                        {
                            // A null service list is treated as empty, so such an invoice adds no
                            // rows.
                            var invoiceServices = invObj.InvoiceServices != null ? invObj.InvoiceServices : new List<InvoiceService>();

                            foreach (var services in invoiceServices)
                            {

                                // This is case-sensitive ordinal string equality. It repeats the
                                // query's filter at the level of each service, so services in the
                                // same invoice that use other discounts are left out.
                                if (services.DiscountId == discountId)
                                {
                                    var report = new CouponReportModel
                                    {
                                        branchCode = invObj.BranchCode,
                                        branchName = invObj.BranchName,
                                        cusId = invObj.CusId,
                                        customer = invObj.Customer,
                                        customerTel = invObj.CustomerTel,
                                        date = invObj.Date,
                                        discount = services.Discount,
                                        discountId = services.DiscountId,
                                        discountMethod = services.DiscountMethod,
                                        discountName = services.DiscountName,
                                        employeeId = invObj.EmployeeId,
                                        employeeName = invObj.EmployeeName,
                                        id = invObj.Id,
                                        timeEntrance = invObj.TimeEntrance,
                                        totalBill = invObj.TotalBill,
                                        totalQty = services.Qty
                                    };
                                    couponReports.Add(report);
                                }
                            }

                        }
                    }
                }
                return couponReports;
            }
        }
        /// <summary>
        /// Adds up the bills of invoices from branches in one region across the date range.
        /// Invoices link to branch documents by branch_code equal to the branch's code, and
        /// branches link to region documents by the region field. Grouping by region id while
        /// filtering on a single region id gives at most one row. branch_name and branch_code are
        /// each the smallest value among the matched invoices, chosen independently.
        /// </summary>
        public List<CustomerRelatedReportModel> CustomerRelatedReport(string activeStoreId, string dateFrom, string dateTo, string regionId)
        {
            var customerReports = new List<CustomerRelatedReportModel>();
            string dbName = AppConstants.DATABASE_NAME;
            // These are inner joins, so an invoice with no matching branch document, or a branch
            // with no matching region document, drops out of the sum.
            string queryStr = @$"
                SELECT
                    SUM(invoice.total_bill) AS total_bill,
                    MIN(invoice.branch_name) AS branch_name,
                    MIN(invoice.branch_code) AS branch_code,
                    MIN(region.province_name) AS province_name,
                    MIN(region.region_name) AS region_name,
                    MIN(region.country) AS country
                FROM {dbName} AS invoice
                JOIN {dbName} AS store ON store.code = invoice.branch_code AND store.type = 'branch'
                JOIN {dbName} AS region ON region.region_id = store.region AND region.type = 'region'
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                AND invoice.type = 'invoice'
                AND region.region_id = $regionId GROUP BY region.region_id";

            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("regionId", regionId);
                // No rows come back when nothing matches, and the method then returns an empty
                // list.
                var result = query.Execute();

                var resultData = result.Select(r => r.ToDictionary()).ToList();

                foreach (var record in resultData)
                {
                    // Unlike the coupon reports, no key is required here. Every returned row is
                    // mapped, with missing values falling back to empty strings or zero.
                    var report = new CustomerRelatedReportModel
                    {
                        TotalBill = record.TryGetValue("total_bill", out var totalBill) && totalBill != null ? Convert.ToDouble(totalBill) : 0.0,
                        BranchName = record.TryGetValue("branch_name", out var branchName) && branchName != null ? Convert.ToString(branchName) ?? string.Empty : string.Empty,
                        BranchCode = record.TryGetValue("branch_code", out var branchCode) && branchCode != null ? Convert.ToString(branchCode) ?? string.Empty : string.Empty,
                        ProvinceName = record.TryGetValue("province_name", out var provinceName) && provinceName != null ? Convert.ToString(provinceName) ?? string.Empty : string.Empty,
                        RegionName = record.TryGetValue("region_name", out var regionName) && regionName != null ? Convert.ToString(regionName) ?? string.Empty : string.Empty,
                        Country = record.TryGetValue("country", out var country) && country != null ? Convert.ToString(country) ?? string.Empty : string.Empty
                    };

                    customerReports.Add(report);
                }
                return customerReports;
            }
        }

        /// <summary>
        /// Returns up to ten corporate accounts in the store and date range, ranked by total bill,
        /// highest first. Only invoices whose referal_or_corp is exactly 'Corporate' and whose
        /// account_type equals corporateType are counted, and they are grouped by the corporate id.
        /// For example, totals of 500, 300 and 900 come back in the order 900, 500, 300. The order
        /// of equal totals is not fixed.
        /// </summary>
        public List<CustomerCorporateReportModel> CustomerCorporateReport(string activeStoreId, string dateFrom, string dateTo, string corporateType)
        {
            var customerCorporateReports = new List<CustomerCorporateReportModel>();
            string dbName = AppConstants.DATABASE_NAME;
            // ORDER BY uses the alias total_bill, which refers to the SUM and not to a single
            // invoice's bill. LIMIT is applied after that ordering.
            string queryStr = @$"
                SELECT
                    MIN(inv.branch_code) AS branch_code,
                        MIN(inv.branch_name) AS branch_name,
                        SUM(inv.total_bill) AS total_bill,
                        MIN(inv.id) AS id,
                        MIN(inv.referal_or_corp_id) AS corporate_id,
                        MIN(inv.referral_or_corp_name) AS corporate_name,
                        MIN(inv.account_type) AS account_type
                    FROM {dbName} AS inv
                    WHERE inv.store_id = $activeStoreId
                    AND inv.date BETWEEN $dateFrom AND $dateTo
                    AND inv.type = 'invoice'
                    AND inv.referal_or_corp = 'Corporate'
                    AND inv.account_type = $corporateType
                    GROUP BY inv.referal_or_corp_id
                    ORDER BY total_bill DESC LIMIT 10";

            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("activeStoreId", activeStoreId)
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("corporateType", corporateType);
                var result = query.Execute();

                var resultData = result.Select(r => r.ToDictionary()).ToList();

                // The list keeps the order of the query, so the first element is the largest
                // account.
                foreach (var record in resultData)
                {
                    var report = new CustomerCorporateReportModel
                    {
                        TotalBill = record.TryGetValue("total_bill", out var totalBill) && totalBill != null ? Convert.ToDouble(totalBill) : 0.0,
                        BranchName = record.TryGetValue("branch_name", out var branchName) && branchName != null ? Convert.ToString(branchName) ?? string.Empty : string.Empty,
                        BranchCode = record.TryGetValue("branch_code", out var branchCode) && branchCode != null ? Convert.ToString(branchCode) ?? string.Empty : string.Empty,
                        CorporateId = record.TryGetValue("corporate_id", out var corporateId) && corporateId != null ? Convert.ToString(corporateId) ?? string.Empty : string.Empty,
                        CorporateName = record.TryGetValue("corporate_name", out var corporateName) && corporateName != null ? Convert.ToString(corporateName) ?? string.Empty : string.Empty,
                        AccountType = record.TryGetValue("account_type", out var accountType) && accountType != null ? Convert.ToString(accountType) ?? string.Empty : string.Empty
                    };
                    customerCorporateReports.Add(report);
                }
                return customerCorporateReports;
            }
        }
        /// <summary>
        /// Builds the customer summary for the active store. It first finds the branch document
        /// whose code equals activeStoreId and whose status is 'Active', then runs the helper
        /// queries to fill the counts and totals. If no such branch exists, the helpers are not
        /// called and an empty list is returned.
        /// </summary>
        public List<CustomerReportModel> CustomerReport(string activeStoreId, string dateFrom, string dateTo)
        {
            var customerReports = new List<CustomerReportModel>();
            string dbName = AppConstants.DATABASE_NAME;
            // The branch code here is matched with the same value that invoices carry in store_id
            // and customers carry in branch_id.
            string queryStr = @$"
                SELECT store.code, store.mall
                    FROM {dbName} AS store
                    WHERE store.type = 'branch' AND store.code = $activeStoreId AND store.status = 'Active' ORDER BY store.code ASC";

            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("activeStoreId", activeStoreId);
                var result = query.Execute();
                var resultData = result.Select(r => r.ToDictionary()).ToList();

                foreach (var record in resultData)
                {
                    // Rows without a code are skipped.
                    if (record.TryGetValue("code", out var storeData) && storeData != null)
                    {
                        var ctr = 1;
                        // The row holds only the selected code and mall keys. Serialising it and
                        // reading it back fills just those two fields of BranchModel.
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(record);
                        var storeObj = JsonConvert.DeserializeObject<BranchModel>(json);

                        // Each helper runs its own query, so every report row costs several more
                        // queries. The helpers do not depend on each other. The overall customer
                        // counts ignore the date range, while sales, invoice counts and new
                        // customers use it.
                        var totalSales = GetTheTotalSales(activeStoreId, dateFrom, dateTo);
                        var totalInv = GetTheTotalInv(activeStoreId, dateFrom, dateTo);
                        var totalCustomers = GetTotalCustomer(activeStoreId);
                        var totalCustomersWithEmail = GetTotalCustomerEmail(activeStoreId);
                        var totalCustomersNew = GetTotalCustomerNew(activeStoreId, dateFrom, dateTo);
                        var totalCustomersSales = GetTotalCustomerSales(activeStoreId, dateFrom, dateTo);
                        var totalCustomersSalesWithEmail = GetSalesNewCustomersEmail(activeStoreId, dateFrom, dateTo);

                        var report = new CustomerReportModel
                        {
                            ctr = ctr,
                            StoreCode = storeObj?.Code,
                            StoreName = storeObj?.Mall,
                            TotalSales = totalSales,
                            TotalInvoices = totalInv,
                            OverallCustomer = totalCustomers,
                            OverallCustomerEmail = totalCustomersWithEmail,
                            NewCustomer = totalCustomersNew,
                            SalesNewCustomer = totalCustomersSales,
                            SalesNewCustomerEmail = totalCustomersSalesWithEmail
                        };
                        customerReports.Add(report);

                        ctr++;
                    }
                }
            }

            return customerReports;
        }
        /// <summary>
        /// Adds up sub_total, not total_bill, over the store's invoices in the date range. It
        /// returns 0 when there are no rows, when total is missing or null, or when the value
        /// cannot be converted to a double.
        /// </summary>
        public double GetTheTotalSales(string activeStoreId, string dateFrom, string dateTo)
        {
            string dbName = AppConstants.DATABASE_NAME;
            string queryStr = @$"
            SELECT SUM(invoice.sub_total) AS total
            FROM {dbName} AS invoice
            WHERE invoice.type = 'invoice'
            AND invoice.date BETWEEN $dateFrom AND $dateTo
            AND invoice.store_id = $activeStoreId";

            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("activeStoreId", activeStoreId)
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo);
                var result = query.Execute();
                var resultData = result.Select(r => r.ToDictionary()).ToList();

                // An aggregate with no GROUP BY normally returns a single row. The count check
                // also covers an empty result.
                if (resultData.Count > 0)
                {
                    if (resultData[0].TryGetValue("total", out var value) && value != null)
                    {
                        // Conversion errors such as a bad format or overflow are caught and
                        // reported as 0.
                        try
                        {
                            return Convert.ToDouble(value);
                        }
                        catch
                        {
                            return 0;
                        }
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Counts the store's invoices in the date range. COUNT(expr) skips documents where
        /// sub_total is missing or null. For example, three invoices, one of them without
        /// sub_total, give 2. Conversion failures give 0.
        /// </summary>
        public long GetTheTotalInv(string activeStoreId, string dateFrom, string dateTo)
        {
            long totalBills = 0;
            string dbName = AppConstants.DATABASE_NAME;
            string queryStr = @$"
                SELECT COUNT(invoice.sub_total) AS total
                FROM {dbName} AS invoice
                WHERE invoice.type = 'invoice'
                  AND invoice.date BETWEEN $dateFrom AND $dateTo
                  AND invoice.store_id = $activeStoreId";

            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("activeStoreId", activeStoreId)
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo);
                var result = query.Execute();
                var resultData = result.Select(r => r.ToDictionary()).ToList();

                if (resultData.Count > 0)
                {
                    if (resultData[0].TryGetValue("total", out var value) && value != null)
                    {
                        try
                        {
                            // A non-integer value is rounded to the nearest whole number, with
                            // ties going to the even one.
                            totalBills = Convert.ToInt64(value);
                        }
                        catch
                        {
                            totalBills = 0;
                        }
                    }
                }
                return totalBills;
            }
        }

        /// <summary>
        /// Counts customer documents whose branch_id is the store, with no date filter. Documents
        /// without customer_id are not counted, because COUNT ignores missing and null values.
        /// </summary>
        public long GetTotalCustomer(string activeStoreId)
        {
            long totalCustomers = 0;
            string dbName = AppConstants.DATABASE_NAME;
            string queryStr = @$"
                SELECT COUNT(c.customer_id) AS total
                FROM {dbName} AS c
                WHERE c.type = 'customer'
                  AND c.branch_id = $activeStoreId";

            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("activeStoreId", activeStoreId);
                var result = query.Execute();
                var resultData = result.Select(r => r.ToDictionary()).ToList();

                // No row or a null total leaves the count at its starting value of 0.
                if (resultData.Count > 0)
                {
                    if (resultData[0].TryGetValue("total", out var value) && value != null)
                    {
                        try
                        {
                            totalCustomers = Convert.ToInt64(value);
                        }
                        catch
                        {
                            totalCustomers = 0;
                        }
                    }
                }
                return totalCustomers;
            }
        }

        /// <summary>
        /// Same count as GetTotalCustomer, limited to customers whose email is not an empty string.
        /// A missing or null email makes the comparison something other than true, so those
        /// customers are left out as well.
        /// </summary>
        public long GetTotalCustomerEmail(string activeStoreId)
        {
            long totalCustomers = 0;
            string dbName = AppConstants.DATABASE_NAME;
            string queryStr = @$"
                SELECT COUNT(c.customer_id) AS total
                FROM {dbName} AS c
                WHERE c.type = 'customer'
                  AND c.branch_id = $activeStoreId
                  AND c.email != ''";

            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("activeStoreId", activeStoreId);
                var result = query.Execute();
                var resultData = result.Select(r => r.ToDictionary()).ToList();

                if (resultData.Count > 0)
                {
                    if (resultData[0].TryGetValue("total", out var value) && value != null)
                    {
                        try
                        {
                            totalCustomers = Convert.ToInt64(value);
                        }
                        catch
                        {
                            totalCustomers = 0;
                        }
                    }
                }
                return totalCustomers;
            }
        }

        /// <summary>
        /// Counts the store's customers whose created_date falls inclusively between the bounds.
        /// The comparison is done on text, so the bounds must use the same sortable format as the
        /// stored created_date values.
        /// </summary>
        public long GetTotalCustomerNew(string activeStoreId, string dateFrom, string dateTo)
        {
            long totalCustomers = 0;
            string dbName = AppConstants.DATABASE_NAME;
            string queryStr = @$"
                SELECT COUNT(c.customer_id) AS total
                FROM {dbName} AS c
                WHERE c.type = 'customer'
                  AND c.branch_id = $activeStoreId
                  AND c.created_date BETWEEN $dateFrom AND $dateTo";

            using (var query = _collection.CreateQuery(queryStr))
            {
                query.Parameters = new Parameters()
                    .SetString("activeStoreId", activeStoreId)
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo);
                var result = query.Execute();
                var resultData = result.Select(r => r.ToDictionary()).ToList();

                if (resultData.Count > 0)
                {
                    if (resultData[0].TryGetValue("total", out var value) && value != null)
                    {
                        // Conversion failures are caught and reported as 0, as in the other count
                        // helpers.
                        try
                        {
                            totalCustomers = Convert.ToInt64(value);
                        }
                        catch
                        {
                            totalCustomers = 0;
                        }
                    }
                }
                return totalCustomers;
            }
        }
    }
}
