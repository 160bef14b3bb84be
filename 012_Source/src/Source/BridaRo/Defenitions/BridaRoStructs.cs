/*
 * Declares two COM-visible, serializable structs passed to the host: TCP and HTTP endpoints, each
 * a BSTR host name with a 16-bit port, and a simulation flag marshalled as a Win32 BOOL.
 */
using System;
using System.Runtime.InteropServices;
using IxteTo.GuidsDefinitions;

[ComVisible(true)]
[Guid(GUIDS.CLSID_DEFINE_ConnectionParams)]
[Serializable]
public struct SConnectionParams
{
    [MarshalAs(UnmanagedType.BStr)]
    public string m_IP;
    [MarshalAs(UnmanagedType.U2)]
    public ushort m_port;
    [MarshalAs(UnmanagedType.BStr)]
    public string m_http_IP;
    [MarshalAs(UnmanagedType.U2)]
    public ushort m_http_port;
}

[ComVisible(true)]
[Guid(GUIDS.CLSID_DEFINE_AdditionalParams)]
[Serializable]
public struct AdditionalParams
{
    [MarshalAs(UnmanagedType.Bool)]
    public bool Simulated;
}
