/*
 * Keeps one TTCoreImpl per application key, each created inside its own AppDomain, and counts
 * references so that repeated Construct calls share an instance and only the matching last Destroy
 * unloads its domain. Two static dictionaries, guarded by a lock on the type, hold the instances
 * and their domains by key. Each new domain gets an AssemblyResolve handler that first loads
 * assemblies embedded as manifest resources, then three named modules from a directory derived
 * from this assembly's location. StatusLineSnapshot and RealTimeSnapshot hold price values, and
 * the former overwrites only fields given positive inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Diagnostics;
using IxteTo;
using IxteTo.Resolvers;

namespace TTAPIWrap
{
	[Serializable]
	public sealed class TTCoreImpl: TTWrapper
	{
		public TTCoreImpl(string CID)
			: base (CID)
		{
		}

		/* due to lazy Activation this dictionary will only be filled on demand */
		private static Dictionary<string, TTCoreImpl> m_servers = new Dictionary<string, TTCoreImpl>();
		private static Dictionary<string, System.AppDomain> m_serverDomains = new Dictionary<string, System.AppDomain>();
		/// <summary>
		/// Reference count per instance: Construct increments it and Destroy decrements it, and
		/// reaching zero triggers teardown.
		/// </summary>
		private volatile int m_counter = 0;

		private static string bugSlayerResolveName = "BugSlayerNETClient";
		private static string bugSlayerResolveModule = "BugSlayerNETClient4.dll";
		private static string productPIResolveName = "ProductPathInfo";
		private static string productPIResolveModule = "ProductPathInfo.dll";
		private static string atpluginIfaceName = "ATPluginInterfaceInterop";
		private static string atpluginIfaceModule = "ATPluginInterfaceInterop.dll";

		static TTCoreImpl()
		{
			// A static constructor runs once per AppDomain, so the resolver is also registered
			// inside each server domain when the type is first used there.
			IxteTo.Resolvers.AssemblyResolver.Resolve();
		}

		private void Dispose()
		{
			Trace.TraceInformation("TTAPI.TTCoreImpl.Dispose");
		}

		public void AddCounter()
		{
			++m_counter;
		}

		public int ReduceCounter()
		{
			return --m_counter;
		}

		public static void Construct(string appKey, string clientID)
		{
			try
			{
				BugSlayerClientNET.BSClient.ActivateMain();
			}
			catch (Exception ex)
			{
				// A failed activation is only reported and does not stop construction.
				Trace.Assert(false, ex.Message);
			}

			// Keys with a colon after index 0 are logged as their first
			// Utils.TTPublicKeyPartLength characters plus ":<secret>"; other keys are logged
			// whole.
			string constructKeyOutput = appKey.IndexOf(':') > 0 ? appKey.Substring(0, Utils.TTPublicKeyPartLength) + ":<secret>" : appKey;
			Trace.TraceInformation($"TTAPI.TTCoreImpl.Construct. {constructKeyOutput}");
			lock (typeof(TTCoreImpl)) // ensure atomic access
			{
				// Only the first Construct for a key creates a domain and an instance; later calls
				// only raise the count.
				if (!m_servers.ContainsKey(appKey))
				{
					System.AppDomain serverDomain = GetDomainForServer(appKey);
					m_serverDomains.Add(appKey, serverDomain);
					// The instance is built inside the new domain with appKey as its constructor
					// argument.
					TTCoreImpl server = (TTCoreImpl)serverDomain.CreateInstanceAndUnwrap(
							  typeof(TTCoreImpl).Assembly.FullName, typeof(TTCoreImpl).FullName, false, System.Reflection.BindingFlags.Default, null, new object[] { appKey }, null, null);
					m_servers.Add(appKey, server);
				}
				m_servers[appKey].AddCounter();
			}
		}

		public static void Destroy(string appKey)
		{
			string destroyKeyOutput = appKey.IndexOf(':') > 0 ? appKey.Substring(0, Utils.TTPublicKeyPartLength) + ":<secret>" : appKey;
			Trace.TraceInformation($"TTAPI.TTCoreImpl.Destroy ({destroyKeyOutput})");
			lock (typeof(TTCoreImpl)) // ensure atomic access
			{
				// Destroy for an unknown key, or one more Destroy than Construct, only logs an
				// error.
				if (!m_servers.ContainsKey(appKey))
				{
					Trace.TraceError("Error, no key for destroy found!");
					return;
				}
				int referenceCount = m_servers[appKey].ReduceCounter();
				Trace.TraceInformation($"TTAPI.TTCoreImpl.Destroy counter = ({referenceCount})");
				// Two Construct calls then one Destroy leave the count at 1 and keep the domain;
				// the second Destroy reaches 0, disposes, removes and unloads. Unload exceptions
				// are swallowed so the domain entry is still removed.
				if (referenceCount == 0)
				{
					m_servers[appKey].Dispose();
					m_servers.Remove(appKey);
					try
					{
						System.AppDomain.Unload(m_serverDomains[appKey]);
					}
					catch (Exception)
					{
					}
					m_serverDomains.Remove(appKey);
				}
			}
		}

		public static void PingClients()
		{
			lock (typeof(TTCoreImpl)) // ensure atomic access
			{
				foreach (var pair in m_servers)
				{
					pair.Value.PingMe();
				}
			}
		}

		public static TTCoreImpl GetImpl(string appKey)
		{
			// Returns null when no instance exists for the key.
			if (m_servers.ContainsKey(appKey))
			{
				return m_servers[appKey];
			}
			else
			{
				return null;
			}
		}

		public static AppDomain GetDomainForServer(string appKey)
		{
			// The domain copies the current domain's evidence and setup information.
			AppDomain newDomain = AppDomain.CreateDomain("_Domain_" + appKey, AppDomain.CurrentDomain.Evidence, AppDomain.CurrentDomain.SetupInformation);

			newDomain.AssemblyResolve += new ResolveEventHandler((sender, args) => {
				string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();

				try
				{
					var finalname = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
					if (resources.Any(n => n.EndsWith(finalname)))
					{
						using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resources.FirstOrDefault(n => n.EndsWith(finalname))))
						{
							var bytes = new byte[stream.Length];
							stream.Read(bytes, 0, bytes.Length);
							// Load the Assembly from Manifest
							return Assembly.Load(bytes);
						}
					}
				}
				catch (Exception)
				{}

				#region BugSlayerNET Client Resolver
				try
				{
					// Matching is by substring; the module chosen prefers BugSlayer, then the
					// plugin interface, else ProductPathInfo.
					bool isBugSlayer = args.Name.IndexOf(bugSlayerResolveName) >= 0;
					bool isProductPI = args.Name.IndexOf(productPIResolveName) >= 0;
					bool isAtPluginIface = args.Name.IndexOf(atpluginIfaceName) >= 0;
					bool isNeeded = isBugSlayer | isProductPI | isAtPluginIface;
					if (isNeeded)
					{
						var atAssemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
						// "C:\App\TTAPI" becomes "C:\App\", so the module name is appended
						// directly; without "TT" Substring throws an ArgumentException, caught
						// below.
						atAssemblyDir = atAssemblyDir.Substring(0, atAssemblyDir.LastIndexOf("TT"));

						string envPaths = Environment.GetEnvironmentVariable("PATH");
						// Each matching resolve appends the directory to this process's PATH
						// again.
						Environment.SetEnvironmentVariable("PATH", envPaths + ";" + atAssemblyDir);
						return Assembly.LoadFrom(atAssemblyDir + (isBugSlayer ? bugSlayerResolveModule : (isAtPluginIface ? atpluginIfaceModule : productPIResolveModule)));
					}
				}
				catch (ArgumentException)
				{
					Trace.Assert(false, string.Format("ArgumentException. args.Name = {0}, reqAssembly = {1}", args.Name, args.RequestingAssembly));
				}
				catch (Exception ex)
				{
					Trace.Assert(false, ex.Message);
				}
				#endregion
				// Null tells the runtime the assembly was not found.
				return null;
			});

			return newDomain;
		}

		// We must override the InitializeLifetimeService so the
		// instance doesn't expire in 5 minutes...
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,
			Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	public class StatusLineSnapshot
	{
		public double Open = 0;
		public double High = 0;
		public double Low = 0;
		public double Last = 0;
		public int Volume = 0;

		/// <summary>
		/// Non-positive arguments mean "no value" and leave the field unchanged; (0, 10.5, 0, 0, 0)
		/// sets only High and returns true, and all zeros return false.
		/// </summary>
		public bool CheckValues(double open, double high, double low, double last, int volume)
		{
			bool newValues = false;
			if (open > 0)
			{
				Open = open;
				newValues = true;
			}
			if (high > 0)
			{
				High = high;
				newValues = true;
			}
			if (low > 0)
			{
				Low = low;
				newValues = true;
			}
			if (last > 0)
			{
				Last = last;
				newValues = true;
			}
			if (volume > 0)
			{
				Volume = volume;
				newValues = true;
			}
			return newValues;
		}
	}

	public class RealTimeSnapshot
	{
		public double Ask = 0;
		public double Bid = 0;
	}
}
