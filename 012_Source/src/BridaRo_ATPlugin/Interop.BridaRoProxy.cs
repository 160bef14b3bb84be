/*
 * Imports a COM interface, identified by UUID_IBridaRoServerHost, with Advise and Unadvise
 * dispatch calls.
 */
using System;
using System.Runtime.InteropServices;
using IxteTo.GuidsDefinitions;

[ComImport]
[Guid(GUIDS.UUID_IBridaRoServerHost)]
public interface IBridaRoProxy
{
    [DispId(1)]
    long Advise();
    [DispId(2)]
    long Unadvise();

}
