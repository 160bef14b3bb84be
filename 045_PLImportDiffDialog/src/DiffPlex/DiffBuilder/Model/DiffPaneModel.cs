using System.Collections.Generic;

namespace DiffPlex.DiffBuilder.Model
{
    /// <summary>
    /// The diff model used to display side by side or inline diffs.
    /// </summary>
    public class DiffPaneModel
    {
        /// <summary>
        /// Gets the lines of text.
        /// </summary>
        /// <value>The lines.</value>
        public List<DiffPiece> Lines { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiffPaneModel"/> class.
        /// </summary>
        public DiffPaneModel()
        {
            Lines = new List<DiffPiece>();
        }
    }
}
