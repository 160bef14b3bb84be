using System.Collections.Generic;

namespace DiffPlex.DiffBuilder.Model
{
    /// <summary>
    /// Represents a piece of a line in the diff model.
    /// </summary>
    public class DiffPiece
    {
        /// <summary>
        /// Gets or sets the type of the change the diff model has detected.
        /// </summary>
        /// <value>A <see cref="ChangeType"/> instance.</value>
        public ChangeType Type { get; set; }

        /// <summary>
        /// Gets or sets the position of the change the diff model has detected with relation to the other side of the diff.
        /// </summary>
        public int? Position { get; set; }

        /// <summary>
        /// Gets or sets the text that was included in this change.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the sub pieces or text characters that was added, deleted, or modified to transform this piece to the other side.
        /// </summary>
        /// <value>The sub pieces.</value>
        public List<DiffPiece> SubPieces { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiffPiece"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="type">The type.</param>
        /// <param name="position">The position.</param>
        public DiffPiece(string text, ChangeType type, int? position)
        {
            Text = text;
            Position = position;
            Type = type;
            SubPieces = new List<DiffPiece>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiffPiece"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="type">The type.</param>
        public DiffPiece(string text, ChangeType type)
            : this(text, type, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiffPiece"/> class.
        /// </summary>
        public DiffPiece()
            : this(null, ChangeType.Imaginary)
        {
        }
    }
}
