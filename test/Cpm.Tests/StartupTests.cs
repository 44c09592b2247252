/*
 * Verifies that every concrete ApplicationService class in the application module's assembly
 * resolves from a new DI scope, and that exactly 14 exist.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Services;
using Xunit;

namespace Zalvotia.Ics.Cpm.Tests;

public class StartupTests : CpmTestBase
{
    [Fact]
    public void Every_app_service_of_the_application_layer_resolves()
    {
        var serviceTypes = typeof(CpmApplicationModule).Assembly.GetTypes()
            .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(ApplicationService).IsAssignableFrom(t))
            .ToList();

        using var scope = Application.ServiceProvider.CreateScope();
        // The fixed count fails whenever such a class is added or removed, so update it alongside.
        Assert.Equal(14, serviceTypes.Count);
        Assert.All(serviceTypes, t => Assert.NotNull(scope.ServiceProvider.GetRequiredService(t)));
    }
}
