/*
 * Stores the licence token as a plain text file under the user's local application data. LoadToken
 * returns null when the file is missing and trims surrounding whitespace. SaveToken creates the
 * folder and overwrites any previous token.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Services.Storage;

/// <summary>Keeps the licence token in the user's local application data.</summary>
public class TokenStorageService
{
	private static readonly string _tokenFile = Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JdeJabali", "JCFDI", "license.token");

	public string? LoadToken() => File.Exists(_tokenFile) ? File.ReadAllText(_tokenFile).Trim() : null;

	public void SaveToken(string token)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(_tokenFile)!);
		File.WriteAllText(_tokenFile, token);
	}
}
