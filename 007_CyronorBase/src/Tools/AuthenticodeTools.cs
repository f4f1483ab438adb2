/*
 * Asks the Windows WinVerifyTrust API whether a file's Authenticode signature is trusted. The
 * private wrapper builds the file-info and trust-data structures, copies them and the action GUID
 * into unmanaged memory, and makes the call with no parent window; IsTrusted then turns the status
 * into a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Cyronor.Base.Tools
{
    public static class AuthenticodeTools
    {
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        private static uint WinVerifyTrust(string fileName)
        {
            Guid wintrustActionGenericVerifyV2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result;

            // The using blocks free both HGlobal buffers and any subject GUID memory when the call
            // returns, and also when it throws.
            using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
            using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
            {
                WINTRUST_DATA wvtData = new WINTRUST_DATA(fileInfo);
                IntPtr pGuid = guidPtr;
                IntPtr pWVTData = wvtDataPtr;

                Marshal.StructureToPtr(wintrustActionGenericVerifyV2, pGuid, true);
                Marshal.StructureToPtr(wvtData, pWVTData, true);

                result = WinVerifyTrust(IntPtr.Zero, pGuid, pWVTData);
            }

            return result;
        }

        public static bool IsTrusted(string fileName)
        {
            // Zero is the only success status; every other status code counts as untrusted.
            return WinVerifyTrust(fileName) == 0;
        }
    }
}
