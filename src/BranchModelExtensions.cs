/*
 * Copies a branch model's fields into a Couchbase Lite document and hands back the document it was
 * given. Each property goes under one snake_case key: strings as strings, and nullable numbers as
 * ints or doubles. The caller owns the document. It is created or fetched elsewhere, filled here
 * and saved elsewhere, so nothing reaches the database until that save. No key is read back or
 * checked.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
public static class BranchModelExtensions
{
    /// <summary>
    /// Every key is written on each call, so reusing an existing document overwrites these keys
    /// while any other keys already on d stay as they were. The same instance d is returned, so the
    /// call can lead straight into a save.
    /// </summary>
    public static MutableDocument ToDocument(this GalvoLin.Models.Core.BranchModel.BranchModel instance, MutableDocument d)
        {
            d.SetString("date", instance.Date);
            d.SetString("type", instance.Type);
            d.SetString("updated_date", instance.UpdatedDate);
            d.SetString("created_date", instance.CreatedDate);
            d.SetString("status", instance.Status);
            d.SetString("address", instance.Address);
            d.SetString("city", instance.City);
            d.SetString("is_admin", instance.IsAdmin);
            d.SetString("code", instance.Code);
            d.SetString("mall", instance.Mall);
            d.SetString("telephone", instance.Telephone);
            d.SetString("contact", instance.Contact);
            d.SetString("province", instance.Province);
            d.SetString("postalcode", instance.Postalcode);
            d.SetString("ll", instance.Ll);
            d.SetString("sqft", instance.Sqft);
            d.SetString("branch_password", instance.BranchPassword);
            // SetValue is used here rather than SetString, so the stored value keeps whatever type
            // TaxName holds instead of going through the string setter.
            d.SetValue("tax_name", instance.TaxName);
            d.SetString("email_address", instance.EmailAddress);
            // GetValueOrDefault turns a null Pst into 0.0, and the int fields below turn null into
            // 0 the same way. An unset value and a real zero are therefore stored identically; for
            // example, a null RegularHrs becomes regular_hrs = 0.
            d.SetDouble("pst", instance.Pst.GetValueOrDefault());
            d.SetDouble("gst", instance.Gst.GetValueOrDefault());
            d.SetInt("regular_hrs", instance.RegularHrs.GetValueOrDefault());
            d.SetString("service_date", instance.ServiceDate);
            d.SetString("cost_center", instance.CostCenter);
            d.SetInt("overtime", instance.Overtime.GetValueOrDefault());
            d.SetInt("birhtday", instance.Birthday.GetValueOrDefault());
            d.SetInt("stat_hol", instance.StatHol.GetValueOrDefault());
            d.SetInt("statwork", instance.Statwork.GetValueOrDefault());
            d.SetInt("meetcon", instance.Meetcon.GetValueOrDefault());
            d.SetInt("personel", instance.Personel.GetValueOrDefault());
            d.SetInt("sickhrs", instance.Sickhrs.GetValueOrDefault());
            d.SetInt("vacations", instance.Vacations.GetValueOrDefault());
            d.SetInt("bereavmt", instance.Bereavmt.GetValueOrDefault());
            d.SetInt("training", instance.Training.GetValueOrDefault());
            d.SetString("tax_code", instance.TaxCode);
            d.SetString("default_schedule", instance.DefaultSchedule);
            d.SetInt("daily_hrs", instance.DailyHrs.GetValueOrDefault());
            d.SetDouble("overtime_rate", instance.OvertimeRate.GetValueOrDefault());
            d.SetString("region", instance.Region);
            d.SetString("tax_criteria_1", instance.TaxCriteria1);
            d.SetDouble("tax_value_1", instance.TaxValue1.GetValueOrDefault());
            d.SetString("tax_criteria_2", instance.TaxCriteria2);
            d.SetDouble("tax_value_2", instance.TaxValue2.GetValueOrDefault());
            d.SetDouble("break_hrs", instance.BreakHrs.GetValueOrDefault());
            d.SetString("enable_email_sms", instance.EnableEmailSms);
            d.SetInt("store_magic", instance.StoreMagic.GetValueOrDefault());
            d.SetString("rating_desc", instance.RatingDesc);
            d.SetString("rating_link", instance.RatingLink);
            d.SetString("account_no", instance.AccountNo);
            d.SetString("location_id", instance.LocationId);
            d.SetString("merchant_id", instance.MerchantId);
            d.SetString("tax_code_ns", instance.TaxCodeNs);
            d.SetString("tc_fed_ex_ns", instance.TcFedExNs);
            d.SetString("tc_prov_ex_ns", instance.TcProvExNs);
            d.SetString("tc_both_ex_ns", instance.TcBothExNs);
            d.SetString("exchange_rate", instance.ExchangeRate);
            d.SetDouble("stat_holiday_rate", instance.StatHolidayRate.GetValueOrDefault());
        // The returned object is d itself, not a copy, so any later Set call on the result also
        // changes the caller's document.
        return d;
    }
}
