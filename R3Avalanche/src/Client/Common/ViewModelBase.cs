using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace R3.Avalanche.Client.Common
{
    /// <summary>
    /// Base of the WPF view models: a DependencyObject, so subclasses can declare dependency
    /// properties and reach the Dispatcher, that also raises INotifyPropertyChanged for plain
    /// properties.
    /// </summary>
    public abstract class ViewModelBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged once for each name, in the order given.
        /// </summary>
        public void RaisePropertyChanged(params string[] propertyNames)
        {
            var handler = PropertyChanged;
            if (handler == null)
                return;
            foreach (var propertyName in propertyNames)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads, e.g. () => Caption.
        /// </summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var member = propertyExpression.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must read a property.", "propertyExpression");
            RaisePropertyChanged(member.Member.Name);
        }
    }
}
