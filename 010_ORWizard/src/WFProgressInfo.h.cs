/*
 * Embedded COM interop view exposing a run count, the current run, and a nested IProgressInfo
 * marshaled as an interface pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace OptimizeManager.interop
{
    [ComImport, Guid("F9893A35-9008-44F7-9867-5512555CFE3A")]
    [TypeIdentifier]
    public interface IWFProgressInfo
    {
        [DispId(1)]
        uint RunCount { get; }

        [DispId(2)]
        uint CurrentRun { get; }

        [DispId(3)]
        IProgressInfo RunProgressInfo { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
