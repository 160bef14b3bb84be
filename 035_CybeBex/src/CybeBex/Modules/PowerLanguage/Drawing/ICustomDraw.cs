/*
 * Interfaces for custom chart painting: a drawer registers with IChartCustomDrawRegistrator, whose
 * Environment converts between screen points, chart points and bar indexes and reads bar data.
 */
namespace PowerLanguage {
	public interface IChartCommands {
		void ScrollToBar(int dataN, int barN);
		void CommandLine(string command);
	}

	public interface IChartCustomDrawer {
		/// <summary>
		/// Gets the current EDrawPhases value, so one drawer can choose which layer it paints in.
		/// </summary>
		void Draw(DrawContext context, EDrawPhases phase);
	}

	public interface IChartCustomDrawRegistrator {
		void Register(IChartCustomDrawer drawer);
		void Unregister(IChartCustomDrawer drawer);
		void ReDraw();

		IDrawDataEnviroment Environment { get; }
	}

	public interface ICustomToolBar {
		void AccessToolBar(ToolBarAction action);
		void AccessToolBarAsync(ToolBarAction action);
		bool Visible { set; }
	}

	public interface IDrawDataEnviroment {
		ChartPoint Point2ChartPoint(System.Drawing.PointF p);
		System.Drawing.PointF ChartPoint2Point(ChartPoint p);
		/// <summary>
		/// Bar indexes are uint and X coordinates are int, so a round trip needs casts both ways.
		/// </summary>
		int BarIndex2PointX(uint index);
		uint PointX2BarIndex(int X);

		IDrawSymbolBars Bars    { get; }
		IStatusLine StatusLine  { get; }
		int ChartBarCloseDistance { get; }
	}

	public interface IDrawSymbolBars {
		void Get(System.DateTime from, System.DateTime to, out Bar[] bars);

		uint Count     { get; }
		uint PureCount { get; }
		Bar this[uint i] { get; }
		Bar[] All      { get; }

		void Get(uint from, out Bar[] bars);
		void Get(uint from, uint to, out Bar[] bars);
		uint GetIndexByTime(System.DateTime dt);
	}
}
