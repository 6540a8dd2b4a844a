/*
 * Body carrying an employee PIN to verify, empty when omitted.
 */
namespace GalvoLin.RequestModels
{
    public class EmployeeVerificationRequest
    {
        public string employeePin { get; set; } = string.Empty;
    }
}
