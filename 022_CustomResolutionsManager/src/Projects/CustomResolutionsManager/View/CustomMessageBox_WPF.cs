using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;


namespace WPFControls
{
	public enum CustomMessageBoxButtons
	{
		OK,             // OK
		OKNotAsk,       // OK + CheckBox
		Cancel,         // Cancel
		Yes,            // Yes
		YesType,        // YesType
		YesAll,         // Yes + All
		No,             // No 
		NoType,         // No +
		NoAll,          // No + All
		OKCancel,       // OK + Cancel
		OKCancelNotAsk, // OK + Cancel + CheckBox
		YesNo,          // Yes No
		YesNoCancel,    // Yes + No + Cancel
		All,            // Yes + YesAll + No + NoAll + Cancel
		AllNoTypes,     // Yes + YesAll + No + NoAll + Cancel without types
		YesNoNotAsk,    // Yes + No + CheckBox
		RetryAbort,     // Retry + Abort
	}
	
	public enum CustomMessageBoxImage
	{
		None,           // nothing
		Information,    // Information message
		Warning,        // Warning message
		Error,          // Error message
		Question        // Question message
	}
	
	public enum CustomMessageBoxResult
	{
		None,       // as default Result
		OK,         // OK btn
		OKNotAsk,   // Ok + ask checkbox btn
		Cancel,     // Cancel btn
		
		Yes,        // Yes btn
		YesType,    // Yes btn
		YesAll,     // Yes btn
		YesNotAsk,  // Yes + ask checkbox btn
		
		No,         // No btn
		NoType,     // No btn
		NoAll,      // No btn
		NoNotAsk,   // No + ask checkbox btn
		
		Retry,      // Retry btn
		Abort       // Abort btn

	}
	
	/// Specifies a identifiers to indicate the position custom view.
	public enum CustomMessageBoxCustomViewPosition
	{
		/// <summary>
		/// Hide custom view
		/// </summary>
		None,
		
		/// <summary>
		/// Show in the header top region.
		/// </summary>
		Top,
		
		/// <summary>
		/// Show first in the body top endless scrollble region.
		/// </summary>
		TopInScroll,
		
		/// <summary>
		/// Show after body messages.
		/// </summary>
		BottomInScroll,
		
		/// <summary>
		/// Show in the footer.
		/// </summary>
		Bottom
	}
}
