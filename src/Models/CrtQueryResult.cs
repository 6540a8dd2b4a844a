using GalvoLin.Models.Core.BranchModel;
using GalvoLin.Models.Core.CashRegister;

namespace GalvoLin.Models
{
    /// <summary>
    /// Lowercase property names keep the serialized keys lowercase so they read back correctly.
    /// </summary>
    public class CrtQueryResult
    {
        public BranchModel? branch { get; set; }
        public EmployeeModel? employee { get; set; }
        public CashRegisterModel? cashRegister { get; set; }
    }

    /// <summary>
    /// These properties are the same as the properties in the CrtModel,
    /// but are listed separately as a bandage solution to the bug of having
    /// the name of the properties in the JSON string capitalized when using JsonSerializer.Serialize
    /// (null is passed as a parameter for options in JsonSerializer.Serialize).
    /// This then causes the JSON string to be incorrectly deserialized (since the JSON string has capitalized property names).
    /// </summary>
    public class StatedAmountArrModel
    {
        /// <summary>
        /// PascalCase names here match the capitalized keys that serialization produces, so
        /// deserializing finds them.
        /// </summary>
        public double? StatedCash { get; set; }
        public double? StatedVisa { get; set; }
        public double? StatedDebit { get; set; }
        public double? StatedAmex { get; set; }
        public double? StatedDiscover { get; set; }
        public double? StatedMaster { get; set; }
        public double? StatedGiftcard { get; set; }
        public double? StatedTips { get; set; }
    }
}
