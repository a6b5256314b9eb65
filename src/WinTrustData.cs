/*
 * Builds and owns the WINTRUST_DATA block passed to Windows trust verification. Create fills fixed
 * defaults, the private constructor adds the MD2/MD4 flag based on OS version, and the catalog
 * constructor overrides fields for a verify call on a marshalled catalog pointer. The union
 * pointer belongs to the instance and is released in Dispose. The static n_alloc and n_dispose
 * counters track HGlobal allocations and frees across all instances.
 */
using System;
using System.Runtime.InteropServices;

namespace MelvoFen {
    [StructLayout (LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class WinTrustData : IDisposable {
        [StructLayout (LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        [System.Diagnostics.DebuggerNonUserCode]
        internal struct WINTRUST_DATA {
            internal int                   StructSize;
            internal IntPtr                PolicyCallbackData;
            internal IntPtr                SIPClientData;
            internal WinTrustDataUIChoice  UIChoice;
            internal WinTrustDataRevocationChecks  RevocationChecks;
            internal WinTrustDataChoice            UnionChoice;
            internal IntPtr                        UnionDataPtr;
            internal WinTrustDataStateAction       StateAction;
            internal IntPtr                        StateData;
            internal IntPtr                        URLReference;
            internal WinTrustDataProvFlags         ProvFlags; 
            internal WinTrustDataUIContext         UIContext;

            [System.Security.Permissions.SecurityPermission (System.Security.Permissions.SecurityAction.Demand, UnmanagedCode=true)]
            internal static WINTRUST_DATA Create (WinTrustDataChoice union_choice, IntPtr union_ptr) {
                // Pointer fields not assigned here stay IntPtr.Zero from the default struct.
                WINTRUST_DATA data                 = new WINTRUST_DATA();
                data.StructSize                    = Marshal.SizeOf(typeof(WINTRUST_DATA));
                data.UIChoice                      = WinTrustDataUIChoice.None;
                data.RevocationChecks              = WinTrustDataRevocationChecks.None;
                data.StateAction                   = WinTrustDataStateAction.Ignore;
                data.ProvFlags                     = WinTrustDataProvFlags.RevocationCheckChainExcludeRoot;
                data.UIContext                     = WinTrustDataUIContext.Execute;
                data.UnionChoice                   = union_choice;
                data.UnionDataPtr                  = union_ptr;

                return data;
            }
        }

        public WINTRUST_DATA      data;
        internal static long      n_alloc;
        internal static long      n_dispose;

        private WinTrustData(WinTrustDataChoice union_choice, IntPtr union_ptr) {
            this.data = WINTRUST_DATA.Create(union_choice, union_ptr);
            // Adds DisableMD2andMD4 on 6.1 with a service pack or any later version. For example,
            // 6.1 with ServicePack "Service Pack 1" gets it, 6.1 with an empty string or 6.0 does
            // not, and 10.0 does.
            if (Environment.OSVersion.Version.Major > 6 || 
                (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1) ||
                (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1 && !String.IsNullOrEmpty(Environment.OSVersion.ServicePack))) {
                this.data.ProvFlags |= WinTrustDataProvFlags.DisableMD2andMD4;
            }
        }

        internal WinTrustData(WintrustCatalogInfo wci)
            : this(WinTrustDataChoice.Catalog, wci.MarshalOut()) {
            this.data.StateAction    = WinTrustDataStateAction.Verify;
            this.data.RevocationChecks = WinTrustDataRevocationChecks.WholeChain;
            // Masks ProvFlags down to the DisableMD2andMD4 bit, so RevocationCheckChainExcludeRoot
            // from Create is cleared and only the version-dependent bit can remain.
            this.data.ProvFlags       &= WinTrustDataProvFlags.DisableMD2andMD4;
            this.data.URLReference     = IntPtr.Zero;
            this.data.PolicyCallbackData = IntPtr.Zero;
            this.data.SIPClientData      = IntPtr.Zero;
            this.data.StateData          = IntPtr.Zero;
        }

        /// <summary>
        /// Because Dispose zeroes the pointer, a finalizer run after an explicit Dispose does
        /// nothing.
        /// </summary>
        ~WinTrustData () {
            this.Dispose();
        }

        /// <summary>
        /// Returns IntPtr.Zero for null without counting it; each non-null string is copied to
        /// unmanaged UTF-16 memory and counted in n_alloc, for later release through Deallocate.
        /// </summary>
        internal static IntPtr AllocString (string s) {
            if (s == null)
                return IntPtr.Zero;
            n_alloc++;
            return Marshal.StringToHGlobalUni(s);
        }

        /// <summary>
        /// Zero pointers are skipped, so only real frees raise n_dispose.
        /// </summary>
        internal static void Deallocate (IntPtr p) {
            if (p != IntPtr.Zero) {
                n_dispose++;
                Marshal.FreeHGlobal(p);
            }
        }

        public void Dispose() {
            if (this.data.UnionDataPtr != IntPtr.Zero) {
                // File and Catalog data get a type-specific Cleanup before the block itself is
                // freed; any other choice only frees the block.
                switch (this.data.UnionChoice) {
                    case WinTrustDataChoice.File:
                        WinTrustFileInfo.Cleanup(data.UnionDataPtr);
                        break;
                    case WinTrustDataChoice.Catalog:
                        WintrustCatalogInfo.Cleanup(data.UnionDataPtr);
                        break;
                }
                n_dispose++;
                Marshal.FreeHGlobal(data.UnionDataPtr);
                // Zeroing the pointer stops a second Dispose from freeing the same memory twice.
                data.UnionDataPtr = IntPtr.Zero;
            }
        }
    }
}
