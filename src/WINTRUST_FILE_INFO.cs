/*
 * Managed layout of the Win32 file-info structure that WinVerifyTrust reads to find the file to
 * check. The constructor records the struct size and path and leaves the file handle zero. It
 * allocates unmanaged memory only for a non-empty subject GUID, which Dispose releases.
 */
using System;
using System.Runtime.InteropServices;

namespace Selbetra.Webterminal.Updateservice.Manager {
	internal struct WINTRUST_FILE_INFO : IDisposable
	{
		public UInt32 cbStruct;
		[MarshalAs(UnmanagedType.LPTStr)]
		public String pcwszFilePath;
		public IntPtr hFile;
		public IntPtr pgKnownSubject;


		public WINTRUST_FILE_INFO(string fileName, Guid subject)
		{
			cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
			pcwszFilePath = fileName;

			if (subject != Guid.Empty)
			{
				pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
				Marshal.StructureToPtr(subject, pgKnownSubject, true);
			}
			else
			{
				pgKnownSubject = IntPtr.Zero;
			}

			hFile = IntPtr.Zero;
		}



		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// A Guid.Empty subject leaves the pointer zero, so nothing is freed then.
			if (pgKnownSubject != IntPtr.Zero){
				Marshal.DestroyStructure(this.pgKnownSubject, typeof(Guid));
				Marshal.FreeHGlobal(this.pgKnownSubject);
			}
				
			}
		#endregion
	}
}
