using GalvoLin.Models.Core.InvoiceModel;

namespace GalvoLin.Models
{
    /// <summary>
    /// One day of orders; dayTotal is that day's sum and type says whether the day is real or
    /// filled in.
    /// </summary>
    public class BkrWeekOrdersModel
    {
        public List<BkrUnNestInvoiceModel> order { get; set; } = new List<BkrUnNestInvoiceModel>();
        public string? rDate { get; set; }
        public double? dayTotal { get; set; }

        /// <summary>
        /// 
        /// can have 3 values
        /// 
        /// show - which default will return the day totals
        /// extra - the days which should appear but are missing(this is missing date)
        /// miss - which should have be missed according to database(this is existing date)
        /// </summary>
        public string? type { get; set; }
    }

    public class BkrWeekDatesModel
    {
        public string? WeekDate { get; set; }
    }
}
