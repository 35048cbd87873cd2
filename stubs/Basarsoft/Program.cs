// A stand-in for Basarsoft's BMS address index service (adresIndex), for running LocationServices
// where Basarsoft's server can't be reached. It answers the six queries that LocationServices sends
// with the rows of adresIndex.json whose parent key equals ID; accId, appCode and the other parameters are accepted and not checked.
using System.Text.Json.Nodes;

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "adresIndex.json")))!.AsObject();
var parentKeys = new Dictionary<string, string?>
{
    ["sorguULKE"] = null,
    ["sorguIl"] = "ULKE_ID",
    ["sorguIlce"] = "IL_ID",
    ["sorguMAH"] = "ILCE_ID",
    ["sorguyollar"] = "MAH_ID",
    ["sorguKAPINO"] = "ILCS_ID",
};

var app = WebApplication.Create(args);
app.MapGet("/{query}", (string query, string? ID) =>
{
    if (!parentKeys.TryGetValue(query, out var parentKey))
        return Results.NotFound();
    var rows = data[query]!.AsArray().Where(row => parentKey == null || row![parentKey]!.ToString() == ID);
    return Results.Json(new Dictionary<string, object> { ["Results"] = rows });
});
app.Run();
