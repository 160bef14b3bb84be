namespace VisualLibrary.Controls.TabControlExt
{
	/// <summary>An item of the left-side tab list: the tab is enabled (checked) or not.</summary>
	public interface ITabControlLeft
	{
		bool IsEnabled { get; set; }
	}
}
