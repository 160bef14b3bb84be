namespace PowerLanguage
{
	using System;
	using System.Runtime.Remoting.Messaging;


	/// <summary>
	/// Runtime exception of PowerLanguage script
	/// </summary>
	[Serializable]
	public class StudyRuntimeException : ExecuteStudyException
	{
		
		public StudyRuntimeException(string errorMsg): base(errorMsg)
		{
		}
		
		
		/// <param name="info">The object that holds the serialized object data.</param>
		/// <param name="context">The contextual information about the source or destination.</param>
	    /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
	    /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult"/> is zero (0).</exception>
	    /// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
        protected StudyRuntimeException(System.Runtime.Serialization.SerializationInfo info,
                                        System.Runtime.Serialization.StreamingContext context)
			:base(info, context)
		{
		}
	}
	

	/// <summary>
	/// Exception thrown when missing symbols ( that are required by runnning script) are detected by script-loader
	/// </summary>
	[Serializable]
	public class SymbolNotFoundException : ExecuteStudyException
	{
        public SymbolNotFoundException(string errorMsg)
			:base(errorMsg)
		{
		}


	    /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult"/> is zero (0).</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
		protected SymbolNotFoundException(System.Runtime.Serialization.SerializationInfo info,
                                          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
		{
		}
	}


	/// <summary>
	/// Exception thrown when symbol has no sessions to execute
	/// </summary>
    [Serializable]
    public class SessionNotFoundException : ExecuteStudyException
	{
        public SessionNotFoundException(string errorMsg)
			:base(errorMsg)
		{
		}


		protected SessionNotFoundException(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context)
			:base(info, context)
		{
		}
	}


	/// <summary>
	/// Exception thrown when TPO Profile data is loaded not with day/month/quarter/year resolution
	/// </summary>
    [Serializable]
    public class DataLoaderTPOResolutionException : ExecuteStudyException
	{
		public EResolution OriginalResolution { get; set;}

		public DataLoaderTPOResolutionException(EResolution origRes)
			: base(String.Format("Trying to load TPO data for {0} resolution. Applicable resolutiona are Day, Month, Quarter, Year", origRes))
		{
			OriginalResolution = origRes;
		}

        protected DataLoaderTPOResolutionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
		{
		}
	}
}
