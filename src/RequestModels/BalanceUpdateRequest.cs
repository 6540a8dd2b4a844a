/*
 * Two request shapes for updating a day's cash counts, one keyed by register_id and one by
 * end_day_id, with otherwise identical count and balance fields.
 */
namespace GalvoLin.RequestModels
{
    public class UpdateTodayBalanceRequest
    {
        /// <summary>
        /// The id strings default to empty, so a missing id arrives as empty rather than null.
        /// </summary>
        public string register_id { get; set; } = string.Empty;
        public string manager_id { get; set; } = string.Empty;
        /// <summary>
        /// Counts are nullable, so an omitted count stays null and can be told apart from an
        /// explicit zero.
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
        /// <summary>
        /// Nothing here checks total_balance against the counts above.
        /// </summary>
        public double? total_balance { get; set; }
    }

    public class UpdateTodayEndBalanceRequest
    {
        /// <summary>
        /// end_day_id takes the place of register_id, and the other fields match
        /// UpdateTodayBalanceRequest.
        /// </summary>
        public string end_day_id { get; set; } = string.Empty;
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
