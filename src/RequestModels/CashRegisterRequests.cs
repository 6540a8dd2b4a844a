/*
 * Cash register request bodies. They cover searching registers by branch, dates, filter and
 * register id with optional paging, opening the store drawer with a reason and source, and
 * reconciling a register's payment summary. They also cover closing a drawer and saving today's
 * balance. Money amounts are nullable doubles and note and coin counts are nullable ints, so an
 * omitted value arrives as null rather than as zero.
 */
namespace GalvoLin.RequestModels
{
    public class SearchCashRegisterRequest
    {
        /// <summary>
        /// No default, so the controller's fallback to the signed-in store applies when it is
        /// omitted.
        /// </summary>
        public string branch { get; set; }
        /// <summary>
        /// Nullable with no default, unlike the page fields elsewhere that default to 1, so an
        /// omitted page arrives here as null.
        /// </summary>
        public int? current_page { get; set; }
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        public string filter { get; set; } = string.Empty;
        public string register_id { get; set; } = string.Empty;
    }

    public class OpenStoreDrawerRequest
    {
        public string reason { get; set; } = string.Empty;
        public string source { get; set; } = string.Empty;
    }

    /// <summary>
    /// Carries the actual amount per tender (cash, debit, each card brand, gift card, tip), the end
    /// balance, difference and deposit, and the same ten denomination counts as
    /// SaveTodaysBalanceRequest.
    /// </summary>
    public class UpdatePaymentSummeryRequest
    {
        public string register_id { get; set; } = string.Empty;
        public string manager_id { get; set; } = string.Empty;
        public double? actual_cash { get; set; }
        public double? actual_debit { get; set; }
        public double? actual_visa { get; set; }
        public double? actual_amex { get; set; }
        public double? actual_master { get; set; }
        public double? actual_discover { get; set; }
        public double? actual_gift_card { get; set; }
        public double? actual_tip { get; set; }
        public double? total_end_balance_val { get; set; }
        public double? total_diff { get; set; }
        public double? amount_deposit { get; set; }
        public string notes { get; set; } = string.Empty;
        /// <summary>
        /// Whole counts per denomination as the names give them; the money value of each count is
        /// not held in this class.
        /// </summary>
        public int? total_hundreds { get; set; }
        public int? total_fifties { get; set; }
        public int? total_twenties { get; set; }
        public int? total_tens { get; set; }
        public int? total_fives { get; set; }
        public int? total_coins_twos { get; set; }
        public int? total_coins_ones { get; set; }
        public int? total_coins_two_five { get; set; }
        public int? total_coins_one_zero { get; set; }
        public int? total_coins_zero_five { get; set; }
    }

    public class CloseDrawerRequest
    {
        public string register_id { get; set; } = string.Empty;
        public string associate_id { get; set; } = string.Empty;
    }

    /// <summary>
    /// Manager id, the ten denomination counts, and a total_balance that is sent alongside them
    /// rather than computed from them here.
    /// </summary>
    public class SaveTodaysBalanceRequest
    {
        public string manager_id { get; set; } = string.Empty;
        public int? total_hundreds { get; set; }
        public int? total_fifties { get; set; }
        public int? total_twenties { get; set; }
        public int? total_tens { get; set; }
        public int? total_fives { get; set; }
        public int? total_coins_twos { get; set; }
        public int? total_coins_ones { get; set; }
        public int? total_coins_two_five { get; set; }
        public int? total_coins_one_zero { get; set; }
        public int? total_coins_zero_five { get; set; }
        public double? total_balance { get; set; }
    }
}
