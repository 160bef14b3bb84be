/*
 * COM-creatable wrapper, registered under its ProgId with an auto-dual class interface. It drives
 * one LMAXServerProxy that is built with null login parameters and does not log in at
 * construction. Every member forwards to that proxy's connection, and Destroy gives COM clients a
 * way to dispose it.
 */
namespace LMAX.Server.Proxy
{
	using System;
	using Com.Lmax.Api;
	using System.Runtime.InteropServices;
	using LMAX.Common;

	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ProgId("LMAX.ServerProxy.1")]
	[Guid("4783945E-F82E-429A-BBAC-B4949BF89E92")]
	public sealed class LMAXCOMServerProxy : ILMAXServerProxy
	{
		#region Public interfaces

		//-------------------------------------------------

		public void Login(string _url, string _user_name, string _password, int _product_type)
		{
			// The integer from COM is cast straight to ProductType, with no range check here.
			SProxy.Service.Connection.Login(new LoginParams(_url, _user_name, _password, (ProductType)_product_type));
		}

		//----------------------------------------------------

		public void Logout()
		{
			// m_proxy is set by its field initializer and never cleared, so this forwards the
			// logout to the connection.
			if (null != m_proxy) m_proxy.Service.Connection.Logout();
		}

		//-------------------------------------------------

		public bool IsLoggedIn { get { return SProxy.Service.Connection.IsLoggedIn; } }
		public string LoggedInUserName { get { return SProxy.Service.Connection.LoggedInUserName; } }

		//-------------------------------------------------

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			if (null != m_proxy) m_proxy.Dispose();
		}

		//-------------------------------------------------

		public void Destroy()
		{
			Dispose();
		}

		//-------------------------------------------------

		public void AccureLogin()
		{
			SProxy.Service.Connection.AccureLogin();
		}

		#endregion

		#region Private data

		private LMAXServerProxy SProxy { get { return m_proxy; } }
		/// <summary>
		/// Null parameters make the activator hand out the default server, and false skips
		/// AccureLogin in the constructor.
		/// </summary>
		private readonly LMAXServerProxy m_proxy = new LMAXServerProxy(null, false);
		private volatile bool disposed;
		#endregion
	}
}
