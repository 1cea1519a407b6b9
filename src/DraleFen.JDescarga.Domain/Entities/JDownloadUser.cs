/*
 * Holds one user record: an identifier, an RFC value, a name and a password.
 */
namespace DraleFen.JDescarga.Domain.Entities;

public class JDownloadUser
{
    public int JDownloadUserId { get; set; }
    public string RFC { get; set; }
    public string Name { get; set; }
    public string Password { get; set; }
}
