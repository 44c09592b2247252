// Stand-in for Volo.Abp.AspNetCore.Mvc (not served here): ABP's auto API controllers as minimal-API endpoints.
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Uow;

namespace Volo.Abp.AspNetCore.Mvc;

public static class AbpApplicationBuilderExtensions
{
    /// <summary>
    /// Initializes the ABP application added with Volo.Abp.Core's AddApplicationAsync (runs the
    /// modules' OnApplicationInitialization) and shuts it down when the host stops.
    /// </summary>
    public static async Task InitializeApplicationAsync(this IApplicationBuilder app)
    {
        var application = app.ApplicationServices.GetRequiredService<IAbpApplicationWithExternalServiceProvider>();
        app.ApplicationServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.Register(application.Shutdown);
        await application.InitializeAsync(app.ApplicationServices);
    }

    /// <summary>
    /// Maps every public method of every application service class in the assemblies given to
    /// AbpAspNetCoreMvcOptions.ConventionalControllers.Create: see <see cref="ConventionalRoute"/>.
    /// Each call runs in the request's DI scope and in one unit of work.
    /// </summary>
    public static IEndpointRouteBuilder MapAbpConventionalControllers(this IEndpointRouteBuilder endpoints)
    {
        var options = endpoints.ServiceProvider.GetRequiredService<IOptions<AbpAspNetCoreMvcOptions>>().Value;
        foreach (var route in ConventionalRoute.Find(options.ConventionalControllers.Assemblies))
        {
            endpoints.MapMethods(route.Template, new[] { route.HttpMethod }, http => ConventionalEndpoint.InvokeAsync(http, route))
                .WithDisplayName($"{route.HttpMethod} {route.Template} => {route.ServiceType.Name}.{route.Method.Name}");
        }
        return endpoints;
    }
}

/// <summary>
/// ABP's route convention: /api/app/{kebab class name without AppService}/{kebab method name
/// without Async and its verb prefix (none for Get, GetList, Create, Update, Delete)}/{id} (when a
/// parameter is named id). Verb by prefix: Get → GET, Create/Add/Insert → POST, Update → PUT,
/// Delete/Remove → DELETE, anything else POST (prefix kept).
/// </summary>
public sealed record ConventionalRoute(string HttpMethod, string Template, Type ServiceType, MethodInfo Method)
{
    /// <summary>
    /// Only these seven prefixes pick a verb in this stub; Volo.Abp.AspNetCore.Mvc also recognizes
    /// GetAll, Post and Put, and Patch for PATCH. So a method such as PutSettingsAsync gets POST
    /// /api/app/{service}/put-settings here rather than a PUT route.
    /// </summary>
    private static readonly (string Prefix, string Verb)[] Verbs =
    {
        ("Get", "GET"), ("Create", "POST"), ("Add", "POST"), ("Insert", "POST"),
        ("Update", "PUT"), ("Delete", "DELETE"), ("Remove", "DELETE")
    };

    public static List<ConventionalRoute> Find(IEnumerable<Assembly> assemblies)
    {
        var routes = new List<ConventionalRoute>();
        var serviceTypes = assemblies.SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(ApplicationService).IsAssignableFrom(t));
        foreach (var type in serviceTypes)
        {
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition && m.DeclaringType != typeof(ApplicationService)
                            && typeof(ApplicationService).IsAssignableFrom(m.DeclaringType));
            foreach (var method in methods)
            {
                var route = Create(type, method);
                if (!routes.Any(r => r.HttpMethod == route.HttpMethod && r.Template == route.Template)) routes.Add(route);
            }
        }
        return routes;
    }

    private static ConventionalRoute Create(Type type, MethodInfo method)
    {
        var name = method.Name.EndsWith("Async") ? method.Name[..^5] : method.Name;
        var (prefix, verb) = Verbs.FirstOrDefault(v => name.StartsWith(v.Prefix, StringComparison.Ordinal));
        var segment = name is "Get" or "GetList" or "Create" or "Update" or "Delete" ? ""
            : prefix == null ? name : name[prefix.Length..];
        var service = type.Name.EndsWith("AppService") ? type.Name[..^"AppService".Length] : type.Name;
        var template = "/api/app/" + ToKebabCase(service) + (segment.Length > 0 ? "/" + ToKebabCase(segment) : "");
        if (method.GetParameters().FirstOrDefault(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase)) is { } id)
            template += "/{" + id.Name + "}";
        return new ConventionalRoute(verb ?? "POST", template, type, method);
    }

    /// <summary>"CpmOrderDetail" → "cpm-order-detail", "MonthlyListAsync1" → "monthly-list-async1".</summary>
    public static string ToKebabCase(string name)
    {
        var sb = new StringBuilder();
        for (var i = 0; i < name.Length; i++)
        {
            var c = name[i];
            if (char.IsUpper(c) && i > 0 && (!char.IsUpper(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]))))
                sb.Append('-');
            sb.Append(char.ToLowerInvariant(c));
        }
        return sb.ToString();
    }
}

internal static class ConventionalEndpoint
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) };

    public static async Task InvokeAsync(HttpContext http, ConventionalRoute route)
    {
        var services = http.RequestServices;
        object[] arguments;
        try
        {
            arguments = await BindAsync(http, route);
        }
        catch (Exception e)
        {
            await WriteErrorAsync(http, StatusCodes.Status400BadRequest, "The request could not be read: " + e.Message);
            return;
        }

        object result;
        try
        {
            using (var unit = services.GetRequiredService<IUnitOfWorkManager>().Begin())
            {
                var service = services.GetRequiredService(route.ServiceType);
                result = route.Method.Invoke(service, BindingFlags.DoNotWrapExceptions, null, arguments, null);
                if (result is Task task)
                {
                    await task;
                    result = route.Method.ReturnType.IsGenericType ? route.Method.ReturnType.GetProperty("Result")!.GetValue(task) : null;
                }
                await unit.CompleteAsync();
            }
        }
        catch (Exception e)
        {
            var logger = services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(ConventionalRoute));
            // An AbpAuthorizationException always gives 403 in this stub, whereas
            // Volo.Abp.AspNetCore.Mvc answers 401 when the caller is not authenticated and 403
            // otherwise. Any exception not listed, including a validation failure, becomes 500
            // here, where ABP answers 400 for validation errors.
            var status = e switch
            {
                EntityNotFoundException => StatusCodes.Status404NotFound,
                AbpAuthorizationException or IBusinessException or IUserFriendlyException => StatusCodes.Status403Forbidden,
                _ => StatusCodes.Status500InternalServerError
            };
            logger.Log(status == 500 ? LogLevel.Error : LogLevel.Warning, e, "{Method} {Path} failed", http.Request.Method, http.Request.Path);
            await WriteErrorAsync(http, status, status == 500 ? "An internal error occurred during your request!" : e.Message);
            return;
        }

        if (result == null)
        {
            http.Response.StatusCode = StatusCodes.Status204NoContent;
            return;
        }
        await http.Response.WriteAsJsonAsync(result, result.GetType(), Json);
    }

    private static Task WriteErrorAsync(HttpContext http, int status, string message)
    {
        http.Response.StatusCode = status;
        // The error object carries only a message in this stub, whereas ABP's remote service error
        // object can also hold a code, details and validation errors.
        return http.Response.WriteAsJsonAsync(new { error = new { message } }, Json);
    }

    /// <summary>
    /// Simple parameters from the route, then the query, by name. One complex parameter: from the
    /// query (GET/DELETE, each settable property by name) or the JSON body (POST/PUT). Several
    /// complex parameters: the body is an object with one property per parameter name.
    /// </summary>
    private static async Task<object[]> BindAsync(HttpContext http, ConventionalRoute route)
    {
        var parameters = route.Method.GetParameters();
        var complexCount = parameters.Count(p => !IsSimple(p.ParameterType));
        var fromBody = route.HttpMethod is "POST" or "PUT";
        JsonElement? body = null;
        if (fromBody && complexCount > 0)
        {
            var text = await new StreamReader(http.Request.Body).ReadToEndAsync();
            if (!string.IsNullOrWhiteSpace(text)) body = JsonDocument.Parse(text).RootElement.Clone();
        }

        var arguments = new object[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
        {
            var p = parameters[i];
            if (IsSimple(p.ParameterType))
            {
                var raw = http.Request.RouteValues.TryGetValue(p.Name!, out var value) ? value?.ToString()
                    : http.Request.Query.TryGetValue(p.Name!, out var query) ? query.ToString() : null;
                arguments[i] = string.IsNullOrEmpty(raw) ? DefaultOf(p) : Convert(raw, p.ParameterType, p.Name);
            }
            else if (!fromBody)
                arguments[i] = BindFromQuery(http.Request.Query, p.ParameterType);
            else if (complexCount == 1)
                arguments[i] = body is { } b ? b.Deserialize(p.ParameterType, Json) : NewOrNull(p.ParameterType);
            else
                arguments[i] = body is { ValueKind: JsonValueKind.Object } o
                    && o.EnumerateObject().FirstOrDefault(x => string.Equals(x.Name, p.Name, StringComparison.OrdinalIgnoreCase)) is { Value.ValueKind: not JsonValueKind.Undefined } prop
                    ? prop.Value.Deserialize(p.ParameterType, Json) : null;
        }
        return arguments;
    }

    private static object BindFromQuery(IQueryCollection query, Type type)
    {
        var instance = Activator.CreateInstance(type)!;
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.SetMethod is { IsPublic: true }))
        {
            if (!query.TryGetValue(property.Name, out var values) || values.Count == 0) continue;
            var element = property.PropertyType.IsArray ? property.PropertyType.GetElementType()
                : property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>) ? property.PropertyType.GenericTypeArguments[0] : null;
            if (IsSimple(property.PropertyType))
                property.SetValue(instance, string.IsNullOrEmpty(values[^1]) ? null : Convert(values[^1], property.PropertyType, property.Name));
            else if (element != null && IsSimple(element))
            {
                var array = Array.CreateInstance(element, values.Count);
                for (var i = 0; i < values.Count; i++) array.SetValue(Convert(values[i], element, property.Name), i);
                property.SetValue(instance, property.PropertyType.IsArray ? array : Activator.CreateInstance(property.PropertyType, array));
            }
        }
        return instance;
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid)
               || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan);
    }

    private static object Convert(string raw, Type type, string name)
    {
        try
        {
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(raw);
        }
        catch (Exception e)
        {
            throw new FormatException($"'{raw}' is not a valid value for {name}.", e);
        }
    }

    private static object DefaultOf(ParameterInfo p) =>
        p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;

    private static object NewOrNull(Type type) => type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
}
