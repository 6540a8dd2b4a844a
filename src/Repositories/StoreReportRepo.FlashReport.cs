/*
 * Builds the rows of a per-branch sales flash report from the Couchbase Lite collection in
 * _collection, which every method here queries. RegionBranches finds the active region of the
 * caller's store and adds one header row per matching region. It then adds one metric row per
 * active branch in that region, filled by many per-store helper calls over the same date range.
 * The invoice helpers each run a parameterized query for one store's invoices between two date
 * strings. They map each row to an InvoiceModel through a JSON round trip and sum TotalBill over
 * its service lines. The split helpers return a two-element list, amount first and its percentage
 * of a passed-in total second, and RegionBranches reads them by index.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models;
using GalvoLin.Modules;
using GalvoLin.RequestModels;
using Newtonsoft.Json;

namespace GalvoLin.Repositories
{
    public partial class StoreReportRepo
    {
        /// <summary>
        /// Returns a flat list in which each region's header row is directly followed by that
        /// region's branch rows. A header has only a code and name set, so consumers must tell
        /// headers from branches by position or by the empty metric fields. If no region matches,
        /// the list is empty; if a region has no active branches, only its header appears.
        /// </summary>
        public List<FlashReportModel> RegionBranches(FlashReportFormRequest request, string activeStoreId)
        {
            var databaseName = AppConstants.DATABASE_NAME;

            List<FlashReportModel> branchItems = new List<FlashReportModel>();
            // Missing dates become empty strings and are passed unchanged to every helper below,
            // which binds them into BETWEEN as text.
            var date_from = request.date_from ?? string.Empty;
            var date_to = request.date_to ?? string.Empty;

            // Query the region of the active store
            using var regionQuery = _collection.CreateQuery($@"
                SELECT r.region_name, r.region_code, r.region_id
                FROM {databaseName} AS r   
                JOIN {databaseName} AS s ON s.region = r.region_id AND s.type = 'branch'
                WHERE s.code = $storeId AND r.type = 'region' AND r.status = 'Active'
                ORDER BY r.region_code ASC
            ");
            // The store code is bound as a parameter, and only the database name is interpolated
            // into the query text. The caller's store code is used here, before the branch loop
            // reuses this variable.
            regionQuery.Parameters = new Parameters().SetString("storeId", activeStoreId);
            var regionResults = regionQuery.Execute();

            // Convert results to list of dictionaries
            var regionList = regionResults.Select(result => result.ToDictionary()).ToList();

            // No row comes back when no branch document has this code or when its region is not an
            // Active region document; the method then returns an empty list.
            if (regionList.Any())
            {
                foreach (var region in regionList)
                {
                    // Missing or non-string values fall back to "", so a region row without an id
                    // would query branches with an empty region id.
                    var regionId = region["region_id"] as string ?? "";
                    var regionCode = region["region_code"] as string ?? "";
                    var regionName = region["region_name"] as string ?? "";

                    // This header row sets only branchCode and branchName; every metric keeps the
                    // model's default.
                    branchItems.Add(new FlashReportModel { branchCode = regionCode, branchName = regionName });

                    // The query has no ORDER BY, so branch rows follow whatever order the query
                    // engine returns.
                    using var branchQuery = _collection.CreateQuery($@"
                        SELECT store.code, store.mall, store.store_magic, store.service_date
                        FROM {databaseName} AS store   
                        WHERE store.type = 'branch' AND store.region = $regionId
                        AND store.status = 'Active'
                    ");
                    // The branch list is re-queried for each region. It includes only Active
                    // branch documents.
                    branchQuery.Parameters = new Parameters().SetString("regionId", regionId);
                    var branchResults = branchQuery.Execute();
                    var branchList = branchResults.Select(result => result.ToDictionary()).ToList();

                    if (branchList.Any())
                    {
                        foreach (var store in branchList)
                        {
                            // From here activeStoreId holds the current branch's code, not the
                            // caller's store, and every helper below runs against that branch. A
                            // branch without a string code gets "", and its metrics are queried
                            // for store id "".
                            activeStoreId = store["code"] as string ?? "";
                            // This total is the denominator for every percentage helper below and
                            // the numerator for avg_sale, so it must be computed before them.
                            var total_invoice = GetStoreTotalInvoiceAmt(date_from, date_to, activeStoreId);
                            var year_ago_invoice = GetTotalInvoiceLastYearAmt(date_from, date_to, activeStoreId);

                            // Each split helper returns [amount, percent of total_invoice], and
                            // indexes 0 and 1 are read by position.
                            var regCus = GetRegularCustomers(date_from, date_to, activeStoreId, total_invoice);
                            var regular_cus = regCus[0];
                            var regular_cus_pct = regCus[1];

                            var refCus = GetReferralCustomer(date_from, date_to, activeStoreId, total_invoice);
                            var referral_cus = refCus[0];
                            var referral_cus_pct = refCus[1];

                            var corpCus = GetCorporateCustomers(date_from, date_to, activeStoreId, total_invoice);
                            var corporate_cus = corpCus[0];
                            var corporate_cus_pct = corpCus[1];

                            var branchWeekAmtPlan = BranchWeekAmountPlan(date_from, activeStoreId);

                            var dryCleanerGross = GetDryCleanerAmount(date_from, date_to, activeStoreId, total_invoice);
                            var dry_cleaner_amount = dryCleanerGross[0];
                            var dry_cleaner_pct = dryCleanerGross[1];

                            var prodAmt = GetProductAmount(date_from, date_to, activeStoreId, total_invoice);
                            var product_amount = prodAmt[0];
                            var product_pct = prodAmt[1];

                            // The alteration helper takes every service line not matched by the
                            // dry-cleaning or product ids. Together the three amounts therefore
                            // cover every non-null service line of the branch's invoices in the
                            // range.
                            var altAmt = GetAlterationAmount(date_from, date_to, activeStoreId, total_invoice);
                            var alteration_amount = altAmt[0];
                            var alteration_pct = altAmt[1];

                            // These receipt quantities are the divisors for the two average-sale
                            // figures below.
                            var last_year_receipt_qty = LastYearStoreQty(date_from, date_to, activeStoreId);
                            var total_receipt_qty = TotalReceiptsQty(date_from, date_to, activeStoreId);

                            var amt_inv_redo = AmtInvRedo(date_from, date_to, activeStoreId);
                            var amt_inv_refund = AmtInvRefund(date_from, date_to, activeStoreId);

                            var total_ready_receipt = CountReadyReceipt(date_from, date_to, activeStoreId);
                            var onTimeCount = GetOnTimeReceipt(date_from, date_to, activeStoreId);
                            var total_discount_amt = GetDiscountAmt(date_from, date_to, activeStoreId);
                            var timecardHours = TotalHrs(date_from, date_to, activeStoreId);
                            var SalaryRatioValue = SalaryRatio(date_from, date_to, activeStoreId, total_invoice);
                            var totalExpressValue = TotalExpress(date_from, date_to, activeStoreId);
                            var totalProdCompleted = TotalStoreProductionCompleted(date_from, date_to, activeStoreId);
                            var totalTips = TotalTips(date_from, date_to, activeStoreId);

                            // Average sale per receipt stays 0 when there are no receipts, which
                            // avoids dividing by zero. For example, 1200 invoiced over 40 receipts
                            // gives 30.
                            double avg_sale = 0;
                            if (total_receipt_qty > 0)
                            {
                                avg_sale = total_invoice / total_receipt_qty;
                            }

                            // The same calculation is done on the year-ago figures. For example,
                            // 900 over 30 receipts gives 30, which makes basketDiff 0 alongside
                            // the example above.
                            double avg_sale_ly = 0;
                            if (last_year_receipt_qty > 0)
                            {
                                avg_sale_ly = year_ago_invoice / last_year_receipt_qty;
                            }

                            var branchItem = new FlashReportModel
                            {
                                branchCode = activeStoreId,
                                branchName = store["mall"] as string ?? "",
                                alterationActual = alteration_amount,
                                alterationPer = alteration_pct,
                                productActual = product_amount,
                                productPer = product_pct,
                                dryCleaningActual = dry_cleaner_amount,
                                dryCleaningPer = dry_cleaner_pct,
                                totalPlan = 0,
                                totalActual = total_invoice,
                                totalDiff = total_invoice - year_ago_invoice,
                                totalLy = year_ago_invoice,
                                totalLyPlusMinus = total_invoice - year_ago_invoice,
                                salesRegularActual = regular_cus,
                                salesRegularPer = regular_cus_pct,
                                referralActual = referral_cus,
                                referralPer = referral_cus_pct,
                                corporateActual = corporate_cus,
                                corporatePer = corporate_cus_pct,
                                avgSales = avg_sale,
                                avgSalesLY = avg_sale_ly,
                                basketDiff = avg_sale - avg_sale_ly,
                                storeUnity = store.ContainsKey("store_magic") && store["store_magic"] != null ? Convert.ToDouble(store["store_magic"]) : 0,
                                hours = timecardHours,
                                salaryOfSales = SalaryRatioValue,
                                prodActual = totalProdCompleted,
                                tips = totalTips,
                                gpsScore = 0,
                                perOfCusRes = 0,
                                googleReview = 0,
                                noOfReview = 0,
                                redo = amt_inv_redo,
                                refund = amt_inv_refund,
                                buyback = 0,
                                express = totalExpressValue,
                                disc = total_discount_amt,
                                ty = total_receipt_qty,
                                ly = last_year_receipt_qty,
                                plusMinus = 0,
                                rushOneHours = 0,
                                sameDayTwelveHours = 0,
                                twelveHoursPlus = 0,
                                onTime = total_ready_receipt > 0 ? (onTimeCount / total_ready_receipt) * 100 : 0
                            };
                            // Each branch row is added after its region header, so branch rows
                            // stay grouped under their region.
                            branchItems.Add(branchItem);
                        }
                    }
                }
            }

            return branchItems;
        }

        /// <summary>
        /// Sums TotalBill over all service lines of one store's invoices whose date lies between
        /// the two bounds, inclusive at both ends. Null lines or a null TotalBill count as 0, and
        /// no matching invoices give 0.
        /// </summary>
        public double TotalInvoiceAmount(string dateFrom, string dateTo, string activeStoreId)
        {
            double totalAmt = 0;
            var databaseName = AppConstants.DATABASE_NAME;

            // Query invoices
            using var submittedQuery = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ");
            // The dates are bound as strings, so BETWEEN compares text. Results follow date order
            // only when the stored dates and the bounds share a format whose text order matches
            // date order, such as yyyy-MM-dd.
            submittedQuery.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId);
            var submittedResults = submittedQuery.Execute();

            // Convert results to list of dictionaries
            var submittedList = submittedResults.Select(r => r.ToDictionary()).ToList();

            foreach (var item in submittedList)
            {
                // Rows whose "inv" entry is missing, null or not a dictionary are skipped and add
                // nothing to the total.
                if (item.TryGetValue("inv", out var invObj) && invObj != null)
                {
                    if (invObj is IDictionary<string, object> invDict)
                    {
                        // Serializing the dictionary and deserializing it into InvoiceModel maps
                        // the stored field names onto the model. If a document's values cannot be
                        // converted to the model's property types, DeserializeObject throws.
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoiceServices != null)
                        {
                            // Null lines contribute 0 through s?.TotalBill ?? 0. For example,
                            // lines of 40, null and 15.5 sum to 55.5.
                            totalAmt += invoice.InvoiceServices.Sum(s => s?.TotalBill ?? 0);
                        }
                    }
                }
            }

            // The result is the plain sum with no rounding applied.
            return totalAmt;
        }

        /// <summary>
        /// Works like TotalInvoiceAmount, except that both bounds are first passed through
        /// UtilityHelpers.SubtractYear. The store filter and the summing are unchanged.
        /// </summary>
        public double TotalInvoiceLastYearAmount(string dateFrom, string dateTo, string activeStoreId)
        {
            double totalAmt = 0;
            var databaseName = AppConstants.DATABASE_NAME;
            var yearAgoDateFrom = UtilityHelpers.SubtractYear(dateFrom);
            var yearAgoDateTo = UtilityHelpers.SubtractYear(dateTo);

            // Query invoices
            using var submittedQuery = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ");
            // The shifted bounds replace the caller's dates. The query text is identical to
            // TotalInvoiceAmount's.
            submittedQuery.Parameters = new Parameters()
                .SetString("dateFrom", yearAgoDateFrom)
                .SetString("dateTo", yearAgoDateTo)
                .SetString("storeId", activeStoreId);
            var submittedResults = submittedQuery.Execute();

            // Convert results to list of dictionaries
            var submittedList = submittedResults.Select(r => r.ToDictionary()).ToList();

            foreach (var item in submittedList)
            {
                if (item.TryGetValue("inv", out var invObj) && invObj != null)
                {
                    if (invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoiceServices != null)
                        {
                            totalAmt += invoice.InvoiceServices.Sum(s => s?.TotalBill ?? 0);
                        }
                    }
                }
            }

            return totalAmt;
        }

        /// <summary>
        /// Sums TotalBill for the store's invoices whose referal_or_corp is 'Walk in' and returns
        /// [amount, amount as a percent of totalReceipt]. RegionBranches passes its invoice money
        /// total as totalReceipt.
        /// </summary>
        public List<double> GetRegularCustomers(string dateFrom, string dateTo, string activeStoreId, double totalReceipt)
        {
            double totalAmt = 0;
            double regular_pct = 0;
            var databaseName = AppConstants.DATABASE_NAME;

            // Query invoices
            using var submittedQuery = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
                  AND inv.referal_or_corp = 'Walk in'
            ");
            // The referal_or_corp match is exact text. Invoices with another spelling, another
            // casing or no value fall into none of the three customer groups.
            submittedQuery.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId);
            var submittedResults = submittedQuery.Execute();

            // Convert results to list of dictionaries
            var submittedList = submittedResults.Select(r => r.ToDictionary()).ToList();

            // Each row is mapped and summed the same way as in TotalInvoiceAmount, with null lines
            // counting as 0.
            foreach (var item in submittedList)
            {
                if (item.TryGetValue("inv", out var invObj) && invObj != null)
                {
                    if (invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoiceServices != null)
                        {
                            totalAmt += invoice.InvoiceServices.Sum(s => s?.TotalBill ?? 0);
                        }
                    }
                }
            }

            // The percentage is computed only when the total is positive, so a zero or negative
            // total yields 0 even if totalAmt is nonzero. For example, 250 walk-in out of 1000
            // total gives 25.
            if (totalReceipt > 0)
            {
                regular_pct = (totalAmt / totalReceipt) * 100;
            }

            // Index 0 is the amount and index 1 the percentage; callers read them by position.
            return new List<double> { totalAmt, regular_pct };
        }

        /// <summary>
        /// Same steps as GetRegularCustomers, applied to invoices whose referal_or_corp is
        /// 'Referral'.
        /// </summary>
        public List<double> GetReferralCustomer(string dateFrom, string dateTo, string activeStoreId, double totalReceipt)
        {
            double totalAmt = 0;
            double referral_pct = 0;
            var databaseName = AppConstants.DATABASE_NAME;

            // Query invoices
            using var submittedQuery = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
                  AND inv.referal_or_corp = 'Referral'
            ");
            submittedQuery.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId);
            var submittedResults = submittedQuery.Execute();

            // Convert results to list of dictionaries
            var submittedList = submittedResults.Select(r => r.ToDictionary()).ToList();

            foreach (var item in submittedList)
            {
                if (item.TryGetValue("inv", out var invObj) && invObj != null)
                {
                    if (invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        // Lines are summed as in the other invoice helpers, and a null line adds
                        // 0.
                        if (invoice?.InvoiceServices != null)
                        {
                            totalAmt += invoice.InvoiceServices.Sum(s => s?.TotalBill ?? 0);
                        }
                    }
                }
            }

            // For example, 120 in referrals out of 800 total gives 15, and a non-positive total
            // leaves 0.
            if (totalReceipt > 0)
            {
                referral_pct = (totalAmt / totalReceipt) * 100;
            }

            return new List<double> { totalAmt, referral_pct };
        }

        /// <summary>
        /// Same steps as GetRegularCustomers, applied to invoices whose referal_or_corp is
        /// 'Corporate'.
        /// </summary>
        public List<double> GetCorporateCustomers(string dateFrom, string dateTo, string activeStoreId, double totalReceipt)
        {
            double totalAmt = 0;
            double corporate_pct = 0;
            var databaseName = AppConstants.DATABASE_NAME;

            // Query invoices
            using var submittedQuery = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
                  AND inv.referal_or_corp = 'Corporate'
            ");
            submittedQuery.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId);
            var submittedResults = submittedQuery.Execute();

            // Convert results to list of dictionaries
            var submittedList = submittedResults.Select(r => r.ToDictionary()).ToList();

            foreach (var item in submittedList)
            {
                if (item.TryGetValue("inv", out var invObj) && invObj != null)
                {
                    if (invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoiceServices != null)
                        {
                            totalAmt += invoice.InvoiceServices.Sum(s => s?.TotalBill ?? 0);
                        }
                    }
                }
            }

            // For example, 50 in corporate sales out of 400 total gives 12.5, and a non-positive
            // total leaves 0.
            if (totalReceipt > 0)
            {
                corporate_pct = (totalAmt / totalReceipt) * 100;
            }

            return new List<double> { totalAmt, corporate_pct };
        }

        /// <summary>
        /// Sums only the service lines whose ServiceId is the string "12" across all of the store's
        /// invoices in the range. It returns [amount, percent of totalReceipt]. Unlike the customer
        /// helpers, it does not filter invoices by referal_or_corp.
        /// </summary>
        public List<double> GetDryCleanerAmount(string dateFrom, string dateTo, string activeStoreId, double totalReceipt)
        {
            double totalAmt = 0;
            double pct = 0.00;
            var databaseName = AppConstants.DATABASE_NAME;

            // Query invoices
            using var submittedQuery = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ");
            submittedQuery.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId);
            var submittedResults = submittedQuery.Execute();

            // Convert results to list of dictionaries
            var submittedList = submittedResults.Select(r => r.ToDictionary()).ToList();

            foreach (var item in submittedList)
            {
                if (item.TryGetValue("inv", out var invObj) && invObj != null)
                {
                    if (invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoiceServices != null)
                        {
                            // Each line is checked on its own, so one invoice can contribute some
                            // lines here and others to the product or alteration sums.
                            foreach (var svc in invoice.InvoiceServices)
                            {
                                if (svc != null)
                                {
                                    // A null ServiceId becomes "" and so never matches here. The
                                    // comparison is exact and ordinal, so an id with spaces or
                                    // leading zeros does not match.
                                    var serviceId = svc.ServiceId ?? string.Empty;
                                    if (serviceId == "12")
                                    {
                                        totalAmt += svc.TotalBill ?? 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (totalReceipt > 0)
            {
                // For example, 300 of 1200 gives 25, and a non-positive total leaves 0.
                pct = (totalAmt / totalReceipt) * 100;
            }

            return new List<double> { totalAmt, pct };
        }

        /// <summary>
        /// Same as GetDryCleanerAmount, but it keeps only lines whose ServiceId is "11".
        /// </summary>
        public List<double> GetProductAmount(string dateFrom, string dateTo, string activeStoreId, double totalReceipt)
        {
            double totalAmt = 0;
            double pct = 0.00;
            var databaseName = AppConstants.DATABASE_NAME;

            // Query invoices
            using var submittedQuery = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ");
            submittedQuery.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId);
            var submittedResults = submittedQuery.Execute();

            // Convert results to list of dictionaries
            var submittedList = submittedResults.Select(r => r.ToDictionary()).ToList();

            foreach (var item in submittedList)
            {
                if (item.TryGetValue("inv", out var invObj) && invObj != null)
                {
                    if (invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoiceServices != null)
                        {
                            foreach (var svc in invoice.InvoiceServices)
                            {
                                if (svc != null)
                                {
                                    // As in the dry-cleaning helper, a null ServiceId becomes ""
                                    // and is not counted.
                                    var serviceId = svc.ServiceId ?? string.Empty;
                                    if (serviceId == "11")
                                    {
                                        totalAmt += svc.TotalBill ?? 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (totalReceipt > 0)
            {
                // For example, 60 of 1200 gives 5.
                pct = (totalAmt / totalReceipt) * 100;
            }

            return new List<double> { totalAmt, pct };
        }

        /// <summary>
        /// Sums every non-null line whose ServiceId is neither "11" nor "12", including lines with
        /// no ServiceId. Together with the two helpers above, it splits each invoice's non-null
        /// lines into three groups that do not overlap.
        /// </summary>
        public List<double> GetAlterationAmount(string dateFrom, string dateTo, string activeStoreId, double totalReceipt)
        {
            double totalAmt = 0;
            double pct = 0;
            var databaseName = AppConstants.DATABASE_NAME;

            // Query invoices
            using var submittedQuery = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ");
            submittedQuery.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId);
            var submittedResults = submittedQuery.Execute();

            // Convert results to list of dictionaries
            var submittedList = submittedResults.Select(r => r.ToDictionary()).ToList();

            foreach (var item in submittedList)
            {
                if (item.TryGetValue("inv", out var invObj) && invObj != null)
                {
                    if (invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoiceServices != null)
                        {
                            foreach (var svc in invoice.InvoiceServices)
                            {
                                if (svc != null)
                                {
                                    // A null ServiceId turns into "", which passes the test below,
                                    // so lines without an id are counted in this amount.
                                    var serviceId = svc.ServiceId ?? string.Empty;
                                    if (serviceId != "11" && serviceId != "12")
                                    {
                                        totalAmt += svc.TotalBill ?? 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (totalReceipt > 0)
            {
                // For example, 840 of 1200 gives 70. A non-positive total leaves 0.
                pct = (totalAmt / totalReceipt) * 100;
            }

            return new List<double> { totalAmt, pct };
        }
    }
}
