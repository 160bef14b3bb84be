/*
 * Declares attributes for classes, plus InputAttribute, which applies to properties and may carry
 * a list of strings. Most class attributes carry a single bool Value through IBoolValueAttribute.
 * Their parameterless constructors set it to true, so [MouseEvents] means the same as
 * [MouseEvents(true)]. IOGModeAttribute and ExitFromOneEntryOnceAttribute carry enum values
 * instead. Every attribute here is marked Serializable.
 */
using System;

namespace PowerLanguage
{
    [Serializable]
    [AttributeUsage(AttributeTargets.Property)]
    public class InputAttribute : Attribute
    {
        /// <summary>
        /// Holds the strings passed to the params constructor; [Input] with no arguments binds to
        /// the parameterless constructor and leaves this null.
        /// </summary>
        public readonly string[] m_enumeration;

        public InputAttribute(params string[] _enumeration)
        {
            m_enumeration = _enumeration;
        }

        public InputAttribute()
        {
        }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class RecoverDrawingsAttribute : Attribute, IBoolValueAttribute
    {
        /// <summary>
        /// The bool passed here is stored as is; only the parameterless form below picks true.
        /// </summary>
        public RecoverDrawingsAttribute(bool value)
        {
            Value = value;
        }

        public RecoverDrawingsAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class MouseEventsAttribute : Attribute, IBoolValueAttribute
    {
        public MouseEventsAttribute(bool value)
        {
            Value = value;
        }

        public MouseEventsAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class SameAsSymbolAttribute : Attribute, IBoolValueAttribute
    {
        public SameAsSymbolAttribute(bool value)
        {
            Value = value;
        }

        public SameAsSymbolAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class UpdateOnEveryTickAttribute : Attribute, IBoolValueAttribute
    {
        public UpdateOnEveryTickAttribute(bool value)
        {
            Value = value;
        }

        public UpdateOnEveryTickAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class SkipIdenticalTicksAttribute : Attribute, IBoolValueAttribute
    {
        public SkipIdenticalTicksAttribute(bool value)
        {
            Value = value;
        }

        public SkipIdenticalTicksAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class CalcAtOpenNextBarAttribute : Attribute, IBoolValueAttribute
    {
        public CalcAtOpenNextBarAttribute(bool value)
        {
            Value = value;
        }

        public CalcAtOpenNextBarAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class IOGModeAttribute : Attribute
    {
        public IOGModeAttribute(IOGMode value)
        {
            Value = value;
        }

        public IOGModeAttribute()
        {
        }

        /// <summary>
        /// Nullable, so the parameterless form leaves no mode set, which stays distinct from every
        /// explicit IOGMode value.
        /// </summary>
        public IOGMode? Value { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class ExitFromOneEntryOnceAttribute : Attribute
    {
        public ExitFromOneEntryOnceAttribute(ExitFromOneEntryOnce value)
        {
            Value = value;
        }

        /// <summary>
        /// Unlike the bool attributes, this leaves Value at the enum's default value rather than
        /// choosing one.
        /// </summary>
        public ExitFromOneEntryOnceAttribute()
        {
        }

        public ExitFromOneEntryOnce Value { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class AllowSendOrdersAlwaysAttribute : Attribute, IBoolValueAttribute
    {
        public AllowSendOrdersAlwaysAttribute(bool value)
        {
            Value = value;
        }

        public AllowSendOrdersAlwaysAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }
}
