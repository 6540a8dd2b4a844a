/*
 * Request body holding one search string for looking up employees.
 */
namespace GalvoLin.RequestModels
{
    public class GetEmployeeRequest
    {
        public string search_query { get; set; } = string.Empty;
    }
}
