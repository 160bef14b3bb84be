/*
 * Defines the exceptions raised when running a study fails, all rooted at ExecuteStudyException,
 * which derives from ApplicationException. The subclasses that carry extra data (a data stream
 * number, a bars-back count, a drawing error code) write it in GetObjectData and read it back in
 * their serialization constructor under the same key, so the value survives serialization.
 * Drawing-object exceptions turn a numeric code into a message through a static lookup before the
 * base constructor runs. DrawingObjectException and WrongContextException have only protected
 * constructors, so code raises them through their concrete subclasses.
 */
using System;
using System.Runtime.Serialization;

namespace PowerLanguage
{
    [Serializable]
    public class ExecuteStudyException : ApplicationException
    {
        public ExecuteStudyException() { }
        public ExecuteStudyException(String message) : base(message) { }
        public ExecuteStudyException(String message, Exception innerException) : base(message, innerException) { }
        protected ExecuteStudyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class WrongDataNumberException : ExecuteStudyException
    {
        public Int32 DataStreamNumber { get; set; }

        /// <summary>
        /// The message is built from the number, so 3 gives "Data stream with number 3 doesn't
        /// exist".
        /// </summary>
        public WrongDataNumberException(Int32 dataStreamNumber)
            : base(String.Format("Data stream with number {0} doesn't exist", dataStreamNumber))
        {
            DataStreamNumber = dataStreamNumber;
        }

        protected WrongDataNumberException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData; if it is absent, GetInt32
            // throws a SerializationException.
            DataStreamNumber = info.GetInt32("DataStreamNumber");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call stores the message and inner exception, and the extra field is added
            // after it.
            base.GetObjectData(info, context);
            info.AddValue("DataStreamNumber", DataStreamNumber); 
        }
    }

    [Serializable]
    public class BarsBackException : ExecuteStudyException
    {
        public Int32 BarsBack { get; set; }

        /// <summary>
        /// No message is passed, so the parameterless base constructor runs and the message does
        /// not mention the count.
        /// </summary>
        public BarsBackException(Int32 barsBack)
        {
            BarsBack = barsBack;
        }

        protected BarsBackException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            BarsBack = info.GetInt32("BarsBack");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("BarsBack", BarsBack);
        }
    }

    [Serializable]
    public class WrongInputFormatException : ExecuteStudyException
    {
        /// <summary>
        /// Only the property name goes into the message and no field keeps it, so the serialization
        /// constructor has nothing extra to restore.
        /// </summary>
        public WrongInputFormatException(String propName)
            : base(String.Format("The property {0} with attribute \"InputAttribute\" must be a primitive type or System.String and must have public getter and public setter", propName))
        {
        }

        protected WrongInputFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class DrawingObjectException : ExecuteStudyException
    {
        /// <summary>
        /// The private setter means the code is fixed by the constructors and by deserialization.
        /// </summary>
        public Int32 Error { get; private set; }

        /// <summary>
        /// error_code2string must be static because it runs in the base constructor argument,
        /// before the instance exists.
        /// </summary>
        protected DrawingObjectException(Int32 errCode)
            : base(error_code2string(errCode))
        {
            Error = errCode;
        }

        protected DrawingObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Error = info.GetInt32("Error");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Error", Error);
        }

        /// <summary>
        /// Codes -2 through -12 and -112 have messages. Any other value, including -1, 0 or a
        /// positive code, gives "Unknown error", so -10 reports too many trendlines while -13
        /// reports an unknown error.
        /// </summary>
        private static String error_code2string(Int32 errorCode)
        {
            switch (errorCode)
            {
                case -2:
                    return "The object identifier was invalid";
                case -3:
                    return "The data stream number passed to the function was invalid.";
                case -4:
                    return "The value passed to a set property was invalid.";
                case -5:
                    return "The beginning and ending points were the same.";
                case -6:
                    return "The function was unable to load the default values for the tool.";
                case -7:
                    return "Unable to add the object. Possibly due to an out of memory condition.";
                case -8:
                    return "Invalid pointer.";
                case -9:
                    return "Previous failure.";
                case -10:
                    return "Too many trendline objects on the chart.";
                case -11:
                    return "Too many text objects on the chart.";
                case -12:
                    return "Out of memory error.";
                case -112:
                    return "Drawing object cannot be added during strategy optimization process.";
				default:
                    return "Unknown error";
            }
        }
    }

    /// <summary>
    /// TextObjectException only forwards the code; the exception type tells a catcher which kind of
    /// drawing object failed.
    /// </summary>
    [Serializable]
    public class TextObjectException : DrawingObjectException
    {
        public TextObjectException(Int32 errCode)
            : base(errCode)
        {
        }

        protected TextObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class TrendLineObjectException : DrawingObjectException
    {
        /// <summary>
        /// Same as the text variant; the code comes from the caller and the message comes from the
        /// shared lookup.
        /// </summary>
        public TrendLineObjectException(Int32 errCode)
            : base(errCode)
        {
        }

        protected TrendLineObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ArrowObjectException : DrawingObjectException
    {
        /// <summary>
        /// Also adds no state, so the base GetObjectData handles serialization.
        /// </summary>
        public ArrowObjectException(Int32 errCode)
            : base(errCode)
        {
        }

        protected ArrowObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class WrongContextException : ExecuteStudyException
    {
        /// <summary>
        /// The protected constructor lets each subclass supply its own fixed message.
        /// </summary>
        protected WrongContextException(String message)
            : base(message)
        {
        }

        protected WrongContextException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class StrategyOnlyKeywordException : WrongContextException
    {
        /// <summary>
        /// The message is fixed and takes no argument, so every instance reads the same.
        /// </summary>
        public StrategyOnlyKeywordException()
            : base("Don't use strategy keywords outside of strategy")
        {
        }

        protected StrategyOnlyKeywordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
