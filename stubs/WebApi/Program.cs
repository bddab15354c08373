// Stand-in for the firm's back-office web API, which can't be reached from here: only the endpoints
// Welnovel calls, working on users, companies, clients, years and uploads kept in memory and seeded
// from seed.json. Every request is written to the console with its reply's status and its body.
using System.Text.Json;
using System.Text.Json.Nodes;

var seed = JsonSerializer.Deserialize<Seed>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")),
    new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
var clients = seed.clients;
var uploads = new Dictionary<string, JsonObject>();

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

app.Use(async (context, next) =>
{
    context.Request.EnableBuffering();
    string body;
    using (var reader = new StreamReader(context.Request.Body, leaveOpen: true))
        body = await reader.ReadToEndAsync();
    context.Request.Body.Position = 0;
    context.Response.OnStarting(() =>
    {
        Console.WriteLine($"{context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode} {body}");
        return Task.CompletedTask;
    });
    await next();
});

app.MapPost("/api/User/Login", async (HttpRequest request) =>
{
    var body = await ReadBody(request);
    var user = seed.users.FirstOrDefault(u => u.username == (string?)body["Username"] && u.password == (string?)body["Password"]);
    return user == null
        ? Results.Ok(new { status = false, message = "Wrong user name or password." })
        : Results.Ok(new { status = true, message = $"Welcome, {user.username}.", data = new { user.companymasterid, user.username } });
});

app.MapPost("/api/Company/CheckCompanyClientLimit/", async (HttpRequest request) =>
{
    int company = (int?)(await ReadBody(request))["CompanyMasterId"] ?? 0;
    lock (clients)
        return HasRoom(company)
            ? Results.Ok(new { status = true, message = "The company can add a client." })
            : Results.Ok(new { status = false, message = "The company's client limit is reached." });
});

app.MapPost("/api/Client/CreateNewClient", async (HttpRequest request) =>
{
    var body = await ReadBody(request);
    int company = (int?)body["CompanyMasterId"] ?? 0;
    string name = ((string?)body["TallyCompanyName"] ?? "").Trim();
    lock (clients)
    {
        if (name.Length == 0)
            return Results.Ok(new { status = false, message = "The Tally company name is empty." });
        if (clients.Any(c => c.companymasterid == company && string.Equals(c.tallyname, name, StringComparison.OrdinalIgnoreCase)))
            return Results.Ok(new { status = false, message = $"The company already has a client named {name}." });
        if (!HasRoom(company))
            return Results.Ok(new { status = false, message = "The company's client limit is reached." });
        var client = new Client(name, clients.Max(c => c.clientmasterid) + 1, company);
        clients.Add(client);
        return Results.Ok(new { status = true, message = $"Client {name} added.", data = client });
    }
});

app.MapPost("/api/Client/LoadClientNameByCompanyId/", async (HttpRequest request) =>
{
    int company = (int?)(await ReadBody(request))["CompanyMasterId"] ?? 0;
    lock (clients)
        return Results.Ok(new { status = true, message = "", data = new { table = clients.Where(c => c.companymasterid == company).ToList() } });
});

app.MapPost("/api/WebSettings/loadFinancialYearList", () =>
    Results.Ok(new { status = true, message = "", data = new { table = seed.years } }));

// Each upload is kept under its client, year, month and, for ledgers, parent key; a repeat
// replaces the earlier one.
foreach (var job in new[] { "CreateNewBalancesheet", "CreateNewProfitLoss", "CreateRatioAnalysis", "CreateNewLedger" })
{
    app.MapPost("/api/Job/" + job, async (HttpRequest request) =>
    {
        var body = await ReadBody(request);
        long client = (long?)body["ClientMasterId"] ?? 0;
        lock (clients)
        {
            if (!clients.Any(c => c.clientmasterid == client))
                return Results.BadRequest(new { status = false, message = $"Unknown client {client}." });
            uploads[$"{job}/{client}/{body["FinancialYearId"]}/{body["tmonth"]}/{body["parentkey"]}"] = body;
        }
        return Results.Ok(new { status = true, message = "Saved." });
    });
}

app.Run();

bool HasRoom(int company) =>
    clients.Count(c => c.companymasterid == company) < (seed.companies.FirstOrDefault(c => c.companymasterid == company)?.clientlimit ?? 0);

static async Task<JsonObject> ReadBody(HttpRequest request)
{
    using var reader = new StreamReader(request.Body);
    var text = await reader.ReadToEndAsync();
    return JsonNode.Parse(text.Length == 0 ? "{}" : text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? new JsonObject();
}

record User(string username, string password, int companymasterid);
record Company(int companymasterid, int clientlimit);
record Client(string tallyname, int clientmasterid, int companymasterid);
record Seed(List<User> users, List<Company> companies, List<Client> clients, JsonArray years);
