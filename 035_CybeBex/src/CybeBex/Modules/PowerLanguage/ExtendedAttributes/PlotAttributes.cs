/*
 * Value type that holds how a plot looks; its constructors chain into one main constructor and
 * fill the gaps from the plot number or from a shared random generator through a six-colour
 * palette.
 */
namespace PowerLanguage
{
	public struct PlotAttributes {
		private static readonly System.Drawing.Color[] s_palette = new System.Drawing.Color[] {
			System.Drawing.Color.Red,
			System.Drawing.Color.Blue,
			System.Drawing.Color.Cyan,
			System.Drawing.Color.Yellow,
			System.Drawing.Color.Magenta,
			System.Drawing.Color.Green
		};

		private static readonly System.Random s_rand = new System.Random();

		internal static System.Drawing.Color generate_color_by_num(int num) {
			// Wraps any number into the palette: 7 gives index 1 (Blue) and -2 gives 2 (Cyan);
			// int.MinValue makes Math.Abs throw OverflowException.
			return s_palette[System.Math.Abs(num) % s_palette.Length];
		}

		internal static string generate_name_by_num(int plotNum) {
			// For example, 3 gives "Plot3".
			return "Plot" + plotNum;
		}

		public PlotAttributes(
			string name,
			PowerLanguage.EPlotShapes type,
			System.Drawing.Color fgColor,
			System.Drawing.Color bgColor,
			int width,
			PowerLanguage.EPlotStyle style,
			bool showLastPriceMarker
		) {
			this.Name = name;
			this.Type = type;
			this.Color = fgColor;
			this.BGColor = bgColor;
			this.Width = width;
			this.Style = style;
			this.MarkerLastPrice = showLastPriceMarker;
			this.Alignment = PowerLanguage.PlotAlignment.Center;
			this.Format = PowerLanguage.PlotFormat.SameAsInstrument;
			this.Precision = 5;
			// Any style other than Solid forces Width to 1, so width 3 with Dash becomes 1.
			if (this.Style != EPlotStyle.Solid) {
				this.Width = 1;
			}
		}

		public PlotAttributes(
			string name,
			PowerLanguage.EPlotShapes type,
			System.Drawing.Color fgColor,
			System.Drawing.Color bgColor,
			int width,
			int style,
			bool showLastPriceMarker
		) : this(name, type, fgColor, bgColor, width, (PowerLanguage.EPlotStyle)style, showLastPriceMarker) { }

		/// <summary>
		/// Fills in a black background, width 0, style 0 (Solid, so the width stays 0) and the
		/// last-price marker.
		/// </summary>
		public PlotAttributes(string name, PowerLanguage.EPlotShapes type, System.Drawing.Color fgColor)
			: this(name, type, fgColor, System.Drawing.Color.Black, 0, 0, true) { }

		public PlotAttributes(string name, int plotNum)
			: this(name, PowerLanguage.EPlotShapes.Line, generate_color_by_num(plotNum)) { }

		/// <summary>
		/// s_rand.Next(6) returns 0 to 5, so repeated calls with the same name can get different
		/// colours.
		/// </summary>
		public PlotAttributes(string name)
			: this(name, s_rand.Next(s_palette.Length)) { }

		/// <summary>
		/// For example, 8 gives the name "Plot8" and index 8 % 6 = 2, which is Cyan.
		/// </summary>
		public PlotAttributes(int plotNum)
			: this(generate_name_by_num(plotNum), plotNum) { }

		public string Name;
		public PowerLanguage.EPlotShapes Type;
		public System.Drawing.Color Color;
		public System.Drawing.Color BGColor;
		public int Width;
		public PowerLanguage.EPlotStyle Style;
		public bool MarkerLastPrice;
		public PowerLanguage.PlotAlignment Alignment;
		public PowerLanguage.PlotFormat Format;
		public int Precision;
	}
}
