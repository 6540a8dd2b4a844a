using Microsoft.AspNetCore.Mvc;

namespace GalvoLin.Modules
{
    /// <summary>
    /// Provides helper methods for creating standardized API responses.
    /// </summary>
    public static class ResponseHelper
    {
        /// <summary>
        /// Creates a response indicating success (HTTP 200).
        /// </summary>
        /// <typeparam name="T">The type of data returned in the response.</typeparam>
        /// <param name="data">The data to be included in the response.</param>
        /// <param name="message">A message indicating the success of the operation.</param>
        /// <returns>An <see cref="IActionResult"/> representing the response.</returns>
        public static IActionResult OkResponse<T>(T data, string message = "Success")
        {
            // The ApiResponse arguments are in the order success flag, message, data.
            var response = new ApiResponse<T>(true, message, data);
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Creates a response indicating resource creation (HTTP 201).
        /// </summary>
        /// <typeparam name="T">The type of data returned in the response.</typeparam>
        /// <param name="data">The data to be included in the response.</param>
        /// <param name="message">A message indicating the success of resource creation.</param>
        /// <returns>An <see cref="IActionResult"/> representing the response.</returns>
        public static IActionResult CreatedResponse<T>(T data, string message = "Resource created successfully")
        {
            var response = new ApiResponse<T>(true, message, data);
            // A plain ObjectResult is used, so the 201 carries no Location header.
            return new ObjectResult(response) { StatusCode = 201 };
        }

        /// <summary>
        /// Creates a response indicating resource not found (HTTP 404).
        /// </summary>
        /// <param name="message">A message indicating that the resource was not found.</param>
        /// <returns>An <see cref="IActionResult"/> representing the response.</returns>
        public static IActionResult NotFoundResponse(string message = "Resource not found")
        {
            var response = new ApiResponse<object>(false, message, null);
            // Every failure helper sends success false with null data, in the same envelope as
            // successes.
            return new NotFoundObjectResult(response);
        }

        /// <summary>
        /// Creates a response indicating a server error (HTTP 500).
        /// </summary>
        /// <param name="message">A message indicating the error that occurred.</param>
        /// <returns>An <see cref="IActionResult"/> representing the response.</returns>
        public static IActionResult ErrorResponse(string message = "An error occurred")
        {
            var response = new ApiResponse<object>(false, message, null);
            return new ObjectResult(response) { StatusCode = 500 };
        }

        /// <summary>
        /// Creates a response indicating a bad request (HTTP 400).
        /// </summary>
        /// <param name="message">A message indicating the error in the request.</param>
        /// <returns>An <see cref="IActionResult"/> representing the response.</returns>
        public static IActionResult BadRequestResponse(string message = "Bad request")
        {
            var response = new ApiResponse<object>(false, message, null);
            return new BadRequestObjectResult(response);
        }

        /// <summary>
        /// Creates a response indicating unauthorized access (HTTP 401).
        /// </summary>
        /// <param name="message">A message indicating the unauthorized access.</param>
        /// <returns>An <see cref="IActionResult"/> representing the response.</returns>
        public static IActionResult UnauthorizedResponse(string message = "Unauthorized access")
        {
            var response = new ApiResponse<object>(false, message, null);
            // Only the status and body are set. The authentication challenge is not triggered, so
            // no bearer challenge header is added.
            return new UnauthorizedObjectResult(response);
        }

        /// <summary>
        /// Creates a response indicating forbidden access (HTTP 403).
        /// </summary>
        /// <param name="message">A message indicating the forbidden access.</param>
        /// <returns>An <see cref="IActionResult"/> representing the response.</returns>
        public static IActionResult ForbiddenResponse(string message = "Forbidden access")
        {
            var response = new ApiResponse<object>(false, message, null);
            // An ObjectResult is used instead of ForbidResult, so the body is sent and no
            // authentication handler runs.
            return new ObjectResult(response) { StatusCode = 403 };
        }

        /// <summary>
        /// Creates a response indicating a custom status code.
        /// </summary>
        /// <typeparam name="T">The type of data returned in the response.</typeparam>
        /// <param name="data">The data to be included in the response.</param>
        /// <param name="message">A message related to the response.</param>
        /// <param name="statusCode">The custom HTTP status code.</param>
        /// <returns>An <see cref="IActionResult"/> representing the response.</returns>
        public static IActionResult CustomResponse<T>(T data, string message, int statusCode)
        {
            // The success flag is always true, whatever statusCode is. Failure bodies must come
            // from the other helpers.
            var response = new ApiResponse<T>(true, message, data);
            return new ObjectResult(response) { StatusCode = statusCode };
        }
    }
}
