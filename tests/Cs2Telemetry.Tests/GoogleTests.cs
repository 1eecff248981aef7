using System.Security.Cryptography;
using Google.Apis.Auth;

namespace Cs2Telemetry.Tests;

public class GoogleTests
{
    static readonly string folder=Path.Combine(Path.GetTempPath(),"cs2telemetry-tests-"+Guid.NewGuid().ToString("N"));
    static GoogleTests()=>Environment.SetEnvironmentVariable("XDG_DATA_HOME",folder);
    public GoogleTests()=>Assert.StartsWith(folder,SavedGoogleLogin.FilePath);

    static GoogleJsonWebSignature.Payload Payload(string nonce="n",bool verified=true,long expires=3600)
        =>new(){Nonce=nonce,EmailVerified=verified,Subject="sub",Email="player@example.com",ExpirationTimeSeconds=DateTimeOffset.UtcNow.ToUnixTimeSeconds()+expires};

    [Fact]
    public void OnlyAVerifiedUnexpiredIdentityWithTheNonceIsAccepted()
    {
        Assert.Equal("player@example.com",GoogleSignIn.ValidateIdentity(Payload(),"n").Email);
        Assert.Throws<InvalidOperationException>(()=>GoogleSignIn.ValidateIdentity(Payload(nonce:"x"),"n"));
        Assert.Throws<InvalidOperationException>(()=>GoogleSignIn.ValidateIdentity(Payload(verified:false),"n"));
        var expired=Assert.Throws<InvalidOperationException>(()=>GoogleSignIn.ValidateIdentity(Payload(expires:-60),"n"));
        Assert.Contains("expired",expired.Message);
    }

    [Fact]
    public void SealedLoginOpensAgainAndANullOneIsRefused()
    {
        var login=new SavedGoogleLogin("client","sub","refresh");
        Assert.Equal(login,SavedGoogleLogin.Open(SavedGoogleLogin.Seal(login)));
        var sealedNull=ProtectedData.Protect("null"u8.ToArray(),null,DataProtectionScope.CurrentUser);
        Assert.Throws<InvalidDataException>(()=>SavedGoogleLogin.Open(sealedNull));
    }

    [Fact]
    public async Task RestoreFindsNothingOrRefusesAnotherClientAndForgetRemovesIt()
    {
        SavedGoogleLogin.Forget();
        Assert.Null(await SavedGoogleLogin.Restore(default));
        new SavedGoogleLogin("another-client","sub","refresh").Save();
        await Assert.ThrowsAsync<InvalidDataException>(()=>SavedGoogleLogin.Restore(default));
        SavedGoogleLogin.Forget();
        Assert.False(File.Exists(SavedGoogleLogin.FilePath));
    }
}
