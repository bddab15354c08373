// Plain stand-in for Tally's XML server (Tally is a host program that can't run here). Started on
// localhost:9000, it answers each posted request envelope with a file of data/<company>/: the one
// named "<ID> - <filter value>.xml" where it exists, else "<ID>.xml", else an empty envelope. A
// company with no data folder gets a LINEERROR saying it is not loaded.
using System.Net;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
string dataRoot = Path.Combine(AppContext.BaseDirectory, "data");

app.MapPost("/", async (HttpRequest request) =>
{
    string body;
    using (var reader = new StreamReader(request.Body))
        body = await reader.ReadToEndAsync();

    string id = Tag(body, "ID") ?? "";
    string company = Tag(body, "SVCURRENTCOMPANY") ?? "";
    // The filter: a collection's CHILDOF, else the first quoted value of its formula (as in
    // $Parent="Bank Accounts"), else a report's LEDGERNAME.
    var formula = Regex.Match(body, @"<SYSTEM TYPE=""Formulae""[^>]*>[^""<]*""([^""]*)""");
    string? value = Tag(body, "CHILDOF") ?? (formula.Success ? WebUtility.HtmlDecode(formula.Groups[1].Value) : null) ?? Tag(body, "LEDGERNAME");
    Console.WriteLine($"{id} | {company} | {value}");

    string folder = Path.Combine(dataRoot, company);
    if (!Directory.Exists(folder))
        return Results.Content($"<ENVELOPE><LINEERROR>Company {WebUtility.HtmlEncode(company)} is not loaded.</LINEERROR></ENVELOPE>", "text/xml");

    string? file = new[] { Path.Combine(folder, $"{id} - {value}.xml"), Path.Combine(folder, $"{id}.xml") }.FirstOrDefault(File.Exists);
    return Results.Content(file != null ? await File.ReadAllTextAsync(file) : "<ENVELOPE></ENVELOPE>", "text/xml");
});

app.Run();

static string? Tag(string xml, string name)
{
    var match = Regex.Match(xml, $"<{name}>(.*?)</{name}>", RegexOptions.Singleline);
    return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value.Trim()) : null;
}
