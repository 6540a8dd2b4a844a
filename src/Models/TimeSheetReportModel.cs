/*
 * Holds one employee shift row, with store codes and job class as strings and total hours as a
 * nullable double.
 */
namespace GalvoLin.Models;

public class TimeSheetReportModel
{
    public int? ctr { get; set; }
    public string code { get; set; }
    public string costCenter { get; set; }
    public string mall { get; set; }
    public string employeeId { get; set; }
    public string employeeName { get; set; }
    public string jobClass { get; set; }
    public double? totalHrs { get; set; }
    public string shiftDate { get; set; }
}
