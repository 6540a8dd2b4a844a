/*
 * Issues the signed tokens whose claims the other controllers read from User.Claims. The anonymous
 * login action accepts only the configured store code, encrypts the submitted password with
 * PasswordEncryption, and looks for a branch document with that code and encrypted password. On a
 * match it reads code, mall and email_address from the row. GenerateJwtToken then signs them into
 * store_id, mall_name and email_address claims, which become the store scope for attendance and
 * the mall name stamped on attendance documents.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using GalvoLin.Modules;
using GalvoLin.RequestModels;
using LanlenorDbService.Modules;

namespace GalvoLin.Controllers
{
    /// <summary>
    /// The class requires authentication, and Login opts out with AllowAnonymous so that a token
    /// can be obtained in the first place.
    /// </summary>
    [Route("api/auth")]
    [Authorize]
    [ApiController]
    public class AuthController : ControllerBase
    {
        private readonly Collection _collection;
        private readonly ILogger<AuthController> _logger;

        public AuthController(
            DatabaseModule databaseModule,
            ILogger<AuthController> logger,
            IConfiguration configuration)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Get database
            var database = databaseModule.GetDatabase();

            // Get collection
            _collection = database.GetDefaultCollection();
        }

        [HttpPost("login")]
        [AllowAnonymous]
        public IActionResult Login([FromForm] LoginRequest request)
        {
            try
            {
                // A missing form, or a blank store_id or password, is rejected before any
                // encryption or query.
                if (request == null ||
                    string.IsNullOrWhiteSpace(request.store_id) ||
                    string.IsNullOrWhiteSpace(request.password))
                {
                    return ResponseHelper.BadRequestResponse("Invalid JSON data. 'Store id' and 'password' are required");
                }

                // Only the single store code in AppConstants.STORE_ID may log in, so any other
                // code is refused without touching the database.
                if (request.store_id != AppConstants.STORE_ID)
                {
                    return ResponseHelper.BadRequestResponse("Invalid store code. Allowed store: " + AppConstants.STORE_ID);
                }

                string databaseName = AppConstants.DATABASE_NAME;

                // Encode password
                string password = PasswordEncryption.EncryptData(request.password);

                // The store code and encrypted password are bound as parameters; only the database
                // name from a constant is interpolated.
                var query = _collection.CreateQuery(@$"
                SELECT b.* 
                FROM {databaseName} AS b
                WHERE b.type = 'branch'
                AND b.code = $store_id 
                AND b.branch_password = $password");

                // The using block disposes the query once the response has been built.
                using (query)
                {
                    var parameters = new Parameters();
                    parameters.SetString("store_id", request.store_id);
                    parameters.SetString("password", password ?? "");
                    query.Parameters = parameters;

                    var resultSet = query.Execute();

                    var results = resultSet.Select(result => result.ToDictionary()).ToList();

                    // No branch document with that code and encrypted password yields 401.
                    if (!results.Any())
                    {
                        return ResponseHelper.UnauthorizedResponse("Invalid store id or password");
                    }

                    // Only the first matching row is used.
                    var user = results.First();

                    // The row is expected to nest the branch fields under the alias "b"; a row in
                    // any other shape falls through to the 401 below.
                    if (user.TryGetValue("b", out var userObj) && userObj is Dictionary<string, object> userDict)
                    {
                        // A missing or null field becomes an empty string, so the token claims are
                        // never null.
                        string store_code = userDict.ContainsKey("code") ? userDict["code"]?.ToString() ?? string.Empty : string.Empty;
                        string mall = userDict.ContainsKey("mall") ? userDict["mall"]?.ToString() ?? string.Empty : string.Empty;
                        string email = userDict.ContainsKey("email_address") ? userDict["email_address"]?.ToString() ?? string.Empty : string.Empty;

                        var token = GenerateJwtToken(store_code, mall, email);

                        return ResponseHelper.OkResponse(new { token = token }, "Login successful");
                    }

                    return ResponseHelper.UnauthorizedResponse("Invalid store id or password");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred during login");
                return ResponseHelper.ErrorResponse("An error occurred during login");
            }
        }

        /// <summary>
        /// The parameter order is store_id, mall, email, and the claim names used here are the ones
        /// other actions look up.
        /// </summary>
        private string GenerateJwtToken(string store_id, string mall, string email)
        {
            // Create claims array with all required claims
            var claims = new[]
            {
                new Claim("store_id", store_id),
                new Claim("mall_name", mall),
                new Claim("email_address", email),
                new Claim("jti", Guid.NewGuid().ToString())
            };

            // The HMAC-SHA256 signing key is the UTF-8 bytes of the shared constant, so every
            // token is signed with the same key.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(AppConstants.SECRET_KEY));
            var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            // Issuer and audience are both the same constant, and each token expires one year
            // after issue in UTC.
            var token = new JwtSecurityToken(
                issuer: AppConstants.MACHINE_IP,
                audience: AppConstants.MACHINE_IP,
                claims: claims,
                expires: DateTime.UtcNow.AddYears(1),
                signingCredentials: credentials
            );

            // The token is serialized to the compact string that the client sends back on later
            // requests.
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
