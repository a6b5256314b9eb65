/*
 * Builds catalog check data from the command-line arguments and prints its header fields. It then
 * reads the three strings back through the union pointer. After disposal it prints the allocation
 * and release counters, so any imbalance is visible.
 */
using System;
using System.Runtime.InteropServices;
using MelvoFen;

// Usage: CATALOG MEMBER_TAG MEMBER_FILE; a missing argument is passed on as null.
string Arg (int i) => i < args.Length ? args[i] : null;

// The block ends before the counters are printed, so they include everything Dispose released.
using (WinTrustData wtd = new WinTrustData(new WintrustCatalogInfo(Arg(0), Arg(1), Arg(2)))) {
    WinTrustData.WINTRUST_DATA d = wtd.data;
    Console.WriteLine($"StructSize={d.StructSize} UnionChoice={d.UnionChoice} StateAction={d.StateAction} RevocationChecks={d.RevocationChecks} ProvFlags={d.ProvFlags} UIChoice={d.UIChoice} UIContext={d.UIContext}");
    // Reading the union as a catalog block is valid only because catalog info was passed in; a
    // zero string pointer reads back as null and prints empty.
    var info = Marshal.PtrToStructure<WintrustCatalogInfo.WINTRUST_CATALOG_INFO>(d.UnionDataPtr);
    Console.WriteLine($"catalog: {Marshal.PtrToStringUni(info.pcwszCatalogFilePath)}");
    Console.WriteLine($"member tag: {Marshal.PtrToStringUni(info.pcwszMemberTag)}");
    Console.WriteLine($"member file: {Marshal.PtrToStringUni(info.pcwszMemberFilePath)}");
}
Console.WriteLine($"n_alloc={WinTrustData.n_alloc} n_dispose={WinTrustData.n_dispose}");
