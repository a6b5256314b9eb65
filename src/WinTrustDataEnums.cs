/*
 * Typed values for the WINTRUST_DATA fields, limited to the members this code uses; each has a
 * uint base to match the native field width.
 */
using System;

namespace MelvoFen {
    internal enum WinTrustDataUIChoice : uint {
        None = 2
    }

    internal enum WinTrustDataRevocationChecks : uint {
        None       = 0,
        WholeChain = 1
    }

    internal enum WinTrustDataChoice : uint {
        File    = 1,
        Catalog = 2
    }

    internal enum WinTrustDataStateAction : uint {
        Ignore = 0,
        Verify = 1
    }

    /// <summary>
    /// Values combine with bitwise or.
    /// </summary>
    [Flags]
    internal enum WinTrustDataProvFlags : uint {
        RevocationCheckChainExcludeRoot = 0x80,
        DisableMD2andMD4                = 0x2000
    }

    internal enum WinTrustDataUIContext : uint {
        Execute = 0
    }
}
