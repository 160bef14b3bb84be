/*
 * Chart drawing objects: containers create arrows and rectangles and list them by EDrawingSource,
 * and each object carries the ID, existence, delete and lock members of IDrawObject.
 */
namespace PowerLanguage {
	public interface IDrawObject: System.IEquatable<IDrawObject> {
		int ID      { get; }
		bool Exist  { get; }
		bool Delete();
		bool Locked { get; set; }
		bool AnchorToBars { get; set; }
	}

	public interface IArrowContainer {
		/// <summary>
		/// The overloads differ only in the last argument: an int binds the dataStream version and
		/// a bool binds the onSameSubchart one.
		/// </summary>
		IArrowObject Create(ChartPoint point, bool direction, int dataStream);
		IArrowObject Create(ChartPoint point, bool direction, bool onSameSubchart);
		IArrowObject Create(ChartPoint point, bool direction);

		IArrowObject Active { get; }

		System.Collections.Generic.IEnumerable<IArrowObject> GetArrowObjects(EDrawingSource drawingSource);
	}

	/// <summary>
	/// Implements IEquatable for both IDrawObject and IArrowObject, so an implementer supplies two
	/// Equals methods.
	/// </summary>
	public interface IArrowObject: IDrawObject, System.IEquatable<IArrowObject> {
		ChartPoint Location { get; set; }
		EArrowForms Style   { get; set; }
		/// <summary>
		/// Read-only here; Create is where the direction is passed in.
		/// </summary>
		bool Direction      { get; }
		int Size            { get; set; }

		System.Drawing.Color Color       { get; set; }
		System.Drawing.Color TextColor   { get; set; }
		System.Drawing.Color TextBGColor { get; set; }

		string Text  { get; set; }
		int TextSize { get; set; }

		bool HaveFont(System.Drawing.FontStyle style);
		void SetFont(System.Drawing.FontStyle style, bool val);
		string FontName { get; set; }
	}

	public interface IRectangleContainer {
		IRectangleObject Create(ChartPoint start, ChartPoint end, int dataStream);
		IRectangleObject Create(ChartPoint start, ChartPoint end, bool onSameSubchart);
		IRectangleObject Create(ChartPoint start, ChartPoint end);

		IRectangleObject Active { get; }

		System.Collections.Generic.IEnumerable<IRectangleObject> GetRectangleObjects(EDrawingSource drawingSource);
	}

	public interface IRectangleObject: IDrawObject, System.IEquatable<IRectangleObject> {
		ChartPoint Begin { get; set; }
		ChartPoint End   { get; set; }

		System.Drawing.Color Color     { get; set; }
		System.Drawing.Color FillColor { get; set; }

		ETLStyle BorderStyle  { get; set; }
		ERectPattern Pattern  { get; set; }
		int Size              { get; set; }
	}

	internal interface ISimpleDrwCollection<T> {
		/// <summary>
		/// Shaped for a cursor walk: GetFirst fills drw with a first item, GetNext takes the
		/// previous item as prev, and each returns a bool beside its out value.
		/// </summary>
		bool GetFirst(EDrawingSource drawingSource, out T drw);
		bool GetNext(EDrawingSource drawingSource, T prev, out T drw);
	}
}
