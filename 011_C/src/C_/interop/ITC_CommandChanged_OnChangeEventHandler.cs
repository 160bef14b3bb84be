/*
 * A delegate hidden from COM whose empty parameter list matches ITC_CommandChanged.OnChange.
 */
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[ComVisible(false)]
	public delegate void ITC_CommandChanged_OnChangeEventHandler();
}
