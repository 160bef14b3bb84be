/*
 * Collects real-time ticks under a single lock, grouped by symbol hash and then by field, hands
 * callers deep copies of the collection and empties it through ClearRT or Dispose.
 */
using System;
using System.Collections.Generic;
using IxteTo.DataFeeds;

public sealed class TTDataHelper : IDisposable
{
    private object rtSync = new object();

    private Dictionary<string, Dictionary<Field, List<STick>>> m_rt_data = new Dictionary<string, Dictionary<Field, List<STick>>>();

	/// <summary>
	/// Adds the missing hash and field levels first, then appends the tick, so the lists grow until
	/// ClearRT runs.
	/// </summary>
	public void OnRT(string symbHash, TTDataFeedImpl.RTData data)
	{
		lock (rtSync)
		{
			if (!m_rt_data.ContainsKey(symbHash))
            {
                m_rt_data.Add(symbHash, new Dictionary<Field, List<STick>>());               
            }
            if (!m_rt_data[symbHash].ContainsKey(data.m_field))
            {
                m_rt_data[symbHash].Add(data.m_field, new List<STick>());
            }

            m_rt_data[symbHash][data.m_field].Add(data.m_tickData);
		}
	}

	public Dictionary<string, Dictionary<Field, List<STick>>> DataRT
	{
		get
		{
			lock (rtSync)
			{
				// Builds new dictionaries and lists at both levels, so callers can read the result
				// without holding rtSync.
				var copy = new Dictionary<string, Dictionary<Field, List<STick>>>(m_rt_data.Count);
				foreach (var kv in m_rt_data)
				{
					var inner = new Dictionary<Field, List<STick>>(kv.Value.Count);
					foreach (var f in kv.Value)
						inner.Add(f.Key, new List<STick>(f.Value));
					copy.Add(kv.Key, inner);
				}
				return copy;
			}
		}
	}
	public void ClearRT()
	{
		lock (rtSync)
		{
            m_rt_data.Clear();
		}
	}

    public void Dispose()
    {
        // A second Dispose call returns here and does not clear the ticks again.
        if (this._disposed)
            return;
        ClearRT();
        this._disposed = true;
    }

    private bool _disposed = false;
}
