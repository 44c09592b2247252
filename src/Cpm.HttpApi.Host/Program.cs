/*
 * Starts the web host: it registers and initializes the module tree, seeds the database, then maps
 * the conventional controllers and serves requests.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.AspNetCore.Mvc;
using Zalvotia.Ics.Cpm;
using Zalvotia.Ics.Cpm.EntityFrameworkCore;

Environment.SetEnvironmentVariable("Abp__Telemetry__IsEnabled", "false");

var builder = WebApplication.CreateBuilder(args);
await builder.Services.AddApplicationAsync<CpmHttpApiHostModule>();

var app = builder.Build();
await app.InitializeApplicationAsync();

// CpmDbContext is registered as scoped, so it is taken from a scope that is disposed once seeding
// ends.
using (var scope = app.Services.CreateScope())
{
    await CpmReferenceData.SeedAsync(scope.ServiceProvider.GetRequiredService<CpmDbContext>());
}

app.MapAbpConventionalControllers();
await app.RunAsync();

public partial class Program
{
}
