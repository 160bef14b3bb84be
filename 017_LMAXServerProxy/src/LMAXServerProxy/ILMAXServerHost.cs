/*
 * COM interface imported by GUID, exposing one read-only PortName string marshaled as a BSTR.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[Guid("7ca6d57f-85c0-4e0d-b49b-76e5d6ce3dbe")]
[ComImport]
interface ILMAXServerHost
{
	[DispId(1)]
		string PortName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
}
