/*
 * Checks a file's Authenticode signature through the Windows WinVerifyTrust API. The private
 * overload builds the file info and trust data, copies the action GUID and the data into unmanaged
 * memory, and calls the API with no window handle. Its using blocks free that memory afterwards.
 * IsTrusted turns the returned status into a boolean.
 */
using System;
using System.Runtime.InteropServices;

namespace Selbetra.Webterminal.Updateservice.Manager {
    internal static class AuthenticodeTools
    {
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        private static uint WinVerifyTrust(String fileName)
        {
            Guid wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result = 0;
            using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
            using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
            {
                WINTRUST_DATA wvtData = new WINTRUST_DATA(fileInfo);
                IntPtr pGuid = (IntPtr)guidPtr;
                IntPtr pWvtData = (IntPtr)wvtDataPtr;
                Marshal.StructureToPtr(wintrust_action_generic_verify_v2, pGuid, true);
                Marshal.StructureToPtr(wvtData, pWvtData, true);
                result = WinVerifyTrust(IntPtr.Zero, pGuid, pWvtData);
            }
            return result;
        }
        public static bool IsTrusted(string fileName)
        {
            // WinVerifyTrust returns zero on success, so any nonzero status gives false, whether
            // it is an error or a rejected signature.
            return WinVerifyTrust(fileName) == 0;
        }
    }
}
