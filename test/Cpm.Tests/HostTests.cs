/*
 * Starts the built host as a separate dotnet process on a free loopback port with its own
 * temporary database file. It waits until the host answers, then calls the order and order detail
 * routes over HTTP. It checks that the database file is created, that names and codes are joined
 * into the responses, and that an unknown id and an ungranted permission are refused with an error
 * message in the body. The finally block kills the process and deletes the file whatever the
 * outcome.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Xunit;

namespace Zalvotia.Ics.Cpm.Tests;

/// <summary>The host program started as a user does, answering over HTTP.</summary>
public class HostTests
{
    [Fact]
    public async Task Host_creates_its_database_serves_routes_and_refuses_an_ungranted_policy()
    {
        var dir = AppContext.BaseDirectory;
        // A fresh file name per run, so runs never share data.
        var db = Path.Combine(Path.GetTempPath(), $"cpm-host-{Guid.NewGuid():N}.db");
        int port;
        // Binding to port 0 lets the OS choose a free port; the listener is stopped so the host
        // can bind it.
        using (var l = new TcpListener(IPAddress.Loopback, 0)) { l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); }
        var start = new ProcessStartInfo("dotnet", $"Cpm.HttpApi.Host.dll --urls http://127.0.0.1:{port}")
            { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["ConnectionStrings__Default"] = $"Data Source={db};Pooling=False";
        start.Environment["Abp__Telemetry__IsEnabled"] = "false";
        // Replaces entry 2 of the Permissions:Granted array, which the Forbidden check on the PUT
        // below depends on.
        start.Environment["Permissions__Granted__2"] = "none"; // was Cpm.CpmOrder.Update
        var log = new StringBuilder();
        using var host = Process.Start(start)!;
        // Output and error lines can arrive on different threads, so appends to the shared log are
        // locked.
        host.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        host.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        host.BeginOutputReadLine();
        host.BeginErrorReadLine();
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
        try
        {
            // Polls every 250 ms for up to 90 seconds. The loop fails with the captured log if the
            // host exits or time runs out.
            for (var until = DateTime.Now.AddSeconds(90); ; await Task.Delay(250))
            {
                Assert.False(host.HasExited || DateTime.Now > until, "host did not answer:\n" + log);
                // Refused connections while the host is starting are ignored, and the loop
                // retries.
                try { if ((await http.GetAsync("/api/app/cpm-order")).IsSuccessStatusCode) break; }
                catch (HttpRequestException) { }
            }
            Assert.True(File.Exists(db));

            // Fails with the status and body on any non-success response; otherwise returns the
            // parsed JSON.
            async Task<JsonElement> Ok(Task<HttpResponseMessage> call)
            {
                var res = await call;
                Assert.True(res.IsSuccessStatusCode, $"{res.StatusCode}: {await res.Content.ReadAsStringAsync()}");
                return await res.Content.ReadFromJsonAsync<JsonElement>();
            }
            var order = await Ok(http.PostAsJsonAsync("/api/app/cpm-order", new
                { projectId = CpmTestBase.ProjectId, unitProjectId = CpmTestBase.UnitProjectId, partProjectId = CpmTestBase.PartProjectId, code = "H-1" }));
            // Only ids were posted, so the part project name must come from the host's own data.
            Assert.Equal("Deck Segments", order.GetProperty("partProjectName").GetString());
            var orderId = order.GetProperty("id").GetGuid();
            var detail = await Ok(http.PostAsJsonAsync("/api/app/cpm-order-detail", new { orderId, code = "HB-1", count = 2 }));
            Assert.Equal("H-1", detail.GetProperty("orderCode").GetString());
            var list = await Ok(http.GetAsync($"/api/app/cpm-order-detail?orderId={orderId}"));
            Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
            Assert.Equal("HB-1", list.GetProperty("items")[0].GetProperty("code").GetString());

            // Checks the status, and that the body has a non-empty error.message.
            async Task Refused(Task<HttpResponseMessage> call, HttpStatusCode status)
            {
                var res = await call;
                Assert.Equal(status, res.StatusCode);
                var body = await res.Content.ReadFromJsonAsync<JsonElement>();
                Assert.False(string.IsNullOrEmpty(body.GetProperty("error").GetProperty("message").GetString()));
            }
            await Refused(http.GetAsync($"/api/app/cpm-order/{Guid.NewGuid()}"), HttpStatusCode.NotFound);
            // Refused as Forbidden because of the permission entry replaced above.
            await Refused(http.PutAsJsonAsync($"/api/app/cpm-order/{orderId}", new { code = "H-2" }), HttpStatusCode.Forbidden);
        }
        finally
        {
            // Kills the whole process tree, then waits for it to exit before the file is deleted.
            host.Kill(true);
            await host.WaitForExitAsync();
            File.Delete(db);
        }
    }
}
