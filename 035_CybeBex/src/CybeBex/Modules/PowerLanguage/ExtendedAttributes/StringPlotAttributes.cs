/*
 * Text-plot counterpart of PlotAttributes that reuses its name and palette helpers; its
 * constructors set Center alignment.
 */
namespace PowerLanguage
{
	public struct StringPlotAttributes {
		public StringPlotAttributes(
			string name,
			System.Drawing.Color color,
			System.Drawing.Color bgColor
		) {
			this.Name = name;
			this.Color = color;
			this.BGColor = bgColor;
			this.Alignment = PowerLanguage.PlotAlignment.Center;
		}

		public StringPlotAttributes(string name, System.Drawing.Color color)
			: this(name, color, System.Drawing.Color.Black) { }

		/// <summary>
		/// For example, 4 gives "Plot4" in Magenta on a black background.
		/// </summary>
		public StringPlotAttributes(int plotNum)
			: this(
				PowerLanguage.PlotAttributes.generate_name_by_num(plotNum),
				PowerLanguage.PlotAttributes.generate_color_by_num(plotNum)
			) { }

		public string Name;
		public System.Drawing.Color Color;
		public System.Drawing.Color BGColor;
		public PowerLanguage.PlotAlignment Alignment;
	}
}
