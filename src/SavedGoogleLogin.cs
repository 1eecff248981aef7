/*
 * Persists a Google sign-in as JSON encrypted with the Windows data protection API for the current
 * user, and restores it by exchanging the saved refresh token for a fresh, validated ID token.
 * Restore checks the saved client id against google-client.json in the application folder and
 * requires the refreshed token's subject to match the saved one. It writes the record back when a
 * new refresh token is issued.
 */
using System.Security.Cryptography;
using System.Text.Json;
using static Google.Apis.Auth.GoogleJsonWebSignature;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
namespace Cs2Telemetry;internal sealed record SavedGoogleLogin(string ClientId,string Subject,string RefreshToken){
static internal string FilePath=>Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"CS2Telemetry","google-login.bin");
static internal byte[] Seal(SavedGoogleLogin login)=>ProtectedData.Protect(JsonSerializer.SerializeToUtf8Bytes(login),null,DataProtectionScope.CurrentUser);
/// <summary>
/// The decrypted plaintext is wiped in finally whether or not deserialization succeeds; a null
/// result is rejected.
/// </summary>
static internal SavedGoogleLogin Open(byte[] bytes){var data=ProtectedData.Unprotect(bytes,null,DataProtectionScope.CurrentUser);try{return JsonSerializer.Deserialize<SavedGoogleLogin>(data)??throw new InvalidDataException();}finally{CryptographicOperations.ZeroMemory(data);}}
/// <summary>
/// Writing a temporary file and then moving it over the target avoids leaving a partly written
/// file.
/// </summary>
internal void Save(){Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);var temp=FilePath+".tmp";File.WriteAllBytes(temp,Seal(this));File.Move(temp,FilePath,true);}
static internal void Forget(){if(File.Exists(FilePath))File.Delete(FilePath);}
/// <summary>
/// Zero clock tolerance rejects any ID token already past its expiry. A mismatched client id, blank
/// refresh token or changed subject throws instead of returning null.
/// </summary>
static internal async Task<GoogleSession?> Restore(CancellationToken cancellation){if(!File.Exists(FilePath))return null;var saved=Open(await File.ReadAllBytesAsync(FilePath,cancellation));var clientJson=await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory,"google-client.json"),cancellation);using var client=JsonDocument.Parse(clientJson);var installed=client.RootElement.GetProperty("installed");var clientId=installed.GetProperty("client_id").GetString()??"";if(clientId!=saved.ClientId||string.IsNullOrWhiteSpace(saved.RefreshToken))throw new InvalidDataException();using var flow=new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer{ClientSecrets=new ClientSecrets{ClientId=clientId,ClientSecret=installed.GetProperty("client_secret").GetString()},Scopes=["openid","email"],DataStore=null});var token=await flow.RefreshTokenAsync(saved.Subject,saved.RefreshToken,cancellation);var payload=await ValidateAsync(token.IdToken,new ValidationSettings{Audience=[clientId],ExpirationTimeClockTolerance=TimeSpan.Zero});cancellation.ThrowIfCancellationRequested();if(payload.Subject!=saved.Subject)throw new InvalidDataException("Saved account identity changed.");var account=GoogleSignIn.ValidateIdentity(payload,payload.Nonce) with{IdToken=token.IdToken};
if(!string.IsNullOrWhiteSpace(token.RefreshToken))(saved with {RefreshToken=token.RefreshToken}).Save();return account;}
}
