/*
 * Creates JSON Web Tokens whose subject carries the username as a Name claim, signed either with a
 * shared HMAC-SHA256 key or with an RSA private key given as XML. Convenience overloads decode a
 * Base64 secret or wrap one claim in a list, then forward to the two full methods. Those set the
 * expiry, optionally pin issue and not-before times, and copy extra claims straight into the
 * payload.
 */
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;

namespace CALDATO.Xamarin.Common.Services;

public class TokenManager
{
    public static TimeSpan ClockSkew { get; set; } = TokenValidationParameters.DefaultClockSkew;
    public static readonly TimeSpan DefaultClockSkew = TimeSpan.FromSeconds(300);

    public const string SecretName = "sct";

    public static string MakeHMACSHA256Secret()
    {
        using var hmacSHA256 = new HMACSHA256();
        // The parameterless HMACSHA256 constructor generates a random 64-byte key, so this returns
        // an 88-character Base64 string that the string overloads below decode back to the same
        // bytes.
        return Convert.ToBase64String(hmacSHA256.Key);
    }

    /// <summary>
    /// The secret must be valid Base64, or Convert.FromBase64String throws FormatException.
    /// </summary>
    public static string GenerateToken(string username, string secret, IEnumerable<KeyValuePair<string, object>> claims, int expirationSeconds = 600)
        => GenerateToken(username, Convert.FromBase64String(secret), claims, expirationSeconds);

    public static string GenerateToken(string username, string secret, string claimKey, object claimValue, int expirationSeconds = 600)
        => GenerateToken(username, Convert.FromBase64String(secret), new List<KeyValuePair<string, object>> { new (claimKey, claimValue) }, expirationSeconds);

    public static string GenerateToken(string username, byte[] secretKey, string claimKey, object claimValue, int expirationSeconds = 600)
        => GenerateToken(username, secretKey, new List<KeyValuePair<string, object>> { new (claimKey, claimValue) }, expirationSeconds);

    public static string GenerateToken(string username, byte[] secretKey, IEnumerable<KeyValuePair<string, object>>? claims, int expirationSeconds = 600, DateTime? notBefore = null)
    {
        const string EmailClaimType = ClaimTypes.Name;
        // A zero or negative lifetime becomes one second, so the token expires one second after
        // its issue or not-before time.
        if (expirationSeconds <= 0) expirationSeconds = 1;
        var signingKey = new SymmetricSecurityKey(secretKey);
        var securityTokenDescriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(new [] { new Claim(EmailClaimType, username) }),
            Expires = DateTime.UtcNow.AddSeconds(expirationSeconds),
            SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256Signature)
        };
        // With notBefore set, iat and nbf take that value and the expiry is counted from it, for
        // example notBefore plus the default 600 s, rather than from the current time.
        if (notBefore.HasValue)
        {
            securityTokenDescriptor.NotBefore = notBefore;
            securityTokenDescriptor.IssuedAt = notBefore;
            securityTokenDescriptor.Expires = notBefore.Value.AddSeconds(expirationSeconds);
        }
        var tokenHandler = new JwtSecurityTokenHandler();
        var unsignedToken = tokenHandler.CreateJwtSecurityToken(securityTokenDescriptor);
        if (claims != null)
        {
            // Extra claims are written into the payload after the handler builds it, so a key
            // matching a claim the handler already set replaces that value.
            foreach (var (key, value) in claims) unsignedToken.Payload[key] = value;
        }
        return tokenHandler.WriteToken(unsignedToken);
    }

    public static string GenerateRsaToken(string username, string privateKeyXml, string claimKey, object claimValue, int expirationSeconds = 600)
        => GenerateRsaToken(username, privateKeyXml, new List<KeyValuePair<string, object>> { new (claimKey, claimValue) }, expirationSeconds);

    public static string GenerateRsaToken(string username, string privateKeyXml, IEnumerable<KeyValuePair<string, object>>? claims, int expirationSeconds = 600, DateTime? notBefore = null)
    {
        const string EmailClaimType = ClaimTypes.Name;
        // The 2048-bit key generated here is replaced by the XML key, and ExportParameters(true)
        // requires that XML to include the private parts.
        using var csp = RSA.Create(2048);
        csp.FromXmlString(privateKeyXml);
        var rsaParamsPrivate = csp.ExportParameters(true);
        var rsaKeyPrivate = new RsaSecurityKey(rsaParamsPrivate);
        var securityTokenDescriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(new []{new Claim(EmailClaimType, username)}),
            Expires = DateTime.UtcNow.AddSeconds(expirationSeconds),
            SigningCredentials = new SigningCredentials(rsaKeyPrivate, SecurityAlgorithms.RsaSha256)
        };
        if (notBefore.HasValue)
        {
            securityTokenDescriptor.NotBefore = notBefore;
            securityTokenDescriptor.IssuedAt = notBefore;
            securityTokenDescriptor.Expires = notBefore.Value.AddSeconds(expirationSeconds);
        }
        var tokenHandler = new JwtSecurityTokenHandler();
        var unsignedToken = tokenHandler.CreateJwtSecurityToken(securityTokenDescriptor);
        if (claims != null)
        {
            foreach (var (key, value) in claims) unsignedToken.Payload[key] = value;
        }
        return tokenHandler.WriteToken(unsignedToken);
    }
}
