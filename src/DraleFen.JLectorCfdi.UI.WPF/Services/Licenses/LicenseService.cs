/*
 * Splits a compact JWT into header, payload and signature. It checks that alg is RS256 and
 * verifies the PKCS#1 SHA-256 signature over the text "header.payload". It then turns the
 * payload's properties into claims and rejects a token whose exp is missing, unparseable or past.
 * The listed parse, key and crypto exceptions become null, so callers get either a principal or
 * null. IsRfcAuthorized reuses this validation and then looks for a matching rfc claim.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;

/// <summary>
/// Validates a licence token (a JWT signed with RS256) against the public key (PEM) of the licence's signer.
/// No key ships, so no token is valid.
/// </summary>
public class LicenseService : ILicenseService
{
	private const string PublicKey = "";

	public ClaimsPrincipal? ValidateLocalToken(string jwtToken)
	{
		// A null token gives an empty array. A token with a missing or extra dot fails the
		// three-part test before any decoding happens.
		string[] parts = jwtToken?.Split('.') ?? [];
		if (string.IsNullOrWhiteSpace(PublicKey) || parts.Length != 3)
			return null;

		try
		{
			using RSA rsa = RSA.Create();
			rsa.ImportFromPem(PublicKey);

			using JsonDocument header = JsonDocument.Parse(FromBase64Url(parts[0]));
			// The signature covers the ASCII bytes of the first two parts exactly as received, not
			// the decoded JSON.
			if (header.RootElement.GetProperty("alg").GetString() != "RS256"
				|| !rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]),
					HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
			{
				return null;
			}

			using JsonDocument payload = JsonDocument.Parse(FromBase64Url(parts[1]));
			List<Claim> claims = [];
			foreach (JsonProperty property in payload.RootElement.EnumerateObject())
			{
				// An array becomes one claim per element, all with the same type. For example, an
				// rfc of [A, B] yields two rfc claims, which IsRfcAuthorized searches. Other
				// values keep their raw JSON text, so an exp of 1700000000 becomes "1700000000".
				if (property.Value.ValueKind == JsonValueKind.Array)
					claims.AddRange(property.Value.EnumerateArray().Select(value => new Claim(property.Name, value.ToString())));
				else
					claims.Add(new Claim(property.Name, property.Value.ToString()));
			}

			Claim? expires = claims.FirstOrDefault(claim => claim.Type == "exp");
			// The expiry check allows no clock skew: the token is rejected as soon as exp is
			// earlier than the current UTC time.
			if (expires is null || !long.TryParse(expires.Value, out long seconds)
				|| DateTimeOffset.FromUnixTimeSeconds(seconds) < DateTimeOffset.UtcNow)
			{
				return null;
			}

			// The ClaimsIdentity is given an authentication type, so IsAuthenticated is true.
			return new ClaimsPrincipal(new ClaimsIdentity(claims, "JCFDI"));
		}
		catch (Exception ex) when (ex is FormatException or JsonException or CryptographicException or ArgumentException or KeyNotFoundException or InvalidOperationException)
		{
			return null;
		}
	}

	public bool IsRfcAuthorized(string jwtToken, string currentXmlRfc)
		=> ValidateLocalToken(jwtToken)?.FindAll("rfc")
			.Any(claim => string.Equals(claim.Value, currentXmlRfc, StringComparison.OrdinalIgnoreCase)) ?? false;

	private static byte[] FromBase64Url(string value)
	{
		string base64 = value.Replace('-', '+').Replace('_', '/');
		// Restores the padding that base64url drops. Length 10 gets (4 - 2) % 4 = 2 '='
		// characters, and length 12 gets 0. Length 9 gets 3 and is still invalid, so it throws
		// FormatException, which the caller catches.
		return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
	}
}
