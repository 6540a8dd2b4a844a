/*
 * Fills a caller-supplied Couchbase Lite document from a cash register model and returns it. Plain
 * fields are written on every call. The four nested sections are copied in only when present, each
 * converted by ToMutableDictionary into a dictionary value.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
public static class CashRegisterModelExtensions
{
    public static MutableDocument ToDocument(this GalvoLin.Models.Core.CashRegister.CashRegisterModel instance, MutableDocument d)
        {
            d.SetString("id", instance.Id);
            d.SetString("register_id", instance.RegisterId);
            d.SetString("manager_id", instance.ManagerId);
            d.SetString("pos_id", instance.PosId);
            d.SetString("company_id", instance.CompanyId);
            d.SetString("date", instance.Date);
            d.SetString("branch_id", instance.BranchId);
            d.SetString("status_type", instance.StatusType);
            d.SetString("closed_by", instance.ClosedBy);
            d.SetDouble("amount_deposit", instance.AmountDeposit.GetValueOrDefault());
            d.SetString("type", instance.Type);
            // A null section is skipped rather than written, so on a reused document any earlier
            // cash_register_open value stays untouched. The other three sections follow the same
            // rule, while a null AmountDeposit above is still written as 0.0.
            if (instance.CashRegisterOpen != null)
            {
                d.SetDictionary("cash_register_open", instance.CashRegisterOpen.ToMutableDictionary());
            }
            if (instance.CashRegisterEnd != null)
            {
                d.SetDictionary("cash_register_end", instance.CashRegisterEnd.ToMutableDictionary());
            }
            if (instance.PaymentSummery != null)
            {
                d.SetDictionary("payment_summery", instance.PaymentSummery.ToMutableDictionary());
            }
            if (instance.DrawerAmount != null)
            {
                d.SetDictionary("drawer_amount", instance.DrawerAmount.ToMutableDictionary());
            }
        return d;
    }
}
