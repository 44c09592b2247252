using Xunit;

namespace Zalvotia.Ics.Cpm.Tests;

public class SmokeTests : CpmTestBase
{
    [Fact]
    public async Task Detail_creates_components()
    {
        var (_, detail) = await CreateOrderAsync("S-1", 3);
        var components = await ComponentsAsync("S-1");
        Assert.Equal(new[] { 1, 2, 3 }, components.Select(c => c.ProjectInCodeNo));
        Assert.All(components, c => Assert.Equal(detail.Id, c.OrderDetailId));
    }
}
