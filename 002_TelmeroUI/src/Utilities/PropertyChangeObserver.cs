/*
 * Watches one property of any object by binding that property to this observer's own Value
 * dependency property. Each change the binding delivers then raises ValueChanged. The constructor
 * builds the binding from a source object and a property path. Callers subscribe to ValueChanged
 * afterwards, and Source returns the object being watched.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Telmero.UI.Utilities
{
    /// <summary>
    /// PropertyChangeObserver
    /// </summary>
    public class PropertyChangeObserver : DependencyObject
    {
        public PropertyChangeObserver(object source, string path)
        {
            binding = new System.Windows.Data.Binding();
            binding.Source = source;
            binding.Path = new PropertyPath(path);
            // Attaching the binding to ValueProperty is what makes source changes flow into Value
            // and so into OnValueChanged; the returned expression is stored in a field.
            bindingExpression = 
            BindingOperations.SetBinding(this, PropertyChangeObserver.ValueProperty, binding);
        }

        /// <summary>
        /// Register a DependencyProperty for binding
        /// </summary>
        public static readonly DependencyProperty ValueProperty = 
            DependencyProperty.Register(
                "Value", 
                typeof(object), 
                typeof(PropertyChangeObserver), 
                new FrameworkPropertyMetadata(
                    null, 
                    FrameworkPropertyMetadataOptions.AffectsMeasure, 
                    new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// The property system calls this on every change of Value, whether the change comes from
        /// the bound source or from a direct set. It forwards the change to subscribers with the
        /// observer as sender and empty event args.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(((PropertyChangeObserver)d).handler != null)
            {
                ((PropertyChangeObserver)d).handler(d, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Private backing delegate. The ValueChanged accessors only add to and remove from it, so
        /// the static OnValueChanged callback can reach the subscribers through the instance it is
        /// given.
        /// </summary>
        private event EventHandler handler;
        /// <summary>
        /// Observes for changes in the value of target property
        /// </summary>
        public event EventHandler ValueChanged
        {
            add
            {
                handler += value; 
            }
            remove
            {
                handler -= value;
            }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public object Source
        {
            get
            {
                return binding.Source;
            }
        }

        private System.Windows.Data.Binding binding;
        private BindingExpressionBase bindingExpression;
    }
}
