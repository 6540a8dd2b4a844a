/*
 * Holds one service and the employee who worked on it, with start and completion date and time
 * kept as separate nullable strings.
 */
namespace GalvoLin.Models
{
    public class BkrEmployeeWorkedOnModel
    {
        public string? ServiceName { get; set; }
        public string? EmployeeId { get; set; }
        public string? EmployeeFirstName { get; set; }
        public string? EmployeeName { get; set; }
        public string? StartDate { get; set; }
        public string? StartTime { get; set; }
        public string? CompletedDate { get; set; }
        public string? CompletedTime { get; set; }

    }
}
