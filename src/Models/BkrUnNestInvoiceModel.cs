/*
 * Flattens an invoice and one service into a single row of nullable fields, so invoice-level
 * values such as totalBill and dueDate sit beside service-level ones such as serviceId and
 * serviceTotal.
 */
namespace GalvoLin.Models
{
    public class BkrUnNestInvoiceModel
    {
        public string? invoiceId { get; set; }
        public string? cusId { get; set; }
        public string? status { get; set; }
        public string? invStatus { get; set; }
        /// <summary>
        /// Money values are nullable doubles, so a missing total reads as null rather than zero.
        /// </summary>
        public double? totalBill { get; set; }
        public string? customer { get; set; }
        public string? dueDate { get; set; }
        public string? dueTime { get; set; }
        public string? prodDate { get; set; }
        public string? completedNotification { get; set; }
        public string? sDueDate { get; set; }
        public string? sDueTime { get; set; }
        public string? sProdDate { get; set; }
        public string? salesId { get; set; }
        public string? expressNotification { get; set; }
        public string? serviceId { get; set; }
        public double? serviceTotal { get; set; }
        public string? express { get; set; }
        public string? danger { get; set; }
    }
}
