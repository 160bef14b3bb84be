/*
 * Declares a COM interface, matched by its GUID and embedded as a type identifier, for reading a
 * set of results. It exposes a sample count with an indexer that returns each sample as a raw
 * IUnknown object, data column captions, and signals with their named inputs. It also has a
 * readable and writable robustness parameter string and an ApplyForecast call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace OptimizeManager.interop
{
	[Guid("ED27F5C8-4BD1-44A0-BB86-10CA6AD5056C")]
	[ComImport]
	[TypeIdentifier]
	public interface IWFOResultsHelper
	{
		uint SamplesCount
		{
			[DispId(1)]
			get;
		}

		[IndexerName("Sample")]
		object this[[In] uint SampleIndex]
		{
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.IUnknown)]
			get;
		}

		uint DataColumnCount
		{
			[DispId(3)]
			get;
		}

		/// <summary>
		/// Indexed COM properties appear as SpecialName get_ methods, which C# calls directly.
		/// </summary>
		[SpecialName]
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_DataColumnCaption([In] uint ColumnIndex);

		uint SignalsCount
		{
			[DispId(5)]
			get;
		}

		[SpecialName]
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_SignalName([In] uint SignalIndex);

		[DispId(7)]
		[SpecialName]
		uint get_SignalInputsCount([In] uint SignalIndex);

		[SpecialName]
		[DispId(8)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_SignalInputName([In] uint SignalIndex, [In] uint InputIndex);

		string RobustnessParams
		{
			[DispId(9)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(9)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(11)]
		void ApplyForecast();
	}
}
