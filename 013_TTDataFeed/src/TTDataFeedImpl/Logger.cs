/*
 * Logs text through a COM log writer created from a fixed CLSID and initialized with the given
 * name, falling back to the console when creation or initialization throws; Dispose releases the
 * COM reference if one exists.
 */
using System;
using TTDataFeedInterop;

namespace TTDataFeedImpl
{
	internal class Logger : IDisposable
	{
		private ILogWriter m_logger;
		/// <summary>
		/// Initialize logger by name.
		/// </summary>
		public Logger(string _name)
		{
			try
			{
				m_logger = (ILogWriter)IxteTo.ComActivator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0f3ea0d9-cbe2-42b9-9e8d-367615fb0434")));
				m_logger.Initialize("TSSupplier", _name);
			}
			catch
			{
				// A null writer routes every later LogText call to the console.
				m_logger = null;
			}
		}
		public void LogText(string _str)
		{
			if (!object.ReferenceEquals(null, m_logger))
			{
				m_logger.LogText(_str);
			}
            else
            {
                Console.WriteLine(_str);
            }
		}
		/// <summary>
		/// Releaser
		/// </summary>
		public void Dispose()
		{
			if (!object.ReferenceEquals(null, m_logger))
			{
				IxteTo.Utils.ReleaseComRef(ref m_logger);
			}
		}
	}
}
