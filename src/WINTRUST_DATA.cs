/*
 * Mirrors the Win32 WINTRUST_DATA layout field by field, so that WinVerifyTrust can read it once
 * it is marshalled. The constructor prepares a check of a single file with no UI and no revocation
 * checks. It copies the given WINTRUST_FILE_INFO into a newly allocated HGlobal block and stores
 * that block's address in pFile. The constructor never frees the block, so it stays allocated
 * until it is released with Marshal.FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;

namespace Selbetra.Webterminal.Updateservice.Manager
{
    /// <summary>
    /// Win32-Struktur WINTRUST_DATA für WinVerifyTrust. Nur blittable Felder, damit der
    /// Aufrufer sie mit fDeleteOld = true in frischen Speicher marshallen kann; die Union
    /// zeigt auf die gemarshallte WINTRUST_FILE_INFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA
    {
        public UInt32 cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        public IntPtr pFile;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;

        public WINTRUST_DATA(WINTRUST_FILE_INFO xFileInfo)
        {
            // WinVerifyTrust reads cbStruct to learn how large the passed structure is, so this
            // must be the marshalled size and not a hand-written constant.
            cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwUnionChoice = UnionChoice.File;
            pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            // fDeleteOld is false because the block was just allocated and holds no structure yet;
            // with true, the marshaller would try to free garbage field values.
            Marshal.StructureToPtr(xFileInfo, pFile, false);
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
        }
    }
}
