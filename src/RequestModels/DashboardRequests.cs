/*
 * Dashboard filter body: a filter value and a camel-cased dateFrom to dateTo range.
 */
namespace GalvoLin.RequestModels
{
    public class DashboardFilterRequest
    {
        public string filter { get; set; } = string.Empty;
        public string dateFrom { get; set; } = string.Empty;
        public string dateTo { get; set; } = string.Empty;
    }
}
