using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Provides support for notifying the UI that a property value has changed.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public const int LargeEnoughBaseCount = 100;

        protected ViewModel()
        {
        }

        private void CompleteSetProperty<T>(ref T target, T value, params string[] changedPropertyNames)
        {
            // The field is assigned before notifying, so handlers read the new value.
            target = value;
            OnPropertyChanged(changedPropertyNames);
        }

        protected virtual bool SetProperty<T>(ref T target, T value, params string[] changedPropertyNames)
        {
            // Two nulls count as unchanged. Checking null first keeps Equals from being called on
            // a null target.
            if (target == null && value == null)
                return false;
            // Equals decides equality, so reference types that don't override it notify on every
            // new instance.
            if (target != null && value != null && target.Equals(value))
                return false;
            CompleteSetProperty(ref target, value, changedPropertyNames);
            return true;
        }
        protected virtual bool SetProperty<T>(ref IList<T> target, IList<T> value, params string[] changedPropertyNames)
        {
            if (target == null && value == null)
                return false;
            // Equal lists, even as different instances, keep the old reference and raise nothing.
            // Elements are compared with their default equality, and the Count check avoids
            // enumerating lists of different lengths. This overload binds only when the field is
            // declared as IList<T>.
            if (target != null && value != null && target.Count == value.Count && target.SequenceEqual(value))
                return false;
            CompleteSetProperty(ref target, value, changedPropertyNames);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T[] target, T[] value, params string[] changedPropertyNames)
        {
            if (target == null && value == null)
                return false;
            // Arrays are compared element by element, so a new array with the same contents raises
            // nothing.
            if (target != null && value != null && target.Length == value.Length && target.SequenceEqual(value))
                return false;
            CompleteSetProperty(ref target, value, changedPropertyNames);
            return true;
        }

        /// <summary>
        /// The same, naming the property by an expression such as () => this.Name.
        /// </summary>
        protected bool SetProperty<T>(ref T target, T value, System.Linq.Expressions.Expression<Func<T>> propertyExpression)
        {
            var member = propertyExpression.Body as System.Linq.Expressions.MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property.", "propertyExpression");
            return SetProperty(ref target, value, member.Member.Name);
        }

        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Calls compile only in DEBUG builds, and an unknown name throws only when
            // ThrowOnInvalidPropertyName is true.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;
                if (ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyNames">The properties that have a new value.</param>
        virtual protected void OnPropertyChanged(params string[] propertyNames)
        {
            // An empty name list assigns the value but raises no event.
            foreach (string propertyName in propertyNames)
            {
                // The delegate is copied each pass so a subscriber removed during delivery cannot
                // leave a null invoke.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    var e = new PropertyChangedEventArgs(propertyName);
                    handler(this, e);
                }
            }            
        }

        /// <summary>
        /// Adds a weak event listener to the collection of listeners.
        /// </summary>
        /// <param name="listener">The listener to add.</param>
        public void AddPropertyChangedEventListener(IWeakEventListener listener)
        {
            PropertyChangedEventManager.AddListener(this, listener);
        }

        /// <summary>
        /// Removes a weak event listener from the collection of listeners.
        /// </summary>
        /// <param name="listener">The listener to remove.</param>
        public void RemovePropertyChangedEventListener(IWeakEventListener listener)
        {
            PropertyChangedEventManager.RemoveListener(this, listener);
        }        

        /// <summary>
        /// Manages weak event listener registration and delivery for the <see cref="PropertyChanged"/> event.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This class is intended to be used by XAML users.")]
        public class PropertyChangedEventManager : WeakEvents.WeakEventManagerBase<PropertyChangedEventManager, ViewModel>
        {
            /// <summary>
            /// Called when a source begins listening for an event.
            /// </summary>
            /// <param name="source">The source that begins listening.</param>
            protected override void StartListening(ViewModel source)
            {
                // The source's event references DeliverEvent rather than the individual listeners.
                source.PropertyChanged += DeliverEvent;
            }

            /// <summary>
            /// Called when a source ends listening for an event.
            /// </summary>
            /// <param name="source">The source that ends listening.</param>
            protected override void StopListening(ViewModel source)
            {
                source.PropertyChanged -= DeliverEvent;
            }
        }
    }
}
