using System.Runtime.InteropServices;
using System.Security;

namespace DraleFen.JLectorCfdi.UI.WPF.Security;

public static class SecureStringExtensions
{
	/// <summary>The plain text of a <see cref="SecureString"/> (e.g. a PasswordBox's password).</summary>
	public static string Unsecure(this SecureString secureString)
	{
		IntPtr pointer = IntPtr.Zero;
		try
		{
			pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
			return Marshal.PtrToStringUni(pointer) ?? string.Empty;
		}
		finally
		{
			// The unmanaged copy is zeroed and freed even if the conversion throws. The returned
			// string lives on in managed memory.
			Marshal.ZeroFreeGlobalAllocUnicode(pointer);
		}
	}
}
