/*
 * Token settings bound from the JsonWebTokenKeys configuration section and registered as a
 * singleton; ValidateIssuer, ValidateAudience and ValidateLifetime default to true when the
 * section leaves them out.
 */
namespace TalriVio.Code.Authentication;

public class JwtSettings
{
    public bool ValidateIssuerSigningKey { get; set; }
    public string IssuerSigningKey { get; set; }
    public bool ValidateIssuer { get; set; } = true;
    public string ValidIssuer { get; set; }
    public bool ValidateAudience { get; set; } = true;
    public string ValidAudience { get; set; }
    public bool RequireExpirationTime { get; set; }
    public bool ValidateLifetime { get; set; } = true;
}
