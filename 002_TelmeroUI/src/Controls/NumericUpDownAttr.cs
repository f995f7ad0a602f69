/*
 * Integer up-down control. Value is a dependency property, and the class-bound Inc and Dec routed
 * commands add or subtract one on whichever instance the command reaches. Every real change to
 * Value, whether from a command, a setter or a binding, passes through the static property-changed
 * callback into the virtual instance method that raises ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telmero.UI.Controls
{
    public class NumericUpDownAttr : Control
    {
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Defaults to 0. WPF calls the callback only when the stored value actually changes, so
        /// setting the same number raises no event.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDownAttr),
            new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnValueChanged)));

        public static readonly RoutedCommand IncCommand = new RoutedCommand("Inc", typeof(NumericUpDownAttr));
        public static readonly RoutedCommand DecCommand = new RoutedCommand("Dec", typeof(NumericUpDownAttr));

        static NumericUpDownAttr()
        {
            // Class-level bindings let every instance handle these commands without per-instance
            // CommandBindings.
            CommandManager.RegisterClassCommandBinding(typeof(NumericUpDownAttr), new CommandBinding(IncCommand, OnInc));
            CommandManager.RegisterClassCommandBinding(typeof(NumericUpDownAttr), new CommandBinding(DecCommand, OnDec));
        }

        public NumericUpDownAttr()
        {
            IsTabStop = false;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDownAttr)d).OnValueChanged((int)e.OldValue, (int)e.NewValue);
        }

        #region Event

        public event EventHandler ValueChanged;

        /// <summary>
        /// Subclasses get the old and new numbers here, while ValueChanged subscribers get only the
        /// sender and must read Value themselves.
        /// </summary>
        protected virtual void OnValueChanged(int oldValue, int newValue)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        #endregion 

        private static void OnInc(object target, ExecutedRoutedEventArgs args)
        {
            ((NumericUpDownAttr)target).Value += 1;
        }

        /// <summary>
        /// No lower or upper limit is applied, so repeated Dec can make Value negative.
        /// </summary>
        private static void OnDec(object target, ExecutedRoutedEventArgs args)
        {
            ((NumericUpDownAttr)target).Value -= 1;
        }
    }
}
