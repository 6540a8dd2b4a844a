/*
 * Builds the figures for a store's top-performance report from invoice documents in a Couchbase
 * Lite database, using SQL++ queries run through _collection. TopPerformanceReport routes a
 * dimension name to one query method. The Store, Customer, Referral, Associate, Corporate, Item
 * and Service methods each sum a money field, group by that dimension's key and keep groups whose
 * sum passes a comparison against a threshold. Each then turns every row into a dictionary with a
 * 1-based rank. ToComparisonOperator and ToThresholdAmount check the operator and the threshold
 * while the query is being built, before it runs. Two further methods each return a single sum of
 * sales tied to customers created in a date range.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using GalvoLin.Modules;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;


namespace GalvoLin.Repositories
{
    public partial class StoreReportRepo
    {
        /// <summary>
        /// Sums sub_total over the store's invoices whose customer document was created between
        /// dateFrom and dateTo. The range tests customer.created_date, not the invoice date.
        /// Because the WHERE clause tests a field of the joined customer, an invoice with no
        /// matching customer document does not satisfy the range and is left out of the sum.
        /// </summary>
        public double GetTotalCustomerSales(string activeStoreId, string dateFrom, string dateTo)
        {
            double totalSubTotal = 0;
            var dbName = AppConstants.DATABASE_NAME;

            // BETWEEN includes both bounds. The dates are bound as strings, so they only order
            // correctly when they have the same format as the stored values.
            var query = $@"
                SELECT SUM(invoice.sub_total) AS total
                FROM {dbName} AS invoice
                LEFT JOIN {dbName} AS customer
                  ON invoice.cus_id = customer.customer_id
                 AND customer.type = 'customer'
                WHERE invoice.type = 'invoice'
                  AND customer.created_date BETWEEN $dateFrom AND $dateTo
                  AND invoice.store_id = $activeStoreId";

            // The using declaration disposes the query when the method returns. The rows are
            // copied into dictionaries before that happens.
            using var q = _collection.CreateQuery(query);
            // Null arguments are bound as empty strings, so every named parameter in the query
            // always has a value.
            q.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "")
                .SetString("activeStoreId", activeStoreId ?? "");
            var rows = q.Execute().Select(r => r.ToDictionary()).ToList();

            // An aggregate with no GROUP BY gives at most one row. A null total, a missing key or
            // no row at all leaves the result at 0.
            if (rows.Count > 0 && rows[0].TryGetValue("total", out var totalObj) && totalObj != null)
            {
                // A total that cannot be converted to a double also yields 0, so this method does
                // not throw on a bad value.
                try { totalSubTotal = Convert.ToDouble(totalObj); }
                catch { totalSubTotal = 0; }
            }

            return totalSubTotal;
        }

        /// <summary>
        /// Uses the same join and date rule as GetTotalCustomerSales, and additionally drops
        /// customers whose email is the empty string. It returns 0 directly when the total is
        /// missing or null, and also when it cannot be converted.
        /// </summary>
        public double GetSalesNewCustomersEmail(string activeStoreId, string dateFrom, string dateTo)
        {
            var dbName = AppConstants.DATABASE_NAME;

            var query = $@"
                SELECT SUM(invoice.sub_total) AS total
                FROM {dbName} AS invoice
                LEFT JOIN {dbName} AS customer
                  ON invoice.cus_id = customer.customer_id
                 AND customer.type = 'customer'
                WHERE invoice.type = 'invoice'
                  AND customer.created_date BETWEEN $dateFrom AND $dateTo
                  AND invoice.store_id = $activeStoreId
                  AND customer.email != ''";

            using var q = _collection.CreateQuery(query);
            q.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "")
                .SetString("activeStoreId", activeStoreId ?? "");
            var rows = q.Execute().Select(r => r.ToDictionary()).ToList();

            if (rows.Count > 0 && rows[0].TryGetValue("total", out var totalObj) && totalObj != null)
            {
                try { return Convert.ToDouble(totalObj); }
                catch { return 0; }
            }

            return 0;
        }



        /// <summary>
        /// The dimension is matched exactly and case-sensitively, so "store" returns an empty list.
        /// An unknown dimension also returns an empty list, not an error. Only Customer, Item,
        /// Service and Dry Cleaners receive the caller's sort; the other dimensions use their own
        /// fixed order.
        /// </summary>
        public List<Dictionary<string, object>> TopPerformanceReport(string activeStoreId, string dateFrom, string dateTo, string dimension, string filterCondition, string amountOrValue, string sort)
        {
            var dbName = AppConstants.DATABASE_NAME;

            // Each branch returns the callee's list directly, so later checks are skipped.
            // filterCondition and amountOrValue are validated inside the callee. An invalid
            // operator or amount therefore throws only for a recognised dimension; an unknown
            // dimension returns the empty list without checking them.
            if (dimension == "Store")
            {
                return GetTopStores(activeStoreId, dateFrom, dateTo, filterCondition, amountOrValue);
            }

            if (dimension == "Customer")
            {
                return GetTopCustomers(activeStoreId, dateFrom, dateTo, filterCondition, amountOrValue, sort);
            }

            if (dimension == "Referral")
            {
                return GetTopReferral(activeStoreId, dateFrom, dateTo, filterCondition, amountOrValue);
            }

            if (dimension == "Associate")
            {
                return GetTopEmployee(activeStoreId, dateFrom, dateTo, filterCondition, amountOrValue);
            }

            if (dimension == "Corporate")
            {
                return GetTheCorporate(activeStoreId, dateFrom, dateTo, filterCondition, amountOrValue);
            }
            if (dimension == "Item")
            {
                return GetTopItems(activeStoreId, dateFrom, dateTo, filterCondition, amountOrValue, sort);
            }
            if (dimension == "Service")
            {
                return GetTopService(activeStoreId, dateFrom, dateTo, filterCondition, amountOrValue, sort);
            }

            if (dimension == "Department")
            {
                return GetTopDepartment(activeStoreId, dateFrom, dateTo, filterCondition, amountOrValue, "DESC");
            }
            if (dimension == "Dry Cleaners")
            {
                return GetTopDryCleaners(activeStoreId, dateFrom, dateTo, filterCondition, amountOrValue, sort);
            }

            return new List<Dictionary<string, object>>();
        }


        /// <summary>
        /// The query is limited to one store_id and grouped by it, so the list has at most one row,
        /// ranked 1. The store's details come from the joined 'branch' document whose code equals
        /// the invoice's store_id. When no such document matches, those fields come back as empty
        /// strings.
        /// </summary>
        public List<Dictionary<string, object>> GetTopStores(string activeStoreId, string dateFrom, string dateTo, string filterCondition, string amountOrValue)
        {
            var dbName = AppConstants.DATABASE_NAME;
            var result = new List<Dictionary<string, object>>();

            // MIN gives one value per group for each joined column. Example: filterCondition ">="
            // with amountOrValue "500" keeps the store only if its summed sub_total is at least
            // 500. Otherwise the list is empty.
            var query = $@"
                SELECT
                    SUM(inv.sub_total)   AS total_amount,
                    MIN(store.code)      AS code,
                    MIN(store.mall)      AS mall,
                    MIN(store.telephone) AS telephone,
                    MIN(store.contact)   AS contact,
                    MIN(store.province)  AS province
                FROM {dbName} AS inv
                LEFT JOIN {dbName} AS store
                  ON store.code = inv.store_id
                 AND store.type = 'branch'
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $activeStoreId
                GROUP BY inv.store_id
                HAVING SUM(inv.sub_total) {ToComparisonOperator(filterCondition)} $amount
                ORDER BY total_amount DESC";

            using var q = _collection.CreateQuery(query);
            // ToThresholdAmount runs here, after the operator has already been checked while the
            // query text was built. Either check can throw ArgumentException.
            q.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "")
                .SetString("activeStoreId", activeStoreId ?? "")
                .SetDouble("amount", ToThresholdAmount(amountOrValue));
            // Rows are taken in the query's ORDER BY order, and the rank below follows that order.
            var rows = q.Execute().Select(r => r.ToDictionary()).ToList();

            int ctr = 1;
            foreach (var row in rows)
            {
                // A missing or null column becomes an empty string, so string fields in the output
                // are never null.
                var code = row.TryGetValue("code", out var codeObj) && codeObj != null ? Convert.ToString(codeObj) ?? "" : "";
                var mall = row.TryGetValue("mall", out var mallObj) && mallObj != null ? Convert.ToString(mallObj) ?? "" : "";
                var telephone = row.TryGetValue("telephone", out var telObj) && telObj != null ? Convert.ToString(telObj) ?? "" : "";
                var contact = row.TryGetValue("contact", out var contactObj) && contactObj != null ? Convert.ToString(contactObj) ?? "" : "";
                var province = row.TryGetValue("province", out var provinceObj) && provinceObj != null ? Convert.ToString(provinceObj) ?? "" : "";
                // The total is converted without a try block, so a non-numeric total_amount throws
                // here. A missing or null total becomes 0.
                var totalAmount = row.TryGetValue("total_amount", out var totalObj) && totalObj != null ? Convert.ToDouble(totalObj) : 0;

                // The output dictionaries use ordinal comparison, so readers must use the exact
                // lower-case keys.
                result.Add(new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    ["ctr"] = ctr,
                    ["code"] = code,
                    ["mall"] = mall,
                    ["telephone"] = telephone,
                    ["province"] = province,
                    ["contact"] = contact,
                    ["total_amount"] = totalAmount
                });

                ctr++;
            }

            return result;
        }

        /// <summary>
        /// Groups the store's invoices by cus_id and ranks customers by summed sub_total. Name,
        /// email and telephone come from the invoices themselves, not from a customer document.
        /// When they differ across one customer's invoices, MIN reports the lowest value.
        /// </summary>
        public List<Dictionary<string, object>> GetTopCustomers(string activeStoreId, string dateFrom, string dateTo, string filterCondition, string amountOrValue, string sort)
        {
            var dbName = AppConstants.DATABASE_NAME;
            var result = new List<Dictionary<string, object>>();

            // The sort argument is trimmed and compared case-insensitively. " desc " gives DESC;
            // null, "ASC" or any other text gives ASC. Only those two words ever reach the query
            // text.
            var query = $@"
                SELECT
                    SUM(inv.sub_total)      AS total_amount,
                    MIN(inv.cus_id)         AS cus_id,
                    MIN(inv.customer)       AS customer,
                    MIN(inv.customer_email) AS customer_email,
                    MIN(inv.customer_tel)   AS customer_tel
                FROM {dbName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $activeStoreId
                GROUP BY inv.cus_id
                HAVING SUM(inv.sub_total) {ToComparisonOperator(filterCondition)} $amount
                ORDER BY total_amount {(string.Equals(sort?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC")}";

            using var q = _collection.CreateQuery(query);
            q.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "")
                .SetString("activeStoreId", activeStoreId ?? "")
                .SetDouble("amount", ToThresholdAmount(amountOrValue));
            var rows = q.Execute().Select(r => r.ToDictionary()).ToList();

            int ctr = 1;
            foreach (var row in rows)
            {
                var cusId = row.TryGetValue("cus_id", out var cusIdObj) && cusIdObj != null ? Convert.ToString(cusIdObj) ?? "" : "";
                var customer = row.TryGetValue("customer", out var customerObj) && customerObj != null ? Convert.ToString(customerObj) ?? "" : "";
                var customerEmail = row.TryGetValue("customer_email", out var emailObj) && emailObj != null ? Convert.ToString(emailObj) ?? "" : "";
                var customerTel = row.TryGetValue("customer_tel", out var telObj) && telObj != null ? Convert.ToString(telObj) ?? "" : "";
                var totalAmount = row.TryGetValue("total_amount", out var totalObj) && totalObj != null ? Convert.ToDouble(totalObj) : 0;

                // The keys are renamed for output: cus_id becomes customer_id, customer becomes
                // customer_name and customer_tel becomes customer_telephone. ctr++ gives 1 to the
                // first row.
                result.Add(new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    ["ctr"] = ctr++,
                    ["customer_id"] = cusId,
                    ["customer_name"] = customer,
                    ["customer_email"] = customerEmail,
                    ["customer_telephone"] = customerTel,
                    ["total_amount"] = totalAmount
                });
            }

            return result;
        }

        /// <summary>
        /// Counts only invoices marked 'Referral', grouped by referal_or_corp_id and ranked by
        /// summed sub_total with the largest first. The display name is the MIN of
        /// referral_or_corp_name within each group.
        /// </summary>
        public List<Dictionary<string, object>> GetTopReferral(string activeStoreId, string dateFrom, string dateTo, string filterCondition, string amountOrValue)
        {
            var dbName = AppConstants.DATABASE_NAME;
            var result = new List<Dictionary<string, object>>();

            var query = $@"
                SELECT
                    SUM(inv.sub_total)             AS total_amount,
                    MIN(inv.referal_or_corp_id)    AS referal_or_corp_id,
                    MIN(inv.referral_or_corp_name) AS title
                FROM {dbName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $activeStoreId
                  AND inv.referal_or_corp = 'Referral'
                GROUP BY inv.referal_or_corp_id
                HAVING SUM(inv.sub_total) {ToComparisonOperator(filterCondition)} $amount
                ORDER BY total_amount DESC";

            using var q = _collection.CreateQuery(query);
            q.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "")
                .SetString("activeStoreId", activeStoreId ?? "")
                .SetDouble("amount", ToThresholdAmount(amountOrValue));
            var rows = q.Execute().Select(r => r.ToDictionary()).ToList();

            int ctr = 1;
            foreach (var row in rows)
            {
                var referalOrCorpId = row.TryGetValue("referal_or_corp_id", out var corpIdObj) && corpIdObj != null ? Convert.ToString(corpIdObj) ?? "" : "";
                var title = row.TryGetValue("title", out var titleObj) && titleObj != null ? Convert.ToString(titleObj) ?? "" : "";
                var totalAmount = row.TryGetValue("total_amount", out var totalObj) && totalObj != null ? Convert.ToDouble(totalObj) : 0;

                // The output keys are referral_or_corp_id and referral_name, spelled with a double
                // r, while the source field is referal_or_corp_id.
                result.Add(new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    ["ctr"] = ctr++,
                    ["referral_or_corp_id"] = referalOrCorpId,
                    ["referral_name"] = title,
                    ["total_amount"] = totalAmount
                });
            }

            return result;
        }

        /// <summary>
        /// Groups the store's invoices by employee_id. employee_id and employee_name come from the
        /// invoices; email, address, contact and job_class come from the joined 'employee'
        /// document.
        /// </summary>
        public List<Dictionary<string, object>> GetTopEmployee(string activeStoreId, string dateFrom, string dateTo, string filterCondition, string amountOrValue)
        {
            var dbName = AppConstants.DATABASE_NAME;
            var result = new List<Dictionary<string, object>>();

            // The job_class condition is part of the LEFT JOIN, not the WHERE clause. An invoice
            // whose employee has job_class 'Universal' still counts toward the total, but its
            // joined fields come back as empty strings.
            var query = $@"
                SELECT
                    SUM(inv.sub_total)               AS total_amount,
                    MIN(employee.employee_email)     AS employee_email,
                    MIN(employee.employee_address)   AS employee_address,
                    MIN(employee.user_contact_1)     AS user_contact_1,
                    MIN(inv.employee_id)             AS employee_id,
                    MIN(inv.employee_name)           AS employee_name,
                    MIN(employee.job_class)          AS job_class
                FROM {dbName} AS inv
                LEFT JOIN {dbName} AS employee
                    ON employee.employee_id = inv.employee_id
                    AND employee.type = 'employee'
                    AND employee.job_class != 'Universal'
                WHERE inv.type = 'invoice'
                    AND inv.date BETWEEN $dateFrom AND $dateTo
                    AND inv.store_id = $activeStoreId
                GROUP BY inv.employee_id
                HAVING SUM(inv.sub_total) {ToComparisonOperator(filterCondition)} $amount
                ORDER BY total_amount DESC";
            using var q = _collection.CreateQuery(query);
            q.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "")
                .SetString("activeStoreId", activeStoreId ?? "")
                .SetDouble("amount", ToThresholdAmount(amountOrValue));
            var rows = q.Execute().Select(r => r.ToDictionary()).ToList();

            int ctr = 1;
            foreach (var row in rows)
            {
                var employeeEmail = row.TryGetValue("employee_email", out var emailObj) && emailObj != null ? Convert.ToString(emailObj) ?? "" : "";
                var employeeAddress = row.TryGetValue("employee_address", out var addrObj) && addrObj != null ? Convert.ToString(addrObj) ?? "" : "";
                var userContact1 = row.TryGetValue("user_contact_1", out var contactObj) && contactObj != null ? Convert.ToString(contactObj) ?? "" : "";
                var employeeId = row.TryGetValue("employee_id", out var idObj) && idObj != null ? Convert.ToString(idObj) ?? "" : "";
                var employeeName = row.TryGetValue("employee_name", out var nameObj) && nameObj != null ? Convert.ToString(nameObj) ?? "" : "";
                var jobClass = row.TryGetValue("job_class", out var jobObj) && jobObj != null ? Convert.ToString(jobObj) ?? "" : "";
                var totalAmount = row.TryGetValue("total_amount", out var totalObj) && totalObj != null ? Convert.ToDouble(totalObj) : 0;

                result.Add(new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    ["ctr"] = ctr++,
                    ["employee_email"] = employeeEmail,
                    ["employee_address"] = employeeAddress,
                    ["user_contact_1"] = userContact1,
                    ["employee_id"] = employeeId,
                    ["employee_name"] = employeeName,
                    ["job_class"] = jobClass,
                    ["total_amount"] = totalAmount
                });
            }

            return result;
        }

        /// <summary>
        /// Mirrors GetTopReferral for invoices marked 'Corporate', and adds the MIN of account_type
        /// for each group.
        /// </summary>
        public List<Dictionary<string, object>> GetTheCorporate(string activeStoreId, string dateFrom, string dateTo, string filterCondition, string amountOrValue)
        {
            var dbName = AppConstants.DATABASE_NAME;
            var result = new List<Dictionary<string, object>>();

            var query = $@"
                SELECT
                    SUM(inv.sub_total)             AS total_amount,
                    MIN(inv.referal_or_corp_id)    AS referal_or_corp_id,
                    MIN(inv.referral_or_corp_name) AS title,
                    MIN(inv.account_type)          AS account_type
                FROM {dbName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $activeStoreId
                  AND inv.referal_or_corp = 'Corporate'
                GROUP BY inv.referal_or_corp_id
                HAVING SUM(inv.sub_total) {ToComparisonOperator(filterCondition)} $amount
                ORDER BY total_amount DESC";

            using var q = _collection.CreateQuery(query);
            q.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "")
                .SetString("activeStoreId", activeStoreId ?? "")
                .SetDouble("amount", ToThresholdAmount(amountOrValue));
            var rows = q.Execute().Select(r => r.ToDictionary()).ToList();

            int ctr = 1;
            foreach (var row in rows)
            {
                var referalOrCorpId = row.TryGetValue("referal_or_corp_id", out var corpIdObj) && corpIdObj != null ? Convert.ToString(corpIdObj) ?? "" : "";
                var title = row.TryGetValue("title", out var titleObj) && titleObj != null ? Convert.ToString(titleObj) ?? "" : "";
                var accountType = row.TryGetValue("account_type", out var accountTypeObj) && accountTypeObj != null ? Convert.ToString(accountTypeObj) ?? "" : "";
                var totalAmount = row.TryGetValue("total_amount", out var totalObj) && totalObj != null ? Convert.ToDouble(totalObj) : 0;

                // Unlike GetTopReferral, the output keeps the source spellings referal_or_corp_id
                // and title as keys.
                result.Add(new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    ["ctr"] = ctr++,
                    ["referal_or_corp_id"] = referalOrCorpId,
                    ["title"] = title,
                    ["account_type"] = accountType,
                    ["total_amount"] = totalAmount
                });
            }

            return result;
        }

        /// <summary>
        /// Ranks individual items by summed item_total, grouped by item_id. When one item appears
        /// under several services or departments, its single row reports the MIN service and
        /// department names. Only rank, service, department, item name and total are returned.
        /// </summary>
        public List<Dictionary<string, object>> GetTopItems(string branchId, string dateFrom, string dateTo, string filterCondition, string amountOrValue, string sort = "DESC")
        {
            var dbName = AppConstants.DATABASE_NAME;
            var result = new List<Dictionary<string, object>>();

            // Normalize sort: Only allow proper Couchbase sort orders, for safety (DESC default)
            sort = string.Equals(sort, "ASC", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC";

            // Each UNNEST produces one row per service and then one per item. The sum therefore
            // runs over item_total at item level. Example: one invoice with two services holding 3
            // and 2 items contributes 5 rows. Only the given store's invoices count.
            var query = $@"
                SELECT
                    SUM(inst.item_total)        AS total_amount,
                    MIN(inst.department_name)   AS department,
                    MIN(inst.item_name)         AS item_name,
                    MIN(ins.service_name)       AS service
                FROM {dbName} AS inv
                UNNEST inv.invoice_services AS ins
                UNNEST ins.item_list        AS inst
                WHERE inv.type = 'invoice'
                    AND inv.date BETWEEN $dateFrom AND $dateTo
                    AND inv.store_id = $branchId
                GROUP BY inst.item_id
                HAVING SUM(inst.item_total) {ToComparisonOperator(filterCondition)} $amount
                ORDER BY total_amount {sort}";

            using var q = _collection.CreateQuery(query);
            // The store is bound as $branchId here, not $activeStoreId, so the parameter name must
            // match the query text above.
            q.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "")
                .SetString("branchId", branchId ?? "")
                .SetDouble("amount", ToThresholdAmount(amountOrValue));
            var rows = q.Execute().Select(r => r.ToDictionary()).ToList();

            int ctr = 1;
            foreach (var row in rows)
            {
                // Always ensure string and numeric values, never null for UI
                var service = row.TryGetValue("service", out var serviceObj) && serviceObj != null ? Convert.ToString(serviceObj) ?? "" : "";
                var department = row.TryGetValue("department", out var depObj) && depObj != null ? Convert.ToString(depObj) ?? "" : "";
                var itemName = row.TryGetValue("item_name", out var itemObj) && itemObj != null ? Convert.ToString(itemObj) ?? "" : "";
                var totalAmount = row.TryGetValue("total_amount", out var totalObj) && totalObj != null ? Convert.ToDouble(totalObj) : 0;

                // Every row carries the same five keys, so a table bound to this list can rely on
                // all of them being present.
                result.Add(new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    ["ctr"] = ctr++,
                    ["service"] = service,
                    ["department"] = department,
                    ["item_name"] = itemName,
                    ["total_amount"] = totalAmount
                });
            }

            return result;
        }


        /// <summary>
        /// Ranks services by summed total_bill, grouped by service_id. The name shown is the MIN
        /// service_name across entries that share an id. Sort normalisation works as in
        /// GetTopItems: anything other than "ASC", ignoring case, becomes DESC.
        /// </summary>
        public List<Dictionary<string, object>> GetTopService(string branchId, string dateFrom, string dateTo, string filterCondition, string amountOrValue, string sort = "DESC")
        {
            var dbName = AppConstants.DATABASE_NAME;
            var result = new List<Dictionary<string, object>>();

            // Normalize sort: Only allow proper Couchbase sort orders, for safety (DESC default)
            sort = string.Equals(sort, "ASC", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC";

            // Totals are taken from each service's total_bill, one row per service entry, grouped
            // by service_id. Only the given store's invoices count.
            var query = $@"
                SELECT
                    SUM(ins.total_bill)  AS total_amount,
                    MIN(ins.service_name) AS service
                FROM {dbName} AS inv
                UNNEST inv.invoice_services AS ins
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $branchId
                GROUP BY ins.service_id
                HAVING SUM(ins.total_bill) {ToComparisonOperator(filterCondition)} $amount
                ORDER BY total_amount {sort}";

            using var q = _collection.CreateQuery(query);
            q.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "")
                .SetString("branchId", branchId ?? "")
                .SetDouble("amount", ToThresholdAmount(amountOrValue));
            var rows = q.Execute().Select(r => r.ToDictionary()).ToList();

            int ctr = 1;
            foreach (var row in rows)
            {
                var service = row.TryGetValue("service", out var serviceObj) && serviceObj != null ? Convert.ToString(serviceObj) ?? "" : "";
                // As in the other methods, a non-numeric total throws here, while a null or
                // missing total becomes 0.
                var totalAmount = row.TryGetValue("total_amount", out var totalObj) && totalObj != null ? Convert.ToDouble(totalObj) : 0;

                result.Add(new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    ["ctr"] = ctr++,
                    ["service"] = service,
                    ["total_amount"] = totalAmount
                });
            }

            return result;
        }

        /// <summary>
        /// The result is written straight into the HAVING clause as text, so only these eight
        /// literal operators can reach it. Surrounding whitespace is trimmed first: " &gt;= "
        /// becomes "&gt;=". A null or unlisted value falls to the default case and throws.
        /// </summary>
        private static string ToComparisonOperator(string filterCondition)
        {
            var op = filterCondition?.Trim();
            switch (op)
            {
                case "=":
                case "==":
                case "!=":
                case "<>":
                case "<":
                case "<=":
                case ">":
                case ">=":
                    return op;
                default:
                    throw new ArgumentException("Unsupported comparison operator.", nameof(filterCondition));
            }
        }

        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Float, which accepts a sign, a
        /// decimal point and an exponent but not group separators. "1500.5" gives 1500.5 and "1e3"
        /// gives 1000, while "1,500", an empty string or null throws ArgumentException.
        /// </summary>
        private static double ToThresholdAmount(string amountOrValue)
        {
            if (double.TryParse(amountOrValue?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var amount))
                return amount;
            throw new ArgumentException("Amount must be numeric.", nameof(amountOrValue));
        }
    }
}
