/*
 * Declares how a grid asks for a background color by column name.
 */
using System.Drawing;

namespace BrineLia.SimplesWinForms
{
    public interface ICustomDataGridView
    {
        Color GetBackColor(string columnName);
    }
}
