/*
 * COM dispatch contract implemented by LMAXCOMServerProxy. The DispIds fix each member's dispatch
 * number, and for IsLoggedIn and Logout the numbers differ from declaration order.
 */
namespace LMAX.Server.Proxy
{
	using System;
	using System.Runtime.InteropServices;

	[Guid("1514BEE8-E1A7-4CFB-AECC-36DB01446DD6")]
	interface ILMAXServerProxy
	{
		//---------------------[ login/logout ]----------------------------

		[DispId(1)] void Login(string _url, string _user_name, string _password, int _product_type);
		[DispId(3)] bool IsLoggedIn { get; }
		[DispId(2)] void Logout();

		[DispId(4)] void Destroy();

		[DispId(5)] void AccureLogin();
		[DispId(6)] string LoggedInUserName { get; }
	}
}
