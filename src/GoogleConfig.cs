using System.Text.Json;
using Google.Apis.Auth.OAuth2.Flows;

namespace Cs2Telemetry;

/// <summary>
/// The OAuth desktop client from google-client.json beside the exe, the same file that
/// SavedGoogleLogin.Restore reads.
/// </summary>
internal static class GoogleConfig
{
    public static string OAuthClientId => Read("client_id");
    public static string ClientSecret => Read("client_secret");

    static string Read(string name)
    {
        using var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "google-client.json")));
        return json.RootElement.GetProperty("installed").GetProperty(name).GetString() ?? "";
    }
}

/// <summary>Takes the endpoints from Google's discovery document.</summary>
internal sealed class DiscoveredFlowInitializer(string authorize, string revoke, string token)
    : GoogleAuthorizationCodeFlow.Initializer(authorize, revoke, token);
