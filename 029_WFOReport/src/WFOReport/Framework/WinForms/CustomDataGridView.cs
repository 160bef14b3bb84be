/*
 * Extends the WinForms DataGridView to owner-draw every cell: a solid background, thin right and
 * bottom grid lines, header separators that fade out, and 1-based row numbers in the row headers.
 * Mouse overrides record where a column header was grabbed and take a snapshot image of it. While
 * the button stays down, the cell painter draws that snapshot along the header row so it follows
 * the pointer during column reordering. When DataContext implements ICustomDataGridView, it
 * supplies a background colour for each column.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using BrineLia.SimplesWinForms;
using BrineLia;

namespace BrineLia.SimplesWinForms
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class CustomDataGridView : DataGridView
	{
		/// <summary>
		/// Colour of the 0.5-wide pen that CellPainting uses for every grid line.
		/// </summary>
		private Color _gridLinesColor = System.Drawing.Color.LightGray;
		private bool _isCellColored = true;
		private bool _isRowHeaderTextVisible = true;
		private bool isResizeInit = false;

		public Action ScrollChanged { get; set; }
		public Color GridLinesColor { get { return _gridLinesColor; } set { _gridLinesColor = value; } }
		/// <summary>
		/// Read only in CellPainting, and only when it implements ICustomDataGridView.
		/// </summary>
		public object DataContext { get; set; }
		public bool IsCellColored { get { return _isCellColored; } set { _isCellColored = value; } }
		public bool IsRowHeaderTextVisible { get { return _isRowHeaderTextVisible; } set { _isRowHeaderTextVisible = value; } }
		private SynchronizationContext syncContext { get; set; }

		public CustomDataGridView()
			: base()
		{
			syncContext = SynchronizationContext.Current;
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			// Virtual mode means the grid holds no cell values itself; they must be supplied
			// through CellValueNeeded.
			VirtualMode = true;
			InitDefault();
			this.CellPainting += new DataGridViewCellPaintingEventHandler(MyDataGridView_CellPainting);
			this.RowPostPaint += new DataGridViewRowPostPaintEventHandler(MyDataGridView_RowPostPaint);
			this.Resize += new EventHandler(MyDataGridView_Resize);
		}

		private void InitDefault()
		{
			this.AutoGenerateColumns = true;
			this.AllowUserToOrderColumns = true;
			this.AllowUserToResizeColumns = true;
			this.AllowUserToResizeRows = false;
			this.AllowUserToAddRows = false;
			this.AllowUserToDeleteRows = false;
			this.MultiSelect = false;
			this.BorderStyle = BorderStyle.None;
			this.ScrollBars = ScrollBars.None;
			this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.White;
			this.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			this.RowHeadersDefaultCellStyle.BackColor = System.Drawing.Color.White;
			this.RowHeadersDefaultCellStyle.SelectionBackColor = System.Drawing.Color.LightGray;
			this.RowHeadersDefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
			this.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			this.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			this.RowHeadersDefaultCellStyle.Padding = new Padding(RowHeadersWidth);
			this.BackgroundColor = System.Drawing.Color.White;
			this.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
			this.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
			this.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.EnableResizing;
		}

		/// <summary>
		/// Drag state written by the mouse overrides and read by CellPainting to place the floating
		/// header image.
		/// </summary>
		private Point MouseMovePoint { get; set; }
		private Point MouseDownPoint { get; set; }
		private Point MouseMoveDownCellCorrectPoint { get; set; }

		private int MouseDownColumnIndex { get; set; }
		private int MouseDownRowIndex { get; set; }
		private Image MouseDownColumnImage { get; set; }

		/// <summary>
		/// Renders the whole control into a full-size bitmap, then copies only rect into a bitmap
		/// of rect's size, e.g. a 80x22 header at (100,0) yields an 80x22 image of that region.
		/// </summary>
		private Bitmap GetBitmapByRectangle(Rectangle rect)
		{
			Bitmap bmp = new Bitmap(Width, Height);
			DrawToBitmap(bmp, ClientRectangle);
			Bitmap res = new Bitmap(rect.Width, rect.Height);
			using (Graphics g = Graphics.FromImage(res))
				g.DrawImage(bmp, 0, 0, rect, System.Drawing.GraphicsUnit.Pixel);
			return res;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			try
			{
				var hit = HitTest(e.X, e.Y);
				MouseDownPoint = new Point(e.X, e.Y);
				// Offset of the pointer inside the clicked cell, which keeps the image at the same
				// grab point: a click at X=130 in a column starting at 100 gives 30, so the image
				// is drawn at pointer X minus 30.
				MouseMoveDownCellCorrectPoint = new Point(e.X - hit.ColumnX, e.Y - hit.RowY);
				MouseDownColumnIndex = hit.ColumnIndex;
				MouseDownRowIndex = hit.RowIndex;


				// A snapshot is taken only for a left-button press on a column header while column
				// reordering is allowed.
				if (hit.Type == DataGridViewHitTestType.ColumnHeader
				 && (e.Button & MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left
				 && AllowUserToOrderColumns)
				{
					Rectangle rect = GetCellDisplayRectangle(MouseDownColumnIndex, MouseDownRowIndex, true);
					MouseDownColumnImage = GetBitmapByRectangle(rect);
				}
			}
			catch (Exception) { }
			finally
			{
				// Runs even if hit testing or the snapshot throws, so the base selection and
				// reorder handling is not lost.
				base.OnMouseDown(e);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			try
			{
				MouseMovePoint = new Point(e.X, e.Y);
			}
			catch (Exception) { }
			finally
			{
				base.OnMouseMove(e);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				MouseDownPoint = Point.Empty;
				MouseMoveDownCellCorrectPoint = Point.Empty;
				// A column index of -1 alone is enough to stop CellPainting from drawing the
				// floating image.
				MouseDownColumnIndex = -1;
				MouseDownColumnImage = null;
			}
			catch (Exception) { }
			finally
			{
				base.OnMouseUp(e);
			}
		}


		private void MyDataGridView_Resize(object sender, EventArgs e)
		{
			// Forces AutoSizeColumnsMode to None once, on the first resize only; later resizes
			// leave any new value alone.
			if (!isResizeInit)
			{
				this.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
				isResizeInit = true;
			}
		}

		void MyDataGridView_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
		{
			if (this.RowHeadersVisible && IsRowHeaderTextVisible)
			{
				DataGridView grid = sender as DataGridView;
				string rowIdx = (e.RowIndex + 1).ToString();
				StringFormat centerFormat = new StringFormat()
				{
					Alignment = StringAlignment.Center,
					LineAlignment = StringAlignment.Center
				};
				var i = TextRenderer.MeasureText(rowIdx, this.Font);
				// Row headers only ever grow, to the number's width plus 10 px; e.g. text 28 px
				// wide for row 1000 makes them at least 38.
				if (grid.RowHeadersWidth < i.Width + 10) grid.RowHeadersWidth = i.Width + 10;

				Rectangle headerBounds = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, grid.RowHeadersWidth, e.RowBounds.Height);
				Font f = this.Font;
				// With FullRowSelect, the first cell being selected means the whole row is
				// selected, and its number is then drawn in bold.
				if (grid[0, e.RowIndex].Selected) f = new Font(this.Font.FontFamily, this.Font.Size, FontStyle.Bold);
				e.Graphics.DrawString(rowIdx, f, SystemBrushes.ControlText, headerBounds, centerFormat);
			}
		}

		void MyDataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			using (var gridBrush = new Pen(GridLinesColor, 0.5f))
			{
				// Corner points are pulled in by one pixel so the lines fall inside this cell's
				// bounds.
				var tr = new Point(e.CellBounds.Right - 1, e.CellBounds.Top);
				var br = new Point(e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
				var bl = new Point(e.CellBounds.Left, e.CellBounds.Bottom - 1);

				// The top-left header cell has both indexes at -1 and enters both header branches;
				// this flag makes sure only one of them fills it.
				bool isBackgroundPainted = false;
				if ((e.ColumnIndex > -1 & e.RowIndex > -1))
				{
					// The border part is omitted so the default borders are never drawn; the fill
					// below covers this output, which is why the content is painted again at the
					// end.
					e.Paint(e.ClipBounds, DataGridViewPaintParts.Background
									   | DataGridViewPaintParts.ContentBackground
									   | DataGridViewPaintParts.ContentForeground
									   | DataGridViewPaintParts.ErrorIcon
									   | DataGridViewPaintParts.Focus
									   | DataGridViewPaintParts.SelectionBackground);

					var dataContext = DataContext as ICustomDataGridView;
					if (!isBackgroundPainted)
					{
						isBackgroundPainted = true;
						// Fill colour priority: selection colour for a selected cell, then the
						// DataContext colour for the column name if colouring is on, then the
						// default background.
						using (var brush = new SolidBrush((this[e.ColumnIndex, e.RowIndex].Selected ? DefaultCellStyle.SelectionBackColor
							: dataContext != null && IsCellColored ? dataContext.GetBackColor(Columns[e.ColumnIndex].Name) : DefaultCellStyle.BackColor)))
							e.Graphics.FillRectangle(brush, e.CellBounds);
					}
					//bottom right point
					e.Graphics.DrawLine(gridBrush, br, bl);
					e.Graphics.DrawLine(gridBrush, br, tr);
				}
				if (e.RowIndex == -1) // top line
				{
					if (!isBackgroundPainted)
					{
						isBackgroundPainted = true;
						using (var brush = new SolidBrush(ColumnHeadersDefaultCellStyle.BackColor))
							e.Graphics.FillRectangle(brush, e.CellBounds);
					}
					if (e.ColumnIndex > -1) e.Graphics.DrawLine(gridBrush, br, bl);
					// Gradient runs from the grid colour at 1.5 times the cell's bottom to the
					// header background at y=0, so the separator fades toward the top; for bottom
					// 21 the gradient starts at 31.
					using (var gradient = new System.Drawing.Drawing2D.LinearGradientBrush(new Point(0, (int)(br.Y * 1.5)), new Point(0, 0), gridBrush.Color, ColumnHeadersDefaultCellStyle.BackColor))
					using (var gPen = new Pen(gradient))
						e.Graphics.DrawLine(gPen, br, tr);
				}

				if (e.ColumnIndex == -1) // left line
				{
					if (!isBackgroundPainted)
					{
						isBackgroundPainted = true;
						// Reached only with RowIndex 0 or above, because the corner cell was
						// already filled in the column-header branch.
						using (var brush = new SolidBrush(!this[0, e.RowIndex].Selected ? RowHeadersDefaultCellStyle.BackColor : RowHeadersDefaultCellStyle.SelectionBackColor))
							e.Graphics.FillRectangle(brush, e.CellBounds);
					}
					if (e.RowIndex > -1) e.Graphics.DrawLine(gridBrush, br, tr);
					// The same fade runs horizontally, from the grid colour at 1.5 times the right
					// edge to the header background at x=-1, so the row-header's bottom line fades
					// toward the left.
					using (var gradient = new System.Drawing.Drawing2D.LinearGradientBrush(new Point((int)(br.X * 1.5), 0), new Point(-1, 0), gridBrush.Color, ColumnHeadersDefaultCellStyle.BackColor))
					using (var gPen = new Pen(gradient))
						e.Graphics.DrawLine(gPen, br, bl);
				}

				// Redraws text and images on top of the custom background.
				e.PaintContent(e.ClipBounds);
				if (MouseDownColumnIndex > -1 && MouseDownPoint != Point.Empty
					&& MouseMovePoint != Point.Empty
					&& MouseDownColumnImage != null)
				{
					// The snapshot is drawn on the header row (y=0), shifted by the grab offset,
					// while a header drag is in progress.
					e.Graphics.DrawImage(MouseDownColumnImage, new Point(MouseMovePoint.X - MouseMoveDownCellCorrectPoint.X, 0));
				}
				// Suppresses default painting, since every part of the cell has been drawn above.
				e.Handled = true;
			}
		}
	}
}
