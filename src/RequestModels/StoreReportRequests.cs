/*
 * Request bodies for the store's report actions. Each carries a date range, and almost all add a
 * filter string plus scope fields such as store, branch, region, employee or store type. Some add
 * a report-specific choice: product, discount, corporate type, redo type, report type, or the
 * ranking options of the top performance report. Every field is a string, so dates, ids and even
 * limits arrive as text for the controllers to interpret.
 */
namespace GalvoLin.RequestModels
{
    /// <summary>
    /// No defaults: the controller substitutes the signed-in store and today's date only when these
    /// are null.
    /// </summary>
    public class WeeklyPaymentFormRequest
    {
        public string store_id { get; set; }
        public string week_date { get; set; }
    }

    /// <summary>
    /// Scoped by a single id, with emp_filter narrowing the report to employees alongside the
    /// general filter.
    /// </summary>
    public class AssociateReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        public string filter { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
    }

    /// <summary>
    /// The only scope here is the date range and filter; no id or branch is carried.
    /// </summary>
    public class FlashReportFormRequest
    {
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        public string filter { get; set; } = string.Empty;
    }

    /// <summary>
    /// Narrows productivity by associate, store and working_status together with the date range.
    /// </summary>
    public class AssociateProductivityFormRequest
    {
        public string associate_id { get; set; } = string.Empty;
        public string store_id { get; set; } = string.Empty;
        public string working_status { get; set; } = string.Empty;
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        public string filter { get; set; } = string.Empty;
    }

    /// <summary>
    /// Adds a type string to the usual range and filter; the values it accepts are not set in this
    /// class.
    /// </summary>
    public class SalesSummaryFormRequest
    {
        public string type { get; set; } = string.Empty;
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        public string filter { get; set; } = string.Empty;
    }

    /// <summary>
    /// Scoped by one associate over the date range.
    /// </summary>
    public class StoreItemsFormRequest
    {
        public string associate_id { get; set; } = string.Empty;
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        public string filter { get; set; } = string.Empty;
    }

    /// <summary>
    /// Combines an id, a report_type and a filter_branch; all default to empty when omitted.
    /// </summary>
    public class StockReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        public string report_type { get; set; } = string.Empty;
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
    }

    /// <summary>
    /// The field name referralor_corp_id is the JSON name it binds to, so it must stay as spelled.
    /// It is the only report body here with filter_branch, emp_filter and store_type all together
    /// before the null-date group.
    /// </summary>
    public class ReferralInvoicesFormRequest
    {
        public string referralor_corp_id { get; set; } = string.Empty;
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    // From here on, date_from and date_to have no default: these report actions fall back to this
    // month's range only when the dates are null (the ones above also when they are "").
    public class CorporateReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        /// <summary>
        /// Example: omitting date_from leaves null here and so gets the month's range, but sending
        /// "" here keeps the empty string and skips that fallback.
        /// </summary>
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
    }

    public class DrycleanReportFormRequest
    {
        /// <summary>
        /// Same scope fields as CustomerReportFormRequest, with dates likewise left null when
        /// omitted.
        /// </summary>
        public string id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class ProductSalesReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        /// <summary>
        /// product_id picks the product in addition to the shared id and branch, employee and
        /// store-type filters.
        /// </summary>
        public string product_id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class TimeSheetReportFormRequest
    {
        /// <summary>
        /// Scoped by store_id rather than a generic id, with no branch or employee filter.
        /// </summary>
        public string store_id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class CouponReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        /// <summary>
        /// discount_id narrows the report to one discount.
        /// </summary>
        public string discount_id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class CustomerRelatedReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        public string discount_id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        /// <summary>
        /// Uses filter_region where the neighbouring bodies use filter_branch.
        /// </summary>
        public string filter_region { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
    }

    public class CustomerCorporateReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        /// <summary>
        /// corporate_type is an extra string choice beside the branch and employee filters.
        /// </summary>
        public string corporate_type { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
    }

    public class CustomerReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class TopPerformanceReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
        /// <summary>
        /// condition, dimension and sort shape the ranking; like every field here they are plain
        /// strings with empty defaults.
        /// </summary>
        public string condition { get; set; } = string.Empty;
        public string dimension { get; set; } = string.Empty;
        public string sort { get; set; } = string.Empty;
        /// <summary>
        /// A string, not a number: the controller coalesces it with string.Empty.
        /// </summary>
        public string limit { get; set; } = string.Empty;
        /// <summary>
        /// Also a string, so any number in it arrives as text.
        /// </summary>
        public string amount_value { get; set; } = string.Empty;
    }

    public class RefundReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
    }

    public class BuyBackReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string emp_filter { get; set; } = string.Empty;
    }

    public class RedoReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        /// <summary>
        /// redo_type selects among redo records; it defaults to empty when omitted.
        /// </summary>
        public string redo_type { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class TransactionReportFormRequest
    {
        public string id { get; set; } = string.Empty;
        /// <summary>
        /// report_type picks the kind of transaction report within the shared id, range, filter and
        /// branch scope.
        /// </summary>
        public string report_type { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
    }

    public class ServiceSummaryReportFormRequest
    {
        /// <summary>
        /// Scoped by id, branch and store type, with no employee filter.
        /// </summary>
        public string id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class TipsReportFormRequest
    {
        /// <summary>
        /// Same fields as StoreTipsReportFormRequest plus an id.
        /// </summary>
        public string id { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class StoreTipsReportFormRequest
    {
        /// <summary>
        /// The only tips body without an id; dates stay null when omitted.
        /// </summary>
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
        public string filter_branch { get; set; } = string.Empty;
        public string store_type { get; set; } = string.Empty;
    }

    public class CustomerHistoryReportFormRequest
    {
        /// <summary>
        /// Carries both customer_id and customer_name; neither is required by this class and both
        /// default to empty.
        /// </summary>
        public string customer_id { get; set; } = string.Empty;
        public string customer_name { get; set; } = string.Empty;
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string filter { get; set; } = string.Empty;
    }
}
