/*
 * Keeps one process-wide server accessor alive by reference counting and hands out lazily created
 * servers through disposable Activator instances. The first reference, taken in the static
 * constructor, configures .NET remoting from a generated client config file and loads the accessor
 * from LMAXServer.dll, which sits beside this assembly. Each instance adds a reference when it is
 * constructed and drops it on Dispose. Its Server property asks the shared accessor for either the
 * default server or one built from its login parameters. The static reference is released by
 * process-exit and domain-unload handlers, and the release that brings the count to zero disposes
 * the accessor.
 */
namespace LMAX.Server.Proxy
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using global::Com.Lmax.Api;
	using LMAX.Common;

	//***********************************************************************

	internal interface IActivator : IDisposable
	{
		/// <summary>
		/// Server the holder may use until it disposes the activator; it is created on first read.
		/// </summary>
		ILMAXServer Server { get; }
	}

	//***********************************************************************

	internal class Activator : IActivator
	{
		#region Constructors

		static Activator()
		{
			// The trailing slash lets CreateServer append the DLL file name directly.
			s_root_dir =
				new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "/";

			// Releases the reference taken at the end of this static constructor; the assertion
			// expects that release to bring the count to zero.
			AppDomain.CurrentDomain.ProcessExit += (g, h) =>
				{
					var ok = Release();
					Trace.Assert(ok);
				};

			AppDomain.CurrentDomain.DomainUnload += (g, h) =>
				{
					var ok = Release();
					Trace.Assert(ok);
				}
			;

			// This static reference keeps the accessor alive between instances: an instance
			// created and disposed moves the count from 1 to 2 and back to 1, so Terminate does
			// not run.
			AddRef();
		}

		//***********************************************************************

		private Activator(LoginParams _params)
		{
			m_params = _params;
			AddRef();
		}


		#endregion

		#region -+- IDisposable implementation -+-


		//***********************************************************************

		public void Dispose()
		{
			// Repeat calls return here, so each instance releases its reference only once.
			if (disposed) return;
			disposed = true;

			if (null != m_server) ((IDisposable)m_server).Dispose();
			m_server = null;
			Release();
		}


		#endregion

		#region Private implementation

		//***********************************************************************

		public static Activator Instance()
		{
			return Instance(null);
		}

		//***********************************************************************

		public static Activator Instance(LoginParams _params)
		{
			return new Activator(_params);
		}

		//***********************************************************************

		private static void AddRef()
		{
			// The post-increment compares the old value, so only the caller that moves the count
			// from 0 to 1 creates the server.
			lock (typeof(Activator)) { if (0 == s_cnt++) CreateServer(); };
		}

		//***********************************************************************

		private static bool Release()
		{
			// Returns true only when this call brought the count to zero and Terminate ran.
			lock (typeof(Activator))
				{
				if (0 == --s_cnt)
				{
					Terminate();
					return true;
				}
				return false;
			}
		}

		//***********************************************************************

		public ILMAXServer Server
		{
			get
			{
				// The per-instance lock means concurrent first reads create a single server for
				// this instance.
				lock (this)
				{
					// Null parameters select the accessor's default server; otherwise a server is
					// requested for these login parameters.
					if (ReferenceEquals(null, m_server))
						m_server =
						(null == m_params) ?
							m_accessor.DefaultServer : m_accessor.Server(m_params);

					return m_server;
				}
			}
		}

		//***********************************************************************

		private static string RootDir { get { return s_root_dir; } }

		//***********************************************************************

		private static void configure_net_remoting()
		{
			// The port name the server host locator gives for this fixed GUID feeds the remoting
			// configuration below.
			var port = ServerHost.ServerHostLocator.PortName(new Guid("6273d759-f429-486b-969e-3e182045508a"));

			// The resource template is formatted with two new GUIDs and the port, then written out
			// as a client config file.
			var cfg_file =
				Utils.CreateClientCfgFile(
					string.Format(
						Resource.LMAXServerProxy_dll, Guid.NewGuid(), Guid.NewGuid(), port
					)
				);

			// false is passed as ensureSecurity. On failure the error is traced, the generated
			// file is deleted on a best-effort basis, and the original exception propagates out
			// through AddRef.
			try { System.Runtime.Remoting.RemotingConfiguration.Configure(cfg_file.FullName, false); }
			catch (Exception _e)
			{
				Trace.Fail(_e.ToString());

				try { cfg_file.Delete(); }
				catch { }

				throw;
			}
		}

		//***********************************************************************

		private static void CreateServer()
		{
			Trace.TraceInformation("Start creating server");

			// Remoting is configured before the accessor object is created from the DLL.
			configure_net_remoting();

			// Loads the DLL from this assembly's own directory and unwraps the created
			// CoreAccessor handle into the accessor interface.
			m_accessor = (ILMAXServerAccessor)System.Activator.CreateInstanceFrom(
						   RootDir + "LMAXServer.dll",
						   "LMAX.Server.CoreAccessor"
					   ).Unwrap();

			Trace.TraceInformation("Finish creating server");
		}

		//***********************************************************************

		private static void Terminate()
		{
			Trace.TraceInformation("Start terminating server");

			// Failures during teardown are logged as warnings, so the exit and unload handlers do
			// not throw from here.
			try
			{
				if (!ReferenceEquals(null, m_accessor)) ((IDisposable)m_accessor).Dispose();
				m_accessor = null;
				if (!ReferenceEquals(null, s_com_server))
					Marshal.ReleaseComObject(s_com_server);
				s_com_server = null;
			}
			catch (Exception _e) { Trace.TraceWarning(_e.Message); }

			Trace.TraceInformation("Finish terminating server");
		}


		#endregion

		#region private static data

		#region private - main server data

		private static readonly string s_root_dir;
		private ILMAXServer m_server;
		private readonly LoginParams m_params;
		private static object s_com_server;
		/// <summary>
		/// Reference count guarded by the type lock; it counts the static constructor's reference
		/// plus one per undisposed instance.
		/// </summary>
		private static int s_cnt;
		/// <summary>
		/// Shared by all instances; null before the first AddRef and after the last Release.
		/// </summary>
		private static ILMAXServerAccessor m_accessor;

		#endregion

		#region private - IDisposable management

		private volatile bool disposed;

		#endregion

		#endregion
	}
}
