/*
 * Implements a decimal entry box around a templated ValidatedTextBox, keeping Value clamped
 * between Minimum and Maximum and limited to DecimalPlaces digits after the separator. The four
 * numeric dependency properties coerce one another: a change to Minimum re-coerces Maximum and
 * then Value, and a change to Maximum re-coerces Value. Input is checked in three stages.
 * OnPreviewTextInput filters single keystrokes, TextValidating judges the whole candidate text,
 * and TextChanged writes a finished number into Value and then rewrites the box from its binding.
 * The handlers on the text box exist only after OnApplyTemplate has found PART_TextBox.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telmero.UI.Controls
{
    /// <summary>
    /// Numeric text box.
    /// </summary>
    [TemplatePart(Name = c_TextBox, Type = typeof(ValidatedTextBox))]
    public class NumericTextBox : Control
    {
        #region Template parts names
        //
        // The entry field.

        private const string c_TextBox = "PART_TextBox";

        #endregion
        #region Numeric properties' backing dependency properties

        /// <summary>
        /// Maximum defaults to the integer part of a large literal. CoerceMaximum keeps it at or
        /// above Minimum, and each change re-coerces Value against it.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(decimal), typeof(NumericTextBox),
                new FrameworkPropertyMetadata(decimal.Truncate(792281625142643375935439503.4m), OnMaximumChanged, CoerceMaximum),
                        input => IsValidDecimalValue(input));
        /// <summary>
        /// Minimum has no coerce callback of its own. Its change callback pushes the new bound onto
        /// Maximum and Value instead.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(decimal), typeof(NumericTextBox),
                new FrameworkPropertyMetadata(decimal.Truncate(-792281625142643375935439503.4m), OnMinimumChanged),
                        input => IsValidDecimalValue(input));
        /// <summary>
        /// Bubbling routed event raised by OnValueChanged, carrying the old and new Value.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericTextBox));

        /// <summary>
        /// Value binds two-way by default and is journaled. ConstrainToRange clamps every new
        /// value, so with Minimum 0 and Maximum 10, setting 15 stores 10.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal), typeof(NumericTextBox),
                new FrameworkPropertyMetadata((decimal)0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    OnValueChanged, ConstrainToRange), input => IsValidDecimalValue(input));
        /// <summary>
        /// Defaults to 2 digits. CoerceDecimalPlaces keeps the value within 0 to 10.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(NumericTextBox),
                    new FrameworkPropertyMetadata(2, OnDecimalPlacesChanged, CoerceDecimalPlaces));

        #endregion
        #region Event Handlers

        public NumericTextBox()
            : base()
        {
        }
        static NumericTextBox()
        {
            // Points the default style key at this type so the theme style, which supplies
            // PART_TextBox, is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericTextBox), new FrameworkPropertyMetadata(typeof(NumericTextBox)));
        }
        
        /// <summary>
        /// Keeps Maximum from falling below Minimum. For example, with Minimum 5, setting Maximum
        /// to 3 yields 5.
        /// </summary>
        private static object CoerceMaximum(DependencyObject d, object value)
        {
            NumericTextBox control = (NumericTextBox)d;
            decimal minimum = control.Minimum;

            if ((decimal)value < minimum)
            {
                return minimum;
            }

            return value;
        }
        /// <summary>
        /// Clamps Value into the range. With Minimum -5 and Maximum 5, an input of -8 returns -5, 9
        /// returns 5, and 3 is passed through unchanged.
        /// </summary>
        internal static object ConstrainToRange(DependencyObject d, object value)
        {
            NumericTextBox control = (NumericTextBox)d;
            decimal minimum = control.Minimum;
            decimal input = (decimal)value;

            if (input < minimum)
            {
                return minimum;
            }

            decimal maximum = control.Maximum;

            if (input > maximum)
            {
                return maximum;
            }

            return value;
        }
        /// <summary>
        /// The unboxing cast throws for null or for any boxed type other than decimal, such as a
        /// boxed int. That exception is caught and reported as false, so the property system
        /// rejects the value.
        /// </summary>
        private static bool IsValidDecimalValue(object value)
        {
            try
            {
                decimal.Truncate((decimal)value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Overridable hook that runs after Value has already been re-coerced to the new Maximum.
        /// It does nothing here.
        /// </summary>
        protected virtual void OnMaximumChanged(decimal oldMaximum, decimal newMaximum)
        {
        }
        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox control = (NumericTextBox)d;

            // Value is re-coerced before the hook runs, so an override already sees the clamped
            // Value.
            control.CoerceValue(NumericTextBox.ValueProperty);
            control.OnMaximumChanged((decimal)e.OldValue, (decimal)e.NewValue);
        }

        [Category("Behavior")]
        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            // Handlers go into the element's routed-event store rather than into a delegate field.
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }
        protected virtual void OnMinimumChanged(decimal oldMinimum, decimal newMinimum)
        {
        }
        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox control = (NumericTextBox)d;
            // Maximum is coerced first so that Value is then clamped against the updated Maximum.
            // With Minimum 0, Maximum 10 and Value 5, setting Minimum to 20 lifts both Maximum and
            // Value to 20. WPF keeps the base values, so lowering Minimum back to 0 restores 10
            // and 5.
            control.CoerceValue(NumericTextBox.MaximumProperty);
            control.CoerceValue(ValueProperty);
            control.OnMinimumChanged((decimal)e.OldValue, (decimal)e.NewValue);
        }

        /// <summary>
        /// Raises ValueChanged from this element. An override that skips the base call suppresses
        /// the event.
        /// </summary>
        protected virtual void OnValueChanged(decimal oldValue, decimal newValue)
        {
            RoutedPropertyChangedEventArgs<decimal> e = new RoutedPropertyChangedEventArgs<decimal>(oldValue, newValue);

            e.RoutedEvent = NumericTextBox.ValueChangedEvent;
            RaiseEvent(e);
        }
        /// <summary>
        /// Static property-system callback that forwards to the instance virtual.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox control = (NumericTextBox)d;
            control.OnValueChanged((decimal)e.OldValue, (decimal)e.NewValue);
        }
        #endregion
        #region Properties (Numeric)

        [Bindable(true)]
        [Category("Behavior")]
        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        [Category("Behavior")]
        [Bindable(true)]
        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        [Category("Behavior")]
        [Bindable(true)]
        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        #endregion
        #region Event Handlers (override)

        [Bindable(true)]
        [Category("Behavior")]
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Runs again on every template application, swapping the handlers over to the new
            // PART_TextBox.
            AttachToVisualTree();
        }
        /// <summary>
        /// Judges only the text being typed, not where it lands. A minus sign passes only while
        /// Minimum is negative, and the culture's currency decimal separator passes only while
        /// DecimalPlaces is above 0. Anything else must parse as an int, and input that fails is
        /// marked Handled so it never reaches the box.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            if (string.Compare(e.Text, "-") == 0 && Minimum < 0)
            {
            }
            else if (string.Compare(e.Text, CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator) == 0 && DecimalPlaces > 0)
            {
            }
            else
            {
                int a;

                if (!int.TryParse(e.Text, out a))
                {
                    e.Handled = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds the template part, or null when the template has no PART_TextBox.
        /// </summary>
        private ValidatedTextBox EditTextBox { get; set; }

        /// <summary>
        /// Clamps the digit count, so -3 becomes 0 and 12 becomes 10.
        /// </summary>
        private static object CoerceDecimalPlaces(System.Windows.DependencyObject d, object baseValue)
        {
            int value = (int)baseValue;

            if (value < 0)
            {
                return 0;
            }
            if (value > 10)
            {
                return 10;
            }

            return baseValue;
        }
        private static void OnDecimalPlacesChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox control = (NumericTextBox)d;
            // Only DecimalPlaces itself is re-coerced here. Value and the displayed text are left
            // untouched.
            control.CoerceValue(DecimalPlacesProperty);
        }
        private void AttachToVisualTree()
        {
            // Removes the handlers from the previous part before the reference is replaced.
            DetachFromVisulaTree();
            // Returns null when the part is missing, in which case no handlers are attached. A
            // part of another type makes the cast throw.
            EditTextBox = (ValidatedTextBox)GetTemplateChild(c_TextBox);
            if (EditTextBox != null)
            {
                EditTextBox.TextChanged += new TextChangedEventHandler(EditTextBox_TextChanged);
                EditTextBox.TextValidating += new EventHandler<TextValidatingEventArgs>(EditTextBox_TextValidating);
                EditTextBox.LostFocus += new RoutedEventHandler(EditTextBox_LostFocus);
            }
        }

        protected override void OnPreviewQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            base.OnPreviewQueryContinueDrag(e);

            // Cancels any drag sourced from inside the control at its first continue query, so
            // text cannot be dragged out or moved.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        /// <summary>
        /// Accepts partial entries as valid: empty text, a bare separator, and, while Minimum is
        /// negative, "-" or "-" followed by the separator. Any other text must parse as a decimal
        /// and have at most DecimalPlaces characters after the separator. With DecimalPlaces 2 and
        /// "." as separator, "1.234" is invalid.
        /// </summary>
        private void EditTextBox_TextValidating(object sender, TextValidatingEventArgs e)
        {
            string currencyDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;

            if ((this.Minimum< 0) && ((string.Compare(e.Text, "-") == 0)||(string.Compare(e.Text, string.Format("-{0}", currencyDecimalSeparator))==0)))
            {
                return;
            }
            if (string.Compare(e.Text, string.Format("{0}", currencyDecimalSeparator)) == 0)
            {
                return;
            }
            if (string.IsNullOrEmpty(e.Text))
            {
                return;
            }
            else
            {
                decimal d;

                if (!decimal.TryParse(e.Text, out d))
                {
                    e.IsValid = false;
                }
            }

            // Counts every character after the first separator.
            int index = e.Text.IndexOf(currencyDecimalSeparator);

            if ((index >= 0) && (e.Text.Substring(index+1).Length > this.DecimalPlaces))
            {
                e.IsValid = false;
            }
        }

        private void EditTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Re-reads the text box's bound Text from its source, replacing a partial entry such
            // as "-" when focus leaves.
            System.Windows.Data.BindingExpression be = EditTextBox.GetBindingExpression(ValidatedTextBox.TextProperty);

            be.UpdateTarget();
        }
        /// <summary>
        /// Pushes the text into Value only when it parses in Number style under the current culture
        /// and either has no separator or exactly DecimalPlaces digits after it. With 2 places,
        /// "3.1" waits and "3.14" is written. A zero longer than one character, such as "0.00", is
        /// not written.
        /// </summary>
        private void EditTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal d;
            int index = EditTextBox.Text.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            if (decimal.TryParse(EditTextBox.Text, System.Globalization.NumberStyles.Number, CultureInfo.CurrentCulture, out d))
            {
                if ((index < 0) || (EditTextBox.Text.Substring(index+1).Length == DecimalPlaces))
                {
                    //
                    //- Disalow leading 0th if not single value entered.

                    if ((d == 0) && (EditTextBox.Text.Length > 1))
                    {
                    }
                    else
                    {
                        int caretPos = EditTextBox.SelectionStart;

                        // Coercion may clamp the number here. UpdateTarget then rewrites the text
                        // from the binding source, and if that text differs, this handler runs
                        // again on it.
                        Value = d;
                        {
                            System.Windows.Data.BindingExpression be = EditTextBox.GetBindingExpression(ValidatedTextBox.TextProperty);

                            be.UpdateTarget();
                            //
                            //- Must provide SelectionStart.

                            if (caretPos != EditTextBox.SelectionStart)
                            {
                                EditTextBox.SelectionStart = EditTextBox.Text.Length;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing fresh delegate instances works because delegate equality compares the target
        /// and the method.
        /// </summary>
        private void DetachFromVisulaTree()
        {
            if (EditTextBox != null)
            {
                EditTextBox.TextChanged -= new TextChangedEventHandler(EditTextBox_TextChanged);
                EditTextBox.TextValidating -= new EventHandler<TextValidatingEventArgs>(EditTextBox_TextValidating);
                EditTextBox.LostFocus -= new RoutedEventHandler(EditTextBox_LostFocus);
            }
        }
    }
}
