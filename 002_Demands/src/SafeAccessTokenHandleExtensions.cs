/*
 * Duplicates a Windows access-token handle inside the current process through DuplicateHandle,
 * keeping the source's access rights; the caller owns a duplicated handle, and an invalid token is
 * returned unchanged.
 */
using Microsoft.Win32.SafeHandles;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Demands;

public static class SafeAccessTokenHandleExtensions
{
	private const uint DUPLICATE_SAME_ACCESS = 0x2;

	public static SafeAccessTokenHandle Duplicate(this SafeAccessTokenHandle accessToken)
	{
		if (accessToken.IsInvalid)
			return accessToken;

		var safeAccessTokenHandle = SafeAccessTokenHandle.InvalidHandle;

		var currentProcess = GetCurrentProcess();
		// GetCurrentProcess yields a pseudo-handle, so source and target are both this process;
		// the desired access of 0 is ignored under DUPLICATE_SAME_ACCESS, and the copy is marked
		// inheritable.
		if (!DuplicateHandle(
			currentProcess,
			accessToken,
			currentProcess,
			ref safeAccessTokenHandle,
			0,
			true,
			DUPLICATE_SAME_ACCESS
		))
		{
			// The parameterless Win32Exception reads the last Win32 error, which SetLastError on
			// the import keeps available.
			throw new System.Security.SecurityException(new Win32Exception().Message);
		}

		return safeAccessTokenHandle;
	}

	[DllImport("kernel32.dll")]
	static extern IntPtr GetCurrentProcess();

	[DllImport("kernel32.dll", SetLastError = true)]
	static extern bool DuplicateHandle(
		IntPtr hSourceProcessHandle,
		SafeAccessTokenHandle hSourceHandle,
		IntPtr hTargetProcessHandle,
		ref SafeAccessTokenHandle lpTargetHandle,
		uint dwDesiredAccess,
		bool bInheritHandle,
		uint dwOptions
	);
}
