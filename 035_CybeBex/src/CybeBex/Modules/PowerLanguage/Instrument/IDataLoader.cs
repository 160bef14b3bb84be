/*
 * A Begin/End loading pair: BeginLoadData takes a request, a callback and a state object and
 * returns a result that is later passed to EndLoadData.
 */
using ATCenterProxy.interop;

namespace PowerLanguage {
	public interface IDataLoaderResult {
		bool IsCompleted { get; }
		object State     { get; }

		Bar[] Data {get;}
		BarPriceLevels[] Data2 {get;}
		TPOProfile[] TPOData { get; }

		InstrumentDataRequest Request {
			get;
		}

		/// <summary>
		/// The real-time fields are nullable and settable, unlike the history arrays.
		/// </summary>
		Bar? RTData { get; set; }
		BarPriceLevels? RTData2 { get; set; }
		TPOProfile? RTTPOData { get; set; }
		StatusLineData? SLData { get; set; }

		DataLoadedEvent Event { get; }
	}

	public interface IDataLoader: System.IDisposable {
		IDataLoaderResult BeginLoadData(
			InstrumentDataRequest Request,
			LoadDataCallback       Sink,
			object                 State
		);

		void EndLoadData( IDataLoaderResult Result );
	}
}
