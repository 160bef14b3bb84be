/*
 * A delegate hidden from COM whose parameters match ITC_ListItemsChanged.OnDataChanged: a change
 * kind and two integers.
 */
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[ComVisible(false)]
	public delegate void ITC_ListItemsChanged_OnDataChangedEventHandler(
		[In] ETM_ChangeTypeOfEvent kind_of_changes, 
		[In] int from, 
		[In] int to);
}
