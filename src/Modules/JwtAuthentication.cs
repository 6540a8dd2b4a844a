using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using System.Text;

namespace GalvoLin.Modules
{
    /// <summary>
    /// Provides extension methods for configuring JWT authentication in an ASP.NET Core application.
    /// </summary>
    public static class JwtAuthentication
    {
        /// <summary>
        /// Adds JWT authentication to the service collection.
        /// </summary>
        /// <param name="services">The service collection to register the services with.</param>
        /// <param name="configuration">The application's configuration.</param>
        public static void AddJwtAuthentication(this IServiceCollection services, IConfiguration configuration)
        {
            // Configure JWT authentication
            services.AddAuthentication(options =>
            {
                // Both defaults point to JWT bearer, so [Authorize] without a scheme authenticates
                // and challenges with bearer tokens.
                options.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme; // Use JWT authentication
                options.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;    // Use JWT auth challenge
            })
            .AddJwtBearer(options =>
            {
                // Issuer and audience must both equal MACHINE_IP exactly. Tokens must be signed
                // with the same UTF-8 bytes of SECRET_KEY. Lifetime checks allow the library's
                // default clock skew.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,          // Validate the token issuer
                    ValidateAudience = true,        // Validate the token audience
                    ValidateLifetime = true,        // Validate the token expiration
                    ValidateIssuerSigningKey = true,// Validate the token signature
                    ValidIssuer = AppConstants.MACHINE_IP, // Set the expected issuer
                    ValidAudience = AppConstants.MACHINE_IP, // Set the expected audience
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(AppConstants.SECRET_KEY)) // Secret key for validating the JWT signature
                };
            });
        }
    }
}
