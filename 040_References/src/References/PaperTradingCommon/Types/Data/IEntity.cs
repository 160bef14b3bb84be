using System;

namespace PaperTrading
{
    /// <typeparam name="T">Concrete type that implements this interface, for comparing and equals</typeparam>
    public interface IEntity<T> : IComparable<T>, IEquatable<T>
    {
        string ID { get; }
    }
}
