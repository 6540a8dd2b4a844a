/*
 * Holds one associate's report figures as settable properties with no logic of its own.
 * Identifiers, names, store and hire date are strings, so the hire date keeps whatever text form
 * it arrives in. Every numeric figure is nullable, so an absent value stays null instead of
 * becoming zero.
 */
namespace GalvoLin.Models;

public class AssociateReportModel
{
    public string empId { get; set; }
    public string associateName { get; set; }
    public string jobClass { get; set; }
    public string jobTitle { get; set; }
    public string store { get; set; }
    public double? payRate { get; set; }
    public string hireDate { get; set; }
    /// <summary>
    /// yos is the only nullable integer here; every other figure in the class is a nullable double.
    /// </summary>
    public int? yos { get; set; }
    public double? positionStatus { get; set; }
    public double? totalProduction { get; set; }
    public double? avgAlteration { get; set; }
    public double? hoursWorked { get; set; }
    public double? individualMagic { get; set; }
    public double? comparableMagic { get; set; }
    public double? invoiceEntered { get; set; }
    public double? saleInvoicesEntered { get; set; }
    public double? averageSale { get; set; }
    public double? productSalesValue { get; set; }
    public double? avgProduct { get; set; }
    public double? twMonthAvgAlteration { get; set; }
    public double? twMonthAverageIndividualMagic { get; set; }
    public double? twMonthAverageComparableMagic { get; set; }
    public double? twMonthAverageSale { get; set; }
    public double? twMonthAverageOfProductSales { get; set; }
    public double? twMonthHoursWorked { get; set; }
    public double? twMonthSales { get; set; }
}
