/*
 * Wraps an operation result as a success flag, a message and a payload that defaults to default(T)
 * when omitted.
 */
namespace GalvoLin.Modules
{
    public class ApiResponse<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }

        public ApiResponse(bool success, string message, T data = default)
        {
            Success = success;
            Message = message;
            Data = data;
        }
    }
}
