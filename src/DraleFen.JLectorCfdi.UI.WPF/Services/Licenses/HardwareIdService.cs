using System.Security.Cryptography;
using System.Text;

namespace DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;

/// <summary>An identifier of this machine for the licence: a hash of its name, user, OS and processors.</summary>
public class HardwareIdService
{
	public string GetHardwareId()
	{
		// Renaming the machine or the user, updating the OS or changing the processor count gives
		// another id.
		string machine = string.Join('|', Environment.MachineName, Environment.UserName,
			Environment.OSVersion.VersionString, Environment.ProcessorCount, Environment.Is64BitOperatingSystem);
		// 64 uppercase hex characters.
		return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machine)));
	}
}
