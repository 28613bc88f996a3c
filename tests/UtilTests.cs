/*
 * Tests token creation, the RSA helpers, id and byte conversions, and the JSON and URL helpers.
 * The results are checked with the framework's JWT handler and its RSA and SHA-256 classes.
 * Validate checks a token's signature against the given key. It skips the issuer and audience
 * checks and allows no clock skew, so a token past its expiry fails. The RSA tests share one
 * 2048-bit key pair, exported once as XML with its private part included.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using CALDATO.Xamarin.Common.Services;
using CALDATO.Xamarin.Common.Utils;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALDATO.Xamarin.Common.Tests;

public class Wrapper : IJObj
{
    /// <summary>
    /// IJObj lets the JSON helpers wrap a child JObject in this type.
    /// </summary>
    public JObject JObj { get; set; }
}

public class UtilTests
{
    /// <summary>
    /// ToXmlString(true) includes the private parameters, so this key can sign and decrypt.
    /// ToXmlString(false) later yields the public half only.
    /// </summary>
    private static readonly string PrivateKeyXml = RSA.Create(2048).ToXmlString(true);

    private static System.Security.Claims.ClaimsPrincipal Validate(string token, SecurityKey key)
        => new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
        {
            IssuerSigningKey = key, ValidateIssuer = false, ValidateAudience = false, ClockSkew = TimeSpan.Zero
        }, out _);

    [Fact]
    public void TokenValidatesWithItsSecretAndCarriesItsClaims()
    {
        var secret = TokenManager.MakeHMACSHA256Secret();
        var token = TokenManager.GenerateToken("ada@example.com", secret, "tenant", "acme");
        // The secret is Base64, so the validation key is its decoded bytes. The name claim and the
        // extra tenant claim survive validation.
        var principal = Validate(token, new SymmetricSecurityKey(Convert.FromBase64String(secret)));
        Assert.Equal("ada@example.com", principal.Identity.Name);
        Assert.Equal("acme", principal.FindFirst("tenant").Value);
        var jwt = new JwtSecurityToken(token);
        // The default lifetime ends within ten minutes of now, so the remaining time falls between
        // 590 and 600 seconds.
        Assert.InRange((jwt.ValidTo - DateTime.UtcNow).TotalSeconds, 590, 600);
    }

    [Fact]
    public void TokenLifetimeNotBeforeReplacedClaimsRsaAndBadSecret()
    {
        var key = Convert.FromBase64String(TokenManager.MakeHMACSHA256Secret());
        var notBefore = new DateTime(2030, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        // With a not-before time, the token starts there and lasts the given 600 seconds. A
        // lifetime of 0 still gives one second.
        var later = new JwtSecurityToken(TokenManager.GenerateToken("u", key, null, 600, notBefore));
        Assert.Equal(notBefore, later.ValidFrom);
        Assert.Equal(notBefore.AddMinutes(10), later.ValidTo);
        var brief = new JwtSecurityToken(TokenManager.GenerateToken("u", key, null, 0, notBefore));
        Assert.Equal(notBefore.AddSeconds(1), brief.ValidTo);
        // Passing exp as the claim name, with a Unix-seconds value, sets the expiry to that value
        // instead of the default.
        var replaced = new JwtSecurityToken(TokenManager.GenerateToken("u", key, "exp", 2000000000L));
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(2000000000L).UtcDateTime, replaced.ValidTo);

        // The RSA token is signed with the private key and checked against a public-only key
        // rebuilt from XML. A secret that is not Base64 makes GenerateToken throw FormatException.
        var rsaToken = TokenManager.GenerateRsaToken("u", PrivateKeyXml, "k", "v");
        var publicKey = RsaUtil.CreateFromXmlKey(RsaUtil.CreateFromXmlKey(PrivateKeyXml).ToXmlString(false));
        Assert.Equal("v", Validate(rsaToken, new RsaSecurityKey(publicKey)).FindFirst("k").Value);
        Assert.Throws<FormatException>(() => TokenManager.GenerateToken("u", "not base64!", "k", "v"));
    }

    [Fact]
    public void RsaEncryptsSignsAndHashes()
    {
        var rsa = RsaUtil.CreateFromXmlKey(PrivateKeyXml);
        // Encrypt and Decrypt round-trip both strings and byte arrays. A signature made with the
        // private key verifies with the public key and fails for changed text. HashSha256 equals
        // SHA-256 of the string's UTF-8 bytes.
        Assert.Equal("secret text", rsa.Decrypt(rsa.Encrypt("secret text")));
        Assert.Equal(new byte[] { 1, 2, 3 }, rsa.Decrypt(rsa.Encrypt(new byte[] { 1, 2, 3 })));
        var signature = rsa.Sign("signed text");
        var verifier = RsaUtil.CreateFromXmlKey(rsa.ToXmlString(false));
        Assert.True(verifier.VerifySignature("signed text", signature));
        Assert.False(verifier.VerifySignature("signed text!", signature));
        Assert.Equal(SHA256.HashData("abc"u8.ToArray()), "abc".HashSha256());
    }

    [Fact]
    public void IdsAndBytesConvertByLength()
    {
        // The conversions choose by length: 16 bytes are treated as an id and 32 bytes as a hash.
        // ToEventStoreFormattedBinary gives the Guid string for 16 bytes and the Base64 hash for
        // 32 bytes, or 0x plus hex when Hex is asked for.
        var sixteen = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        var thirtyTwo = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        var uuid = new Guid(sixteen).ToString();
        var base64Id = sixteen.ToBase64Id();
        // Sixteen bytes are 128 bits, and at 6 bits per character that needs 22 characters.
        Assert.Equal(22, base64Id.Length);
        Assert.Equal(uuid, sixteen.ToEventStoreFormattedBinary());
        Assert.Equal(thirtyTwo.ToBase64Hash(), thirtyTwo.ToEventStoreFormattedBinary());
        Assert.Equal("0x" + thirtyTwo.ToHexString(), thirtyTwo.ToEventStoreFormattedBinary(BinaryFormat.Hex));
        Assert.Equal(base64Id, uuid.ToBase64Id());
        Assert.Equal(uuid, base64Id.ToUuidId());
        Assert.Equal(uuid, uuid.ToUuidId());
        // A null input gives null. A string of the wrong length throws ArgumentException, and
        // bytes of the wrong length for the form throw InvalidOperationException.
        Assert.Null(((string)null).ToBase64Id());
        Assert.Throws<ArgumentException>(() => "short".ToBase64Id());
        Assert.Throws<ArgumentException>(() => "short".ToUuidId());
        Assert.Throws<InvalidOperationException>(() => thirtyTwo.ToBase64Id());
        Assert.Throws<InvalidOperationException>(() => sixteen.ToBase64Hash());

        // ToByteArrayFromIdOrHash accepts a Base64 id, a Guid string, hex, and both Base64 forms
        // of a hash. An empty string gives null, and an unrecognised input such as abc throws.
        Assert.Equal(sixteen, base64Id.ToByteArrayFromIdOrHash());
        Assert.Equal(sixteen, uuid.ToByteArrayFromIdOrHash());
        Assert.Equal(thirtyTwo, thirtyTwo.ToHexString().ToByteArrayFromIdOrHash());
        Assert.Equal(thirtyTwo, thirtyTwo.ToBase64Hash().ToByteArrayFromIdOrHash());
        Assert.Equal(thirtyTwo, Convert.ToBase64String(thirtyTwo).ToByteArrayFromIdOrHash());
        Assert.Equal(thirtyTwo, thirtyTwo.ToBase64Hash().ToByteArrayFromHashB64());
        Assert.Null("".ToByteArrayFromIdOrHash());
        Assert.Throws<InvalidOperationException>(() => "abc".ToByteArrayFromIdOrHash());
        // Hex output is upper case, while parsing also accepts lower case.
        Assert.Equal("0AFF", new byte[] { 10, 255 }.ToHexString());
        Assert.Equal(new byte[] { 10, 255 }, "0aff".ToByteArrayFromHexString());
    }

    [Fact]
    public void JsonAndUrlHelpers()
    {
        // Href joins the base and path with a single slash whether or not the base ends in one. It
        // appends any further arguments as name and value query pairs.
        Assert.Equal("http://h/a", Util.Href("http://h/", "a"));
        Assert.Equal("http://h/a?x=1&y=2", Util.Href("http://h", "a", "x", "1", "y", "2"));

        var root = new Wrapper { JObj = JObject.Parse("{\"child\":{\"n\":1},\"empty\":{},\"items\":[{\"n\":2}],\"names\":[\"a\",\"b\"]}") };
        Assert.Equal(1, (int)root.Obj<Wrapper>("child").JObj["n"]);
        // Obj returns null both for an empty object and for a missing property.
        Assert.Null(root.Obj<Wrapper>("empty"));
        Assert.Null(root.Obj<Wrapper>("missing"));
        Assert.Equal(2, (int)Assert.Single(root.JObj["items"].PropertyAsList<Wrapper>()).JObj["n"]);
        // Both list helpers return an empty list when the token is missing or is not an array.
        Assert.Empty(root.JObj["missing"].PropertyAsList<Wrapper>());
        Assert.Equal(new[] { "a", "b" }, root.JObj["names"].PropertyAsStringList());
        Assert.Empty(root.JObj["child"].PropertyAsStringList());
        Assert.Equal("text", new StreamReader("text".ToStream()).ReadToEnd());
        // A null string gives an empty stream.
        Assert.Equal(0, ((string)null).ToStream().Length);

        // The default settings leave out null properties and keep date-like strings as strings
        // rather than turning them into dates.
        Assert.Equal("{\"A\":1}", JsonConvert.SerializeObject(new { A = 1, B = (string)null }, JsonUtil.DefaultSerializerSettings));
        var parsed = JsonConvert.DeserializeObject<JObject>("{\"d\":\"2020-01-01T00:00:00Z\"}", JsonUtil.DefaultSerializerSettings);
        Assert.Equal(JTokenType.String, parsed["d"].Type);
        Assert.Equal("x", new ResponseModel<string> { Model = "x" }.Model);
    }
}
