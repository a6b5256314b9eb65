/*
 * Mirrors the native file-info block used for file checks. Cleanup frees only its path string; the
 * handle and subject pointer are left untouched, and so is the block itself.
 */
using System;
using System.Runtime.InteropServices;

namespace MelvoFen {
    internal static class WinTrustFileInfo {
        [StructLayout (LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        internal struct WINTRUST_FILE_INFO {
            internal uint     cbStruct;
            internal IntPtr   pcwszFilePath;
            internal IntPtr   hFile;
            internal IntPtr   pgKnownSubject;
        }

        internal static void Cleanup (IntPtr p) {
            WinTrustData.Deallocate(Marshal.PtrToStructure<WINTRUST_FILE_INFO>(p).pcwszFilePath);
        }
    }
}
