/*
 * Windows interop types: option enums for web status handling and restarts, enums and structs laid
 * out to match native privilege and WinVerifyTrust structures, and a driver install flag. The
 * WINTRUST_DATA constructor sets up a file check with no UI and no revocation check, and copies
 * the file info into unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Cyronor.Base.Tools
{
    public enum WebStatusDatHandling
    {
        DontTouch,
        Create,
        Delete,
    }

    public enum RestartOptions
    {
        /// <summary>
        /// LogOff through PowerOff have the values 0, 1, 2 and 8; Suspend and Hibernate are
        /// negative, so they never equal any of those.
        /// </summary>
        LogOff = 0x00000000,
        ShutDown = 0x00000001,
        Reboot = 0x00000002,
        PowerOff = 0x00000008,
        Suspend = -1,
        Hibernate = -2,
    }

    enum UIContext
    {
        Execute,
        Install
    }

    enum UiChoice
    {
        /// <summary>
        /// All starts at 1, so NoUI is 2, NoBad 3 and NoGood 4; these are the numbers the native
        /// field receives.
        /// </summary>
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }

    enum RevocationCheckFlags
    {
        /// <summary>
        /// None leaves revocation unchecked; WholeChain (1) checks the whole certificate chain.
        /// </summary>
        None = 0x00000000,
        WholeChain = 0x00000001,
    }

    enum TrustProviderFlags
    {
        /// <summary>
        /// Each member is a distinct single bit, so several can be OR-ed together into dwProvFlags.
        /// </summary>
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800,
    }

    enum StateAction
    {
        /// <summary>
        /// Numbered from Ignore at 0 to AutoCacheFlush at 4; the declared order fixes the numbers
        /// passed to native code.
        /// </summary>
        Ignore,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    }

    enum UnionChoice
    {
        /// <summary>
        /// File is 1, then Catalog 2, Blob 3, Signer 4 and Cert 5; the value tells the native side
        /// what pInfoStruct points to.
        /// </summary>
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }

    enum AllocMethod
    {
        /// <summary>
        /// HGlobal is 0 and CoTaskMem is 1.
        /// </summary>
        HGlobal,
        CoTaskMem
    };

    /// <summary>
    /// Pack = 1 lays the fields out with no padding; with one inline LUID_AND_ATTRIBUTES the struct
    /// holds exactly one privilege, so PrivilegeCount must be 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TOKEN_PRIVILEGES
    {
        public int PrivilegeCount;
        public LUID_AND_ATTRIBUTES Privileges;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LUID_AND_ATTRIBUTES
    {
        public LUID pLuid;
        public int Attributes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LUID
    {
        /// <summary>
        /// A LUID is a 64-bit value split into two 32-bit halves.
        /// </summary>
        public int LowPart;
        public int HighPart;
    }

    /// <summary>
    /// Flags of newdev's DiInstallDriver.
    /// </summary>
    public enum DriverInstallFlags : uint
    {
        /// <summary>
        /// The uint base type matches an unsigned native flags argument.
        /// </summary>
        DriverInstallForce = 0x00000002,
    }

    /// <summary>
    /// The trust data handed to WinVerifyTrust; the field order is the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA
    {
        /// <summary>
        /// The native side reads this size field to tell which layout it was given.
        /// </summary>
        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        /// <summary>
        /// Points to the unmanaged copy of WINTRUST_FILE_INFO that the constructor allocates.
        /// </summary>
        public IntPtr pInfoStruct;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;

        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            // The size is computed from the marshaled layout, so it follows the pointer width of
            // the process, since several fields are IntPtr.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            // NoUI keeps the verification from showing any dialog.
            dwUIChoice = UiChoice.NoUI;
            // No revocation checking is requested.
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwUnionChoice = UnionChoice.File;
            // Memory from AllocHGlobal is not reclaimed by the garbage collector; whoever holds
            // this struct must release pInfoStruct with Marshal.FreeHGlobal.
            pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure to release.
            Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
            // With Ignore no state handle is kept after verification, so hWVTStateData stays zero
            // and no close call is needed.
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
        }
    }
}
