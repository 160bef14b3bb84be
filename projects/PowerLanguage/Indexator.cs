namespace PowerLanguage
{
	/// <summary>
	/// Maps "bars ago" to a slot of a data stream's ring buffer of BufferSize bars. The study engine moves it to the
	/// next bar (NextBar) after the bar closed; series variables keep one value per slot.
	/// </summary>
	public class Indexator
	{
		private readonly int m_size;
		private int m_current;

		public Indexator(int bufferSize)
		{
			if (bufferSize < 2)
				throw new System.ArgumentOutOfRangeException("bufferSize");
			m_size = bufferSize;
		}

		public int BufferSize
		{
			get { return m_size; }
		}

		/// <summary>Slot of the bar barsAgo bars before the current one.</summary>
		public int this[int barsAgo]
		{
			get
			{
				if (barsAgo < 0 || barsAgo >= m_size)
					throw new BarsBackException(barsAgo);
				return (m_current - barsAgo + m_size) % m_size;
			}
		}

		/// <summary>On bar close: the current slot and the slot of the next bar, which starts from the current values.</summary>
		public void CloseBarIndexes(out int thisIdx, out int nextIdx)
		{
			thisIdx = m_current;
			nextIdx = (m_current + 1) % m_size;
		}

		/// <summary>On intrabar recalculation: the previous bar's slot and the current slot, restored from it.</summary>
		public void RecoveryIndexes(out int prevIdx, out int thisIdx)
		{
			prevIdx = (m_current - 1 + m_size) % m_size;
			thisIdx = m_current;
		}

		/// <summary>The engine moves to the next bar.</summary>
		public void NextBar()
		{
			m_current = (m_current + 1) % m_size;
		}
	}
}
