/*
 * Boots the web service. POS settings load into AppConstants first, because the listen URL and
 * database name below read them. Serilog console logging, JWT-authenticated controllers and
 * CleanupService are then wired in, and Run blocks until shutdown.
 */
using GalvoLin.Modules;
using Serilog;

AppConstants.LoadPosConfig();
Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseSerilog();
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls(AppConstants.MACHINE_IP);

builder.Services.RegisterServices(AppConstants.DATABASE_NAME, builder.Configuration["DatabasePath"] ?? "data");
AppConstants.SECRET_KEY = builder.Configuration["JwtSecretKey"];
builder.Services.AddJwtAuthentication(builder.Configuration);
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddHostedService<CleanupService>();

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program { }
