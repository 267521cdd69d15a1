// Stand-in for the HERE location APIs, which can't be reached from these machines: geocoding
// discover (nearest place of places.json), the routing matrix (great-circle distances and travel
// times at a speed for the profile, synchronous or asynchronous with a status URL) and the OAuth 1.0
// client-credentials token endpoint. Its keys are the settings under "HereApi" in appsettings.json.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var settings = app.Configuration.GetSection("HereApi");
string apiKey = settings["ApiKey"];
string accessKeyId = settings["AccessKeyId"];
string accessKeySecret = settings["AccessKeySecret"];
long tokenLifetime = long.Parse(settings["TokenLifetimeSeconds"] ?? "86399");
var places = JsonSerializer.Deserialize<List<Place>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
var matrices = new ConcurrentDictionary<string, JsonObject>();

string Sign(string text, string key) => Convert.ToBase64String(new HMACSHA256(Encoding.ASCII.GetBytes(key)).ComputeHash(Encoding.ASCII.GetBytes(text)));

// A token carries its expiry and an HMAC of it under the secret, so it stays valid across restarts.
bool Authorized(HttpRequest request)
{
    if (request.Query["apiKey"] == apiKey)
    {
        return true;
    }
    string header = request.Headers.Authorization.ToString();
    if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
    {
        return false;
    }
    string[] parts = header.Substring(7).Trim().Split('.');
    return parts.Length == 2 && long.TryParse(parts[0], out long expiry) && expiry > DateTimeOffset.UtcNow.ToUnixTimeSeconds()
        && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(parts[0], accessKeySecret)), Encoding.ASCII.GetBytes(parts[1]));
}

IResult Error(int status, string title) => Results.Json(new { title, status, error = title }, statusCode: status);

app.MapGet("/v1/discover", (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Error(401, "Unauthorized");
    }
    string[] at = request.Query["at"].ToString().Split(',');
    if (at.Length != 2 || !double.TryParse(at[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double lat)
        || !double.TryParse(at[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double lng))
    {
        return Error(400, "Illegal input for parameter 'at'");
    }
    // HERE discover searches for the text in q around the at point and can return several items.
    // This stub ignores q and always returns the single nearest entry of places.json.
    Place nearest = places.OrderBy(p => Geo.Distance(lat, lng, p.Lat, p.Lng)).First();
    // The country is fixed here, whereas HERE returns the country of the place it found.
    var address = new { label = nearest.Label, countryCode = "ARE", countryName = "United Arab Emirates", state = nearest.State, county = nearest.County, city = nearest.City, district = nearest.District };
    return Results.Json(new { items = new[] { new { title = nearest.Label, position = new { lat = nearest.Lat, lng = nearest.Lng }, address } } });
});

app.MapPost("/v8/matrix", async (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Error(401, "Unauthorized");
    }
    JsonObject body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject;
    var origins = Geo.Points(body?["origins"]);
    var destinations = body?["destinations"] == null ? origins : Geo.Points(body["destinations"]);
    if (origins.Count == 0)
    {
        return Error(400, "Origins are required");
    }
    string id = Guid.NewGuid().ToString();
    var matrix = Geo.Matrix(origins, destinations, body["profile"]?.GetValue<string>());
    var region = body["regionDefinition"]?.DeepClone() ?? new JsonObject { ["type"] = "world" };
    if (request.Query["async"] == "true")
    {
        // Stored as completed at once. HERE can report accepted or inProgress on a status call
        // first, so a client that polls until completion finishes on its first poll here.
        matrices[id] = new JsonObject { ["matrixId"] = id, ["status"] = "completed", ["matrix"] = matrix, ["regionDefinition"] = region };
        string statusUrl = $"{request.Scheme}://{request.Host}/v8/matrix/{id}/status";
        return Results.Json(new { matrixId = id, status = "accepted", statusUrl }, statusCode: 202);
    }
    return Results.Json(new JsonObject { ["matrixId"] = id, ["matrix"] = matrix, ["regionDefinition"] = region });
});

app.MapGet("/v8/matrix/{matrixId}/status", (string matrixId, HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Error(401, "Unauthorized");
    }
    return matrices.TryGetValue(matrixId, out var result) ? Results.Json(result) : Error(404, "Matrix not found");
});

app.MapPost("/oauth2/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var oauth = request.Headers.Authorization.ToString();
    if (!oauth.StartsWith("OAuth ", StringComparison.Ordinal) || form["grant_type"] != "client_credentials")
    {
        return Error(401, "Invalid request");
    }
    var fields = oauth.Substring(6).Split(',')
        .Select(part => part.Trim().Split('=', 2))
        .Where(kv => kv.Length == 2)
        .ToDictionary(kv => kv[0], kv => Uri.UnescapeDataString(kv[1].Trim('"')));
    if (!fields.TryGetValue("oauth_consumer_key", out string consumer) || consumer != accessKeyId
        || !fields.TryGetValue("oauth_signature", out string signature) || fields.GetValueOrDefault("oauth_signature_method") != "HMAC-SHA256"
        || !long.TryParse(fields.GetValueOrDefault("oauth_timestamp"), out long timestamp)
        || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - timestamp) > 600)
    {
        return Error(401, "Invalid client credentials");
    }
    // OAuth 1.0: the sorted request parameters, encoded as a whole, after the method and the encoded URL.
    var parameters = fields.Where(kv => kv.Key != "oauth_signature").Select(kv => (kv.Key, kv.Value))
        .Append(("grant_type", "client_credentials")).OrderBy(kv => kv.Item1, StringComparer.Ordinal)
        .Select(kv => $"{kv.Item1}={kv.Item2}");
    string url = $"{request.Scheme}://{request.Host}{request.Path}";
    string baseString = $"POST&{Uri.EscapeDataString(url)}&{Uri.EscapeDataString(string.Join("&", parameters))}";
    string expected = Sign(baseString, Uri.EscapeDataString(accessKeySecret) + "&");
    if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(signature)))
    {
        return Error(401, "Signature mismatch");
    }
    string expiry = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + tokenLifetime).ToString();
    return Results.Json(new { access_token = expiry + "." + Sign(expiry, accessKeySecret), token_type = "bearer", expires_in = tokenLifetime });
});

app.Run();

record Place(double Lat, double Lng, string Label, string City, string State, string County, string District);

static class Geo
{
    public static double Distance(double lat1, double lng1, double lat2, double lng2)
    {
        double rad = Math.PI / 180;
        double a = Math.Pow(Math.Sin((lat2 - lat1) * rad / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin((lng2 - lng1) * rad / 2), 2);
        return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
    }

    public static List<(double Lat, double Lng)> Points(JsonNode node) =>
        node is JsonArray array ? array.Select(p => (p["lat"].GetValue<double>(), p["lng"].GetValue<double>())).ToList() : new List<(double, double)>();

    /// <summary>Metres per second for each profile; a car is the default.</summary>
    static double Speed(string profile) => profile switch
    {
        "pedestrian" => 1.4,
        "bicycle" => 4.2,
        "truckFast" => 9.7,
        _ => 11.1
    };

    public static JsonObject Matrix(List<(double Lat, double Lng)> origins, List<(double Lat, double Lng)> destinations, string profile)
    {
        var distances = new JsonArray();
        var times = new JsonArray();
        foreach (var o in origins)
        {
            foreach (var d in destinations)
            {
                double metres = Distance(o.Lat, o.Lng, d.Lat, d.Lng);
                distances.Add((int)Math.Round(metres));
                times.Add((int)Math.Round(metres / Speed(profile)));
            }
        }
        // Both travelTimes and distances are always returned, whatever matrixAttributes asks for.
        // HERE returns only the requested attributes, travel times by default.
        return new JsonObject { ["numOrigins"] = origins.Count, ["numDestinations"] = destinations.Count, ["travelTimes"] = times, ["distances"] = distances };
    }
}
