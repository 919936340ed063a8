/*
 * Declares the native window calls the program shares and wraps the kernel32 free-space query, so
 * callers get a filled DISKINFO or an IOException that carries the Win32 error.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Win32 calls shared by the program.
	/// </summary>
	public static class Win32Func
	{
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle,
			int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool DestroyWindow(IntPtr hWnd);

		/// <summary>
		/// EntryPoint names the wide-character export, which matches CharSet.Unicode marshalling of
		/// the path.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceExW", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable,
			out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

		/// <summary>
		/// Space on the volume that holds inFolder; throws IOException when it can't be read.
		/// </summary>
		public static DISKINFO GetDiskFreeSpace(string inFolder)
		{
			DISKINFO info = new DISKINFO();
			// The three out arguments fill the struct's fields directly; on failure the last error
			// is read at once, before another native call can replace it.
			if (!GetDiskFreeSpaceEx(inFolder, out info.ulFreeBytesAvailable, out info.ulTotalNumberOfBytes, out info.ulTotalNumberOfFreeBytes))
				throw new IOException(inFolder, new Win32Exception(Marshal.GetLastWin32Error()));
			return info;
		}
	}
}
