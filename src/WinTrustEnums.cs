/*
 * Enumerations whose numeric values follow the fields of the Windows WinVerifyTrust WINTRUST_DATA
 * structure: UI choice and context, revocation checks, union choice, state action and provider
 * flags. An unmanaged allocation kind is included as well.
 */
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;

namespace Selbetra.Webterminal.Updateservice.Manager
{
    internal enum AllocMethod
    {
        HGlobal, CoTaskMem
    };

    internal enum UnionChoice
    {
        File = 1, Catalog, Blob, Signer, Cert
    };

    internal enum UiChoice
    {
        All = 1, NoUI, NoBad, NoGood
    };

    internal enum RevocationCheckFlags
    {
        None = 0, WholeChain
    };

    /// <summary>
    /// Numbered from zero, so Verify is 1 and Close is 2.
    /// </summary>
    internal enum StateAction
    {
        Ignore = 0,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    };

    /// <summary>
    /// Bit flags meant to be combined with OR; RevocationCheckChain | Safer gives 0x140. Bit 3 has
    /// no member here.
    /// </summary>
    internal enum TrustProviderFlags
    {
        UseIE4Trust = 1 << 0,
        NoIE4Chain = 1 << 1,
        NoPolicyUsage = 1 << 2,
        RevocationCheckNone = 1 << 4,
        RevocationCheckEndCert = 1 << 5,
        RevocationCheckChain = 1 << 6,
        RecovationCheckChainExcludeRoot = 1 << 7,
        Safer = 1 << 8,
        HashOnly = 1 << 9,
        UseDefaultOSVerCheck = 1 << 10,
        LifetimeSigning = 1 << 11,
    }

    internal enum UIContext
    {
        Execute = 0, Install
    }
}
