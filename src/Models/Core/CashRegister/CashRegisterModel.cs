/*
 * Defines the JSON-mapped records that make up a cash register session: an opening count, a
 * closing count, a payment breakdown, drawer totals, and CashRegisterModel, which holds one of
 * each along with identifiers, a date and status strings. Newtonsoft attributes map each property
 * to a snake_case JSON key. Each of the four section classes can also write itself into a new
 * Couchbase Lite MutableDictionaryObject under those same keys. In those dictionaries nullable
 * numbers become 0, while nullable strings are passed through as they are. No totals, balances or
 * differences are computed here; every amount is whatever the caller or the JSON assigned.
 */
using System;
using Newtonsoft.Json;
using Couchbase.Lite;
namespace GalvoLin.Models.Core.CashRegister
{
    /// <summary>
    /// Opening record: who opened the register and when, ten nullable int count properties, and a
    /// stated total balance.
    /// </summary>
    public class CashRegisterOpen : IConvertibleToDictionary
    {
        [JsonProperty("manager_id")]
        public string? ManagerId { get; set; }

        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("time")]
        public string? Time { get; set; }

        /// <summary>
        /// Counts are nullable, so a JSON null or a missing key leaves the property null instead of
        /// failing; the dictionary conversion later turns that null into 0.
        /// </summary>
        [JsonProperty("hundreds")]
        public int? Hundreds { get; set; }

        [JsonProperty("fifties")]
        public int? Fifties { get; set; }

        [JsonProperty("twenty")]
        public int? Twenty { get; set; }

        [JsonProperty("ten")]
        public int? Ten { get; set; }

        [JsonProperty("five")]
        public int? Five { get; set; }

        [JsonProperty("ctwo")]
        public int? Ctwo { get; set; }

        [JsonProperty("cone")]
        public int? Cone { get; set; }

        [JsonProperty("czerotwofive")]
        public int? Czerotwofive { get; set; }

        [JsonProperty("conezero")]
        public int? Conezero { get; set; }

        [JsonProperty("czerozerofive")]
        public int? Czerozerofive { get; set; }

        /// <summary>
        /// TotalBalance is stored as given. Nothing here sums the counts above into it, so the two
        /// can disagree if they are set separately.
        /// </summary>
        [JsonProperty("total_balance")]
        public double? TotalBalance { get; set; }

        /// <summary>
        /// Builds a fresh dictionary on each call, using the same key strings as the JsonProperty
        /// attributes so the JSON and Couchbase forms share key names. Example: Hundreds = null,
        /// Fifties = 3 and TotalBalance = null give hundreds 0, fifties 3 and total_balance 0.0.
        /// Once stored, a missing count and a zero count cannot be told apart.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();
            // Strings are passed without a null check, unlike the numbers below, which are forced
            // to a value.
            dictionary.SetString("manager_id", ManagerId);
            dictionary.SetString("date", Date);
            dictionary.SetString("time", Time);
            dictionary.SetInt("hundreds", Hundreds.GetValueOrDefault());
            dictionary.SetInt("fifties", Fifties.GetValueOrDefault());
            dictionary.SetInt("twenty", Twenty.GetValueOrDefault());
            dictionary.SetInt("ten", Ten.GetValueOrDefault());
            dictionary.SetInt("five", Five.GetValueOrDefault());
            dictionary.SetInt("ctwo", Ctwo.GetValueOrDefault());
            dictionary.SetInt("cone", Cone.GetValueOrDefault());
            dictionary.SetInt("czerotwofive", Czerotwofive.GetValueOrDefault());
            dictionary.SetInt("conezero", Conezero.GetValueOrDefault());
            dictionary.SetInt("czerozerofive", Czerozerofive.GetValueOrDefault());
            dictionary.SetDouble("total_balance", TotalBalance.GetValueOrDefault());
            return dictionary;
        }
    }

    /// <summary>
    /// Closing record with the same ten count keys as CashRegisterOpen. Its balance, date and time
    /// use closing_ keys, so readers must look up different names for the open and close sections.
    /// </summary>
    public class CashRegisterEnd : IConvertibleToDictionary
    {
        [JsonProperty("manager_id")]
        public string? ManagerId { get; set; } = "";

        [JsonProperty("hundreds")]
        public int? Hundreds { get; set; }

        [JsonProperty("fifties")]
        public int? Fifties { get; set; }

        [JsonProperty("twenty")]
        public int? Twenty { get; set; }

        [JsonProperty("ten")]
        public int? Ten { get; set; }

        [JsonProperty("five")]
        public int? Five { get; set; }

        [JsonProperty("ctwo")]
        public int? Ctwo { get; set; }

        [JsonProperty("cone")]
        public int? Cone { get; set; }

        [JsonProperty("czerotwofive")]
        public int? Czerotwofive { get; set; }

        [JsonProperty("conezero")]
        public int? Conezero { get; set; }

        [JsonProperty("czerozerofive")]
        public int? Czerozerofive { get; set; }

        /// <summary>
        /// The closing balance is not derived from the counts; the conversion turns a null into
        /// 0.0.
        /// </summary>
        [JsonProperty("closing_balance")]
        public double? ClosingBalance { get; set; }

        [JsonProperty("closing_date")]
        public string? ClosingDate { get; set; }

        [JsonProperty("closing_time")]
        public string? ClosingTime { get; set; }

        /// <summary>
        /// Follows the same pattern as the opening record: a new dictionary per call, nullable
        /// counts and balance collapsed to 0, and strings passed as they are.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();
            dictionary.SetString("manager_id", ManagerId);
            dictionary.SetInt("hundreds", Hundreds.GetValueOrDefault());
            dictionary.SetInt("fifties", Fifties.GetValueOrDefault());
            dictionary.SetInt("twenty", Twenty.GetValueOrDefault());
            dictionary.SetInt("ten", Ten.GetValueOrDefault());
            dictionary.SetInt("five", Five.GetValueOrDefault());
            dictionary.SetInt("ctwo", Ctwo.GetValueOrDefault());
            dictionary.SetInt("cone", Cone.GetValueOrDefault());
            dictionary.SetInt("czerotwofive", Czerotwofive.GetValueOrDefault());
            dictionary.SetInt("conezero", Conezero.GetValueOrDefault());
            dictionary.SetInt("czerozerofive", Czerozerofive.GetValueOrDefault());
            dictionary.SetDouble("closing_balance", ClosingBalance.GetValueOrDefault());
            dictionary.SetString("closing_date", ClosingDate);
            dictionary.SetString("closing_time", ClosingTime);
            return dictionary;
        }

    }

    /// <summary>
    /// Per-tender amounts for a session with an ending balance, a difference and free-text notes.
    /// Deserialization binds only the key strings in the attributes, so renaming a key stops JSON
    /// that uses the current key from filling the property.
    /// </summary>
    public class PaymentSummery : IConvertibleToDictionary
    {
        [JsonProperty("manager_id")]
        public string? ManagerId { get; set; }

        [JsonProperty("cash")]
        public double? Cash { get; set; }

        [JsonProperty("debit")]
        public double? Debit { get; set; }

        [JsonProperty("visa")]
        public double? Visa { get; set; }

        [JsonProperty("amex")]
        public double? Amex { get; set; }

        [JsonProperty("master")]
        public double? Master { get; set; }

        [JsonProperty("discover")]
        public double? Discover { get; set; }

        [JsonProperty("gift")]
        public double? Gift { get; set; }

        [JsonProperty("tip")]
        public double? Tip { get; set; }

        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("time")]
        public string? Time { get; set; }

        /// <summary>
        /// EndingBalance and Difference are plain inputs. No arithmetic here ties them to the
        /// tender amounts, so whoever fills them decides how they relate.
        /// </summary>
        [JsonProperty("ending_balance")]
        public double? EndingBalance { get; set; }

        [JsonProperty("difference")]
        public double? Difference { get; set; }

        [JsonProperty("notes")]
        public string? Notes { get; set; }

        /// <summary>
        /// Every double is written with GetValueOrDefault, so an unset tender becomes 0.0. For
        /// example, Visa = null and Cash = 120.5 store visa 0 and cash 120.5. Notes, date and time
        /// are passed as they are, null included.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();
            dictionary.SetString("manager_id", ManagerId);
            dictionary.SetDouble("cash", Cash.GetValueOrDefault());
            dictionary.SetDouble("debit", Debit.GetValueOrDefault());
            dictionary.SetDouble("visa", Visa.GetValueOrDefault());
            dictionary.SetDouble("amex", Amex.GetValueOrDefault());
            dictionary.SetDouble("master", Master.GetValueOrDefault());
            dictionary.SetDouble("discover", Discover.GetValueOrDefault());
            dictionary.SetDouble("gift", Gift.GetValueOrDefault());
            dictionary.SetDouble("tip", Tip.GetValueOrDefault());
            dictionary.SetString("date", Date);
            dictionary.SetString("time", Time);
            dictionary.SetDouble("ending_balance", EndingBalance.GetValueOrDefault());
            dictionary.SetDouble("difference", Difference.GetValueOrDefault());
            dictionary.SetString("notes", Notes);

            return dictionary;
        }
    }


    /// <summary>
    /// Drawer totals kept under total_-prefixed keys whose names differ from the count keys of the
    /// open and end records (total_twenties versus twenty), so the sections cannot share lookup
    /// code by key.
    /// </summary>
    public class DrawerAmount : IConvertibleToDictionary
    {
        [JsonProperty("total_hundreds")]
        public int? TotalHundreds { get; set; }

        [JsonProperty("total_fifties")]
        public int? TotalFifties { get; set; }

        [JsonProperty("total_twenties")]
        public int? TotalTwenties { get; set; }

        [JsonProperty("total_tens")]
        public int? TotalTens { get; set; }

        [JsonProperty("total_fives")]
        public int? TotalFives { get; set; }

        [JsonProperty("total_coins_twos")]
        public int? TotalCoinsTwos { get; set; }

        [JsonProperty("total_coins_ones")]
        public int? TotalCoinsOnes { get; set; }

        [JsonProperty("total_coins_two_five")]
        public int? TotalCoinsTwoFive { get; set; }

        [JsonProperty("total_coins_one_zero")]
        public int? TotalCoinsOneZero { get; set; }

        [JsonProperty("total_coins_zero_five")]
        public int? TotalCoinsZeroFive { get; set; }

        /// <summary>
        /// Uses ?? 0 where the other sections use GetValueOrDefault; both map null to 0, so
        /// TotalTens = null stores total_tens 0.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();

            // Add cash amounts
            dictionary.SetInt("total_hundreds", TotalHundreds ?? 0);
            dictionary.SetInt("total_fifties", TotalFifties ?? 0);
            dictionary.SetInt("total_twenties", TotalTwenties ?? 0);
            dictionary.SetInt("total_tens", TotalTens ?? 0);
            dictionary.SetInt("total_fives", TotalFives ?? 0);

            // Add coins amounts
            dictionary.SetInt("total_coins_twos", TotalCoinsTwos ?? 0);
            dictionary.SetInt("total_coins_ones", TotalCoinsOnes ?? 0);
            dictionary.SetInt("total_coins_two_five", TotalCoinsTwoFive ?? 0);
            dictionary.SetInt("total_coins_one_zero", TotalCoinsOneZero ?? 0);
            dictionary.SetInt("total_coins_zero_five", TotalCoinsZeroFive ?? 0);

            return dictionary;
        }
    }

    /// <summary>
    /// Top-level session record tying the four sections to register, manager, POS, company and
    /// branch ids. It has no conversion method of its own; each nested section supplies its own
    /// ToMutableDictionary.
    /// </summary>
    public class CashRegisterModel
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("register_id")]
        public string? RegisterId { get; set; }

        [JsonProperty("manager_id")]
        public string? ManagerId { get; set; }

        [JsonProperty("pos_id")]
        public string? PosId { get; set; }

        [JsonProperty("company_id")]
        public string? CompanyId { get; set; }

        /// <summary>
        /// Each section is nullable, so the type allows a session to hold an opening record with no
        /// closing, payment or drawer data; readers of these properties must null-check.
        /// </summary>
        [JsonProperty("cash_register_open")]
        public CashRegisterOpen? CashRegisterOpen { get; set; }

        [JsonProperty("cash_register_end")]
        public CashRegisterEnd? CashRegisterEnd { get; set; }

        [JsonProperty("payment_summery")]
        public PaymentSummery? PaymentSummery { get; set; }

        [JsonProperty("drawer_amount")]
        public DrawerAmount? DrawerAmount { get; set; }

        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("branch_id")]
        public string? BranchId { get; set; }

        /// <summary>
        /// StatusType, ClosedBy and Type are free strings; this class enforces no set of allowed
        /// values.
        /// </summary>
        [JsonProperty("status_type")]
        public string? StatusType { get; set; }

        [JsonProperty("closed_by")]
        public string? ClosedBy { get; set; }

        /// <summary>
        /// AmountDeposit is independent of the balances in the sections; nothing in this class
        /// computes it.
        /// </summary>
        [JsonProperty("amount_deposit")]
        public double? AmountDeposit { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }
    }
}
