/*
 * Shows a Yes/No warning box whose body is an activation-message view. The COM host first hands in
 * a broker handler through SetObjects, and a broker name and a session flag through
 * SetObjectsValue, then calls ShowDialog. ShowDialog builds the view model from those three values
 * and shows it modally. It then disposes the view model and reports 1 for Yes and 0 for any other
 * answer; Dispose releases the broker handler's COM reference.
 */
using System;
using torlelio.interop;
using System.Windows;
using System.Windows.Controls;
using BeldeRia.AutoTrading.ViewModel;
using BeldeRia.AutoTrading.ViewElements;
using BrineLia;
using System.Runtime.InteropServices;
using WPFControls;

namespace BeldeRia
{
	[Guid("04955067-1a1a-4dd1-acab-bcca08d150db")]
	[ProgId("BeldeRia.AutoTrading.COMAutoTradingActivateMessageDlg")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class COMAutoTradingActivateMessageDlg : IWPFDlg, IDisposable
	{
		private IMCBrokerHandler m_brokerHandler;
		private string m_brokerName = "";//Broker Type name
		private bool m_isBreakOnSessionOff = false;

		/// <summary>
		/// Index 0 takes the broker handler and other indexes are ignored; an object of another
		/// type makes the cast throw InvalidCastException.
		/// </summary>
		public void SetObjects(uint idx, object ppUnk)
		{
			switch (idx)
			{
				case 0:
					m_brokerHandler = (IMCBrokerHandler)ppUnk;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Index 0 is the broker name string and index 1 the session flag; unboxing a value of
		/// another type throws.
		/// </summary>
		public void SetObjectsValue(uint idx, object ppUnk)
		{
			switch (idx)
			{
				case 0:
					m_brokerName = (string)ppUnk;
					break;
				case 1:
					m_isBreakOnSessionOff = (bool)ppUnk;
					break;
				default:
					break;
			}
		}

		public void Show(int parent)
		{
			Show((long)parent);
		}

		public int ShowDialog(int parent)
		{
			return ShowDialog((long)parent);
		}

		public void Show(long parent)
		{

		}

		public int ShowDialog(long parent)
		{
			AutoTradingActivateMessageVM VM = new AutoTradingActivateMessageVM();
			VM.Init(ref m_brokerHandler, m_brokerName, m_isBreakOnSessionOff);
			AutoTradingActivateMessageControl UC = new AutoTradingActivateMessageControl() { DataContext = VM };

			// The box is 415 units tall when the session flag is set and 370 otherwise; its text
			// is empty because UC carries the content.
			double height = m_isBreakOnSessionOff ? 415 : 370;
			CustomMessageBoxResult dlgresult = CustomMessageBox.Show(string.Empty,
				Properties.TradingResource.Warning, CustomMessageBoxButtons.YesNo, CustomMessageBoxImage.Warning,
				CustomMessageBoxResult.Yes, (Window)null, parent, CustomMessageBoxCustomViewPosition.Top, UC, 0, height, false);

			VM.Dispose();

			return dlgresult == CustomMessageBoxResult.Yes ? 1 : 0;
		}

		#region IDisposable Members

		public void Dispose()
		{
			COMUtils.ReleaseComRef<IMCBrokerHandler>(m_brokerHandler);
			m_brokerHandler = null;
			
		}

		#endregion
	}
}
