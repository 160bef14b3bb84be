/*
 * One object holds the state of a web read: the request, its response stream, a read buffer, the
 * accumulated text, and symbol, exchange, count and completion fields.
 */
using System.Net;
using System.Text;
using System.Threading;
using System.IO;

using ddfplus.Historical.Client;

namespace belrato
{
	// State object for reading client data asynchronously
	public class SymListRequestState
	{
		public const int BUFFER_SIZE = 1048576;
		public StringBuilder requestData;
		public byte[] bufferRead;
		public HttpWebRequest request;
		public Stream responseStream;
		public string symbol;
		public string exchange;
		public int count;
		public bool completed;

		/// <summary>
		/// The event starts unsignaled, so a thread waiting on it blocks until Set is called.
		/// </summary>
		public ManualResetEvent allDone = new ManualResetEvent(false);

		public SymListRequestState()
		{
			// Each instance allocates the full 1048576 bytes up front, whatever the response size.
			bufferRead = new byte[BUFFER_SIZE];
			requestData = new StringBuilder("");
			request = null;
			responseStream = null;
			symbol = "";
			exchange = "";
			count = 0;
			completed = false;
		}
	}
}
