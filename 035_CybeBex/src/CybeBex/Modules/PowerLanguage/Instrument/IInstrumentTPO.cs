/*
 * TPO data for an instrument, with settings, current level and POC values, and a full TPO series.
 */
namespace PowerLanguage {
	public interface IInstrumentTPO: ITPOData {
		ITPOSettings Settings { get; }
		ITPODynamicSettings DynamicSettings { get; }

		int  LevelsCountValue { get; }
		double LevelHighValue { get; }
		double LevelLowValue { get; }
		double POCPriceValue { get; }
		int    POCBlocksValue { get; }

		ITPODataRand FullTPOData { get; }
	}
}
