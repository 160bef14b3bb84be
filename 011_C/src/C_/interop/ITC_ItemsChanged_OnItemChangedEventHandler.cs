/*
 * A delegate hidden from COM with the same two parameters as ITC_ItemsChanged.OnItemChanged.
 */
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[ComVisible(false)]
	public delegate void ITC_ItemsChanged_OnItemChangedEventHandler(
		[In] ETM_ChangeTypeOfEvent kind_of_changes, 
		[In] object[] _items);
}
