/*
 * Holds one branch's row of the flash report: a branch code and name followed by many nullable
 * double metrics. Because the metrics are nullable, each figure can be absent without turning into
 * zero. The class only stores values and computes none of the differences, percentages or
 * comparisons its property names refer to.
 */
namespace GalvoLin.Models;

public class FlashReportModel
{
    public string branchCode { get; set; }
    public string branchName { get; set; }
    /// <summary>
    /// Most sales categories come as an Actual and a Per pair: alteration, product, dry cleaning,
    /// regular sales, referral and corporate.
    /// </summary>
    public double? alterationActual { get; set; }
    public double? alterationPer { get; set; }
    public double? productActual { get; set; }
    public double? productPer { get; set; }
    public double? dryCleaningActual { get; set; }
    public double? dryCleaningPer { get; set; }
    public double? totalPlan { get; set; }
    public double? totalActual { get; set; }
    public double? totalDiff { get; set; }
    public double? totalLy { get; set; }
    public double? totalLyPlusMinus { get; set; }
    public double? salesRegularActual { get; set; }
    public double? salesRegularPer { get; set; }
    public double? referralActual { get; set; }
    public double? referralPer { get; set; }
    public double? corporateActual { get; set; }
    public double? corporatePer { get; set; }
    public double? avgSales { get; set; }
    public double? avgSalesLY { get; set; }
    public double? basketDiff { get; set; }
    public double? storeUnity { get; set; }
    public double? hours { get; set; }
    public double? salaryOfSales { get; set; }
    /// <summary>
    /// prodActual is a separate property from productActual, and each one is set on its own.
    /// </summary>
    public double? prodActual { get; set; }
    public double? tips { get; set; }
    public double? gpsScore { get; set; }
    public double? perOfCusRes { get; set; }
    public double? googleReview { get; set; }
    public double? noOfReview { get; set; }
    public double? redo { get; set; }
    public double? refund { get; set; }
    public double? buyback { get; set; }
    public double? express { get; set; }
    public double? disc { get; set; }
    /// <summary>
    /// ty, ly and plusMinus sit alongside totalLy and totalLyPlusMinus, but the class does not link
    /// them, so whatever fills the row decides how they relate.
    /// </summary>
    public double? ty { get; set; }
    public double? ly { get; set; }
    public double? plusMinus { get; set; }
    /// <summary>
    /// These last four are also plain nullable doubles, with no range enforced.
    /// </summary>
    public double? rushOneHours { get; set; }
    public double? sameDayTwelveHours { get; set; }
    public double? twelveHoursPlus { get; set; }
    public double? onTime { get; set; }
}
