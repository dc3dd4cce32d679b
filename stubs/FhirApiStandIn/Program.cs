// STAND-IN, not the real service: a small local replacement for the health plan's FHIR-style
// template API, which can't be had here. It serves only the routes the workers' FhirService calls:
//   POST /api/v1/auth                            x-api-key + Autenticacao body -> {"access_token": ...}
//   GET  /api/v1/fhir/templates                  -> {"templates":[{"id","name"}]}
//   GET  /api/v1/fhir/templates/{id}/variables   -> {"id","name","variables":[{"name","type","required"}]}
//   POST /api/v1/fhir/templates/{id}/execute     {"variables":{...}} -> stored as a file, answer computed from it
// Keys come from appsettings.json, templates from templates.json, tokens are issued at random and
// kept in memory, and every answer carries a fresh x-debug-id header.
// Run: dotnet run --project stubs/FhirApiStandIn -- --port 5081 [--data <folder>]
// (listens on 127.0.0.1 only; --data defaults to ./data/executions under the current directory).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var config = builder.Configuration;
builder.WebHost.UseUrls($"http://127.0.0.1:{config["Port"] ?? "5081"}");
var app = builder.Build();

var dataFolder = Path.GetFullPath(config["Data"] ?? "data/executions");
var templates = JsonSerializer.Deserialize<TemplateFile>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "templates.json")), JsonSerializerOptions.Web)!.Templates;
var tokens = new ConcurrentDictionary<string, DateTime>();

app.Use(async (context, next) =>
{
    context.Response.Headers["x-debug-id"] = Guid.NewGuid().ToString("N");
    await next(context);
});

app.MapPost("/api/v1/auth", async (HttpRequest request) =>
{
    var body = await ReadJson(request) as JsonObject;
    if (request.Headers["x-api-key"].ToString() != config["ApiKey"])
        return Error(401, "invalid x-api-key");
    if (body?["client_key"]?.ToString() != config["ClientKey"] || body?["client_secret"]?.ToString() != config["ClientSecret"])
        return Error(401, "invalid client_key or client_secret");

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    tokens[token] = DateTime.UtcNow;
    return Results.Json(new { access_token = token, token_type = "Bearer" });
});

app.MapGet("/api/v1/fhir/templates", (HttpRequest request) =>
    !Authorized(request) ? Error(401, "missing or unknown bearer token")
        : Results.Json(new { templates = templates.Select(t => new { t.Id, t.Name }) }));

app.MapGet("/api/v1/fhir/templates/{id}/variables", (string id, HttpRequest request) =>
{
    if (!Authorized(request)) return Error(401, "missing or unknown bearer token");
    var template = templates.FirstOrDefault(t => t.Id == id);
    return template == null ? Error(404, $"template '{id}' not found") : Results.Json(template);
});

app.MapPost("/api/v1/fhir/templates/{id}/execute", async (string id, HttpRequest request) =>
{
    if (!Authorized(request)) return Error(401, "missing or unknown bearer token");
    var template = templates.FirstOrDefault(t => t.Id == id);
    if (template == null) return Error(404, $"template '{id}' not found");

    var text = await new StreamReader(request.Body).ReadToEndAsync();
    if (Parse(text) is not JsonObject body || body["variables"] is not JsonObject variables)
        return Error(400, "body must be a JSON object with a \"variables\" object");

    var missing = template.Variables
        .Where(v => v.Required && (variables[v.Name] is not { } n || (n.GetValueKind() == JsonValueKind.String && string.IsNullOrWhiteSpace(n.GetValue<string>()))))
        .Select(v => v.Name).ToList();
    var invalid = template.Variables
        .Where(v => variables[v.Name] is { } n && !Matches(n, v.Type))
        .Select(v => $"{v.Name} ({v.Type})").ToList();
    if (missing.Count > 0 || invalid.Count > 0)
        return Results.Json(new { error = "variables do not match the template", missing, invalid }, statusCode: 400);

    var executionId = Guid.NewGuid().ToString();
    Directory.CreateDirectory(dataFolder);
    await File.WriteAllTextAsync(Path.Combine(dataFolder, $"{executionId}.json"), text);
    return Results.Json(new
    {
        id = executionId,
        templateId = template.Id,
        templateName = template.Name,
        status = "RECEIVED",
        receivedAt = DateTime.UtcNow,
        variables = variables.Select(p => p.Key)
    });
});

app.Run();

bool Authorized(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && tokens.ContainsKey(header[7..].Trim());
}

static async Task<JsonNode?> ReadJson(HttpRequest request) => Parse(await new StreamReader(request.Body).ReadToEndAsync());

static JsonNode? Parse(string text)
{
    try { return JsonNode.Parse(text); }
    catch (JsonException) { return null; }
}

// A "datetime" is a string that parses as a date; any other type is matched by the JSON kind's name.
static bool Matches(JsonNode node, string type) => type == "datetime"
    ? node.GetValueKind() == JsonValueKind.String && DateTimeOffset.TryParse(node.GetValue<string>(), out _)
    : string.Equals(node.GetValueKind().ToString(), type, StringComparison.OrdinalIgnoreCase);

static IResult Error(int status, string message) => Results.Json(new { error = message }, statusCode: status);

record Variable(string Name, string Type, bool Required);
record Template(string Id, string Name, List<Variable> Variables);
record TemplateFile(List<Template> Templates);
