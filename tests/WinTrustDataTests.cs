/*
 * Checks that catalog data carries the expected header values and strings. Also checks that
 * Dispose balances every allocation in n_alloc with a release in n_dispose. This must hold after a
 * second Dispose and after the union is swapped for file data by hand.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace MelvoFen {
    // The counters are static: one class, so the tests don't run at once.
    public class WinTrustDataTests {
        [Fact]
        public void CatalogDataPointsAtTheMemberStrings () {
            using (WinTrustData wtd = new WinTrustData(new WintrustCatalogInfo("c.cat", null, "m.dll"))) {
                WinTrustData.WINTRUST_DATA d = wtd.data;
                // The constructor is expected to fill StructSize from the managed struct size.
                Assert.Equal(Marshal.SizeOf<WinTrustData.WINTRUST_DATA>(), d.StructSize);
                Assert.Equal(WinTrustDataChoice.Catalog, d.UnionChoice);
                Assert.Equal(WinTrustDataStateAction.Verify, d.StateAction);
                Assert.Equal(WinTrustDataRevocationChecks.WholeChain, d.RevocationChecks);
                // Only the MD2/MD4 flag stays, set from 6.2 on (Windows, or the kernel's version elsewhere).
                bool md = Environment.OSVersion.Version >= new Version(6, 2);
                // default is the zero flag value, expected below 6.2.
                Assert.Equal(md ? WinTrustDataProvFlags.DisableMD2andMD4 : default, d.ProvFlags);
                Assert.Equal(WinTrustDataUIChoice.None, d.UIChoice);
                Assert.Equal(WinTrustDataUIContext.Execute, d.UIContext);

                var info = Marshal.PtrToStructure<WintrustCatalogInfo.WINTRUST_CATALOG_INFO>(d.UnionDataPtr);
                Assert.Equal((uint)Marshal.SizeOf(info), info.cbStruct);
                Assert.Equal("c.cat", Marshal.PtrToStringUni(info.pcwszCatalogFilePath));
                // A null tag is expected to stay a zero pointer rather than become an allocated
                // empty string.
                Assert.Equal(IntPtr.Zero, info.pcwszMemberTag);
                Assert.Equal("m.dll", Marshal.PtrToStringUni(info.pcwszMemberFilePath));
            }
        }

        [Fact]
        public void DisposeFreesEachStringAndTheBlockOnce () {
            // Snapshot the counters so only this test's changes count; 4 is the three strings plus
            // the block.
            long a = WinTrustData.n_alloc, f = WinTrustData.n_dispose;
            WinTrustData wtd = new WinTrustData(new WintrustCatalogInfo("c.cat", "tag", "m.dll"));
            wtd.Dispose();
            // A repeated Dispose must add nothing, which the unchanged deltas and the zeroed
            // UnionDataPtr show.
            wtd.Dispose();
            Assert.Equal(IntPtr.Zero, wtd.data.UnionDataPtr);
            Assert.Equal(4, WinTrustData.n_alloc - a);
            Assert.Equal(4, WinTrustData.n_dispose - f);
        }

        [Fact]
        public void DisposeOfFileDataFreesItsPath () {
            // Disposing here frees the catalog block first, so replacing the union leaks nothing
            // and the counters start afterwards.
            WinTrustData wtd = new WinTrustData(new WintrustCatalogInfo(null, null, null));
            wtd.Dispose();
            long a = WinTrustData.n_alloc, f = WinTrustData.n_dispose;
            var info = new WinTrustFileInfo.WINTRUST_FILE_INFO { pcwszFilePath = WinTrustData.AllocString("f.exe") };
            // With UnionChoice set to File, the next Dispose is expected to free through the
            // file-info path; 2 is the path string plus the block.
            wtd.data.UnionChoice = WinTrustDataChoice.File;
            wtd.data.UnionDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(info));
            // Counted by hand, as MarshalOut does, so allocations can balance against releases.
            WinTrustData.n_alloc++;
            Marshal.StructureToPtr(info, wtd.data.UnionDataPtr, false);
            // The test relies on Dispose acting again once UnionDataPtr is non-zero.
            wtd.Dispose();
            Assert.Equal(2, WinTrustData.n_alloc - a);
            Assert.Equal(2, WinTrustData.n_dispose - f);
        }
    }
}
