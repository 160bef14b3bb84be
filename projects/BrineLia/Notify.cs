using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace BrineLia
{
    /// <summary>INotifyPropertyChanged base whose notifications name the property by a lambda.</summary>
    public class Notify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Someone listens to PropertyChanged.</summary>
        public bool isPropertyChanged
        {
            get { return PropertyChanged != null; }
        }

        /// <summary>Per-property notifications are sent; while false they are held back (a caller then sends one OnPropertyChangedEmpty).</summary>
        public bool IsOnFireChange { get; set; } = true;

        /// <summary>Tells listeners that every property may have changed.</summary>
        protected void OnPropertyChangedEmpty()
        {
            OnPropertyChanged(string.Empty);
        }

        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var constant = property.Body as ConstantExpression;
            if (constant != null)
                return constant.Value as string; // () => "EventName": a notification named by a constant
            var body = property.Body as UnaryExpression;
            var member = (body != null ? body.Operand : property.Body) as MemberExpression;
            return member.Member.Name;
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(GetPropertyName(property));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (!IsOnFireChange)
                return;
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
