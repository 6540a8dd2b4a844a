/*
 * Bank deposit bodies: a paged listing limited by a date range, and a save carrying record id,
 * associate, store code, notes, deposit date and amount.
 */
namespace GalvoLin.RequestModels
{
    public class GetBankDepositRequest
    {
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        /// <summary>
        /// 1-based page number; defaults to the first page when omitted.
        /// </summary>
        public int current_page { get; set; } = 1;
    }

    public class BankDepositRequest
    {
        public string id { get; set; } = string.Empty;
        public string associate_id { get; set; } = string.Empty;
        public string store_code { get; set; } = string.Empty;
        public string notes { get; set; } = string.Empty;
        public string deposit_date { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, so an omitted amount arrives as null, not 0.
        /// </summary>
        public double? deposit_amount { get; set; }
    }
}
