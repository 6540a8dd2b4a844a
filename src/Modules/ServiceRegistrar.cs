/*
 * Registers the database module, the repositories and a replication object as singletons in the
 * dependency-injection container. The factory lambdas run only when their type is first resolved,
 * so the database module is built and replication starts at that point rather than during
 * registration. The replication factory takes the DatabaseModule from the same container.
 */
using Serilog;
using LanlenorDbService.Modules;
using GalvoLin.Repositories;

namespace GalvoLin.Modules;

/// <summary>
/// Provides extension methods for registering application services.
/// </summary>
public static class ServiceRegistrar
{
    /// <summary>
    /// Registers all application services.
    /// </summary>
    /// <param name="services">The service collection to register the services with.</param>
    /// <param name="databaseName">The name of the database.</param>
    /// <param name="databasePath">The path to the database.</param>
    /// <exception cref="Exception">Thrown when there is an error registering the services.</exception>
    public static void RegisterServices(this IServiceCollection services, string databaseName, string databasePath)
    {
        // Register services
        services.AddSingleton(provider => new DatabaseModule(databaseName, databasePath));

        // Each repository is one shared instance for the application's lifetime, created by the
        // container on first use.
        services.AddSingleton<EmployeeRepo>();
        services.AddSingleton<AttendanceRepo>();
        services.AddSingleton<CheckInRepo>();
        services.AddSingleton<BackroomRepo>();
        services.AddSingleton<SaRepo>();
        services.AddSingleton<TransactionRepo>();
        services.AddSingleton<CategoryRepo>();
        services.AddSingleton<CustomerRepo>();
        services.AddSingleton<StoreDrawerRepo>();
        services.AddSingleton<SharedResourcesRepo>();
        services.AddSingleton<CashRegisterRepo>();
        services.AddSingleton<RequestItemsRepo>();
        services.AddSingleton<HealthSafetySurveyRepo>();
        services.AddSingleton<DashboardRepo>();
        services.AddSingleton<StoreCheckListRepo>();
        services.AddSingleton<StoreReportRepo>();
        services.AddSingleton<CorporateRepo>();
        
        // This catch sees only exceptions thrown while adding the registration; exceptions from
        // the factory body surface later, when the service is resolved.
        try
        {
            // Register LanlenorReplication
            services.AddSingleton(provider =>
            {
                var databaseModule = provider.GetRequiredService<DatabaseModule>();
                var database = databaseModule.GetDatabase();
                LanlenorReplication lanlenorReplication = null;
                try
                {
                    lanlenorReplication = new LanlenorReplication(database);
                    // If the constructor succeeds but StartReplication throws, the error is logged
                    // and the created object is still returned below.
                    lanlenorReplication.StartReplication();
                    Log.Information("LanlenorReplication started successfully.");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error starting LanlenorReplication: {Message}", ex.Message);
                }
                // Only a failed constructor leaves this null. In that case resolving the service
                // throws InvalidOperationException.
                if (lanlenorReplication == null)
                {
                    Log.Error("Failed to create LanlenorReplication.");
                    throw new InvalidOperationException("LanlenorReplication creation failed.");
                }
                return lanlenorReplication;
            });
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error configuring LanlenorReplication service");
            throw;
        }
    }
}
