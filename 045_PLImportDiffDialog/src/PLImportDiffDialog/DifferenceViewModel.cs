/*
 * Turns an old and a new text into two side-by-side collection views of colored ComparedLineItem
 * rows, plus the row positions where runs of changes start. The constructor runs a DiffPlex
 * SideBySideDiffBuilder, sizes the line-number width from the longer pane, and passes each pane
 * through CreateCollectionView. That method also overwrites listAttentionPoints, so after
 * construction the list holds the new pane's positions because that pane is processed last.
 * ImageNameBuilder and ScaleX supply image paths tied to the shared DPI helper's scale.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Media;
using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;
using PLImportDiffDialog.Properties;
using BrineLia.DPIAware;

namespace PLImportDiffDialog
{
    internal class DifferenceViewModel
    {
        public string sFirstImageName { get; private set; }

        private ImageNameBuilder inb;
        public ImageNameBuilder ImageNameBuilder
        {
            get
            {
                return inb;
            }
        }

        /// <summary>
        /// A single helper is shared by every instance, and ScaleX reads from it.
        /// </summary>
        private static DpiHelper dpiHelper = new DpiHelper();

        public ICollectionView OldText { get; private set; }
        public ICollectionView NewText { get; private set; }
        public string OldPaneHeader { get; private set; }
        public string NewPaneHeader { get; private set; }

        private DifferenceViewModel() { }

        /// <summary>
        /// Ascending row positions of the first line in each run of changed lines; the window's
        /// navigation commands jump between these positions.
        /// </summary>
        public System.Collections.Generic.List<int> listAttentionPoints = new System.Collections.Generic.List<int>();


        public DifferenceViewModel(string sName, string sOld, string sNew)
        {
            inb = new ImageNameBuilder(this);

            var builder = new SideBySideDiffBuilder(new Differ());
            SideBySideDiffModel model = builder.BuildDiffModel(sOld, sNew);

            // Number of digits in the longer pane's line count; for example, 120 lines give 3
            // digits, so every row in both panes uses the same number width.
            var DecimalDigits = Math.Max(model.OldText.Lines.Count, model.NewText.Lines.Count).ToString().Length;

            OldText = CreateCollectionView(model.OldText, DecimalDigits);
            NewText = CreateCollectionView(model.NewText, DecimalDigits);
            OldPaneHeader = sName + Resources.DifferenceViewModel_CURRENT;
            NewPaneHeader = sName + Resources.DifferenceViewModel_NEW_VERSION;
        }

        public int ScaleX
        {
            get
            {
                return dpiHelper.ScaleX;
            }
        }

        /// <summary>
        /// Converts a pane into rows and records the positions of changed lines. Position counts
        /// every line, so it equals the row index in the list box, while LineNr counts only rows
        /// that show a number, so filler rows do not advance the pane's own numbering.
        /// </summary>
        private ICollectionView CreateCollectionView(DiffPaneModel _mode, int DecimalDigits)
        {
            var list = new System.Collections.Generic.List<ComparedLineItem>();

            int LineNr = 0;

            int Position = 0;
            var listPoints = new System.Collections.Generic.List<int>();
            foreach (var line in _mode.Lines)
            {
                switch (line.Type)
                {
                    case ChangeType.Unchanged:
                        {
                            list.Add(new ComparedLineItem(line.Text, Brushes.Transparent, ++LineNr));
                        }
                        break;
                    case ChangeType.Deleted:
                        {
                            // Deleted and modified lines are rebuilt from their sub-pieces when
                            // there are any, and otherwise taken whole from the line text.
                            string sMerge = "";
                            if (line.SubPieces.Count > 0)
                            {
                                foreach (var item in line.SubPieces)
                                {
                                    sMerge += item.Text;
                                }
                            }
                            else
                            {
                                sMerge = line.Text;
                            }

                            list.Add(new ComparedLineItem(sMerge, Brushes.Red, ++LineNr));
                        }
                        break;
                    case ChangeType.Imaginary:
                        {
                            // Filler row from the default constructor: it has no number and LineNr
                            // is not advanced.
                            list.Add(new ComparedLineItem());
                        }
                        break;
                    case ChangeType.Inserted:
                        {
                            list.Add(new ComparedLineItem(line.Text, Brushes.Yellow, ++LineNr));
                        }
                        break;
                    case ChangeType.Modified:
                        {
                            string sMerge = "";
                            if (line.SubPieces.Count > 0)
                            {
                                foreach (var item in line.SubPieces)
                                {
                                    sMerge += item.Text;
                                }
                            }
                            else
                            {
                                sMerge = line.Text;
                            }
                            list.Add(new ComparedLineItem(sMerge, Brushes.LightGreen, ++LineNr));
                        }
                        break;
                }

                // Every line type except Unchanged marks its row as a change.
                switch (line.Type)
                {
                    case ChangeType.Deleted:
                    case ChangeType.Inserted:
                    case ChangeType.Imaginary:
                    case ChangeType.Modified:
                        listPoints.Add(Position);
                        break;
                }

                ++Position;
            }
            // Every row gets the shared width, including filler rows that print no number.
            list.ForEach(x => x.Digits = DecimalDigits);

            //entferne überflüssige Punkte
            for (int i = listPoints.Count - 1; i > 0; --i)
            {
                // Walking backwards, a point that directly follows its predecessor is dropped, so
                // each run keeps only its first row; for example, 3, 4, 5, 9, 10 become 3 and 9.
                // Going backwards keeps removals from shifting indices not yet checked, and index
                // 0 always stays.
                if (listPoints[i - 1] == listPoints[i] - 1)
                {
                    listPoints.RemoveAt(i);
                }
            }

            // The list is replaced rather than appended to, so the last pane processed determines
            // its contents.
            listAttentionPoints = new System.Collections.Generic.List<int>(listPoints);

            return CollectionViewSource.GetDefaultView(list);
        }
    }
}
