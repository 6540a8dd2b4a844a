/*
 * Pairs an invoice with a list of service entries, each holding an invoice service line beside a
 * service model.
 */
using GalvoLin.Models.Core.InvoiceModel;
using System.Collections.Generic;

namespace GalvoLin.Models
{
    public class BkrOrderModel
    {
        public InvoiceModel? Invoice { get; set; }
        public List<BkrOrderServiceModel>? OrderService { get; set; }
    }

    public class BkrOrderServiceModel
    {
        public InvoiceService? InvoiceService { get; set; }
        public ServiceModel? Service { get; set; }
    }
}
