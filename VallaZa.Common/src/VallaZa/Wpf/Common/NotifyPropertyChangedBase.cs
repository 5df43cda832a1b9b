/*
 * Base class for INotifyPropertyChanged that raises PropertyChanged either from a plain name or
 * from a lambda selecting a property, whose name is then read from the expression tree.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace VallaZa.Wpf.Common
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(Expression<Func<object>> propertyExpression)
        {
            // With no subscribers, it returns before parsing, so a bad expression does not throw.
            if (PropertyChanged == null)
                return;

            var lambda = (LambdaExpression)propertyExpression;

            MemberExpression memberExpression;
            // A value-type property boxed to object is wrapped in a Convert node, so the member
            // sits in its Operand.
            if (lambda.Body is UnaryExpression)
                memberExpression = ((UnaryExpression)lambda.Body).Operand as MemberExpression;
            else
                memberExpression = lambda.Body as MemberExpression;

            if (memberExpression == null)
                throw new ArgumentException("Expression must be a UnaryExpression or MemberExpression.", nameof(propertyExpression));

            // A lambda that selects a field also yields a MemberExpression, but it is rejected
            // here.
            var property = memberExpression.Member as PropertyInfo;
            if (property == null)
                throw new ArgumentException("Expression must point to a property.", nameof(propertyExpression));

            PropertyChanged(this, new PropertyChangedEventArgs(property.Name));
        }

        public void RaisePropertyChanged(string Name)
        {
            // The name is sent as given, with no check that such a property exists.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
        }
    }
}
