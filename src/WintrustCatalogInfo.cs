/*
 * Holds three paths and turns them into an unmanaged WINTRUST_CATALOG_INFO block. MarshalOut
 * allocates each string and then the block, counting the block in n_alloc. Cleanup reads a block
 * back and frees only the three strings. The block itself stays with whoever holds the pointer,
 * who must free it after Cleanup, since Cleanup needs to read it.
 */
using System;
using System.Runtime.InteropServices;

namespace MelvoFen {
    internal class WintrustCatalogInfo {
        [StructLayout (LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        internal struct WINTRUST_CATALOG_INFO {
            internal uint     cbStruct;
            internal uint     dwCatalogVersion;
            internal IntPtr   pcwszCatalogFilePath;
            internal IntPtr   pcwszMemberTag;
            internal IntPtr   pcwszMemberFilePath;
            internal IntPtr   hMemberFile;
            internal IntPtr   pbCalculatedFileHash;
            internal uint     cbCalculatedFileHash;
            internal IntPtr   pcCatalogContext;
            internal IntPtr   hCatAdmin;
        }

        private string    catalog_file;
        private string    member_tag;
        private string    member_file;

        internal WintrustCatalogInfo (string catalog_file, string member_tag, string member_file) {
            this.catalog_file = catalog_file;
            this.member_tag   = member_tag;
            this.member_file  = member_file;
        }

        internal IntPtr MarshalOut () {
            WINTRUST_CATALOG_INFO info = new WINTRUST_CATALOG_INFO();
            // The size is taken from the managed layout, so adding or reordering fields changes
            // it; fields not set here stay zero from the default value.
            info.cbStruct              = (uint)Marshal.SizeOf(typeof(WINTRUST_CATALOG_INFO));
            info.pcwszCatalogFilePath  = WinTrustData.AllocString(this.catalog_file);
            info.pcwszMemberTag        = WinTrustData.AllocString(this.member_tag);
            info.pcwszMemberFilePath   = WinTrustData.AllocString(this.member_file);

            // The block is sized by cbStruct, so it always matches what the header claims.
            IntPtr p = Marshal.AllocHGlobal((int)info.cbStruct);
            WinTrustData.n_alloc++;
            // fDeleteOld is false because the fresh block holds no earlier structure whose
            // references could be freed.
            Marshal.StructureToPtr(info, p, false);
            return p;
        }

        /// <summary>
        /// PtrToStructure returns a copy, so the string pointers are read from the block as it
        /// stands in memory.
        /// </summary>
        internal static void Cleanup (IntPtr p) {
            WINTRUST_CATALOG_INFO info = Marshal.PtrToStructure<WINTRUST_CATALOG_INFO>(p);
            WinTrustData.Deallocate(info.pcwszCatalogFilePath);
            WinTrustData.Deallocate(info.pcwszMemberTag);
            WinTrustData.Deallocate(info.pcwszMemberFilePath);
        }
    }
}
