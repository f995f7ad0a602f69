/*
 * A spin control for decimal numbers. Value, Minimum, Maximum and DecimalPlaces are dependency
 * properties, and Value binds two-way by default. The Up and Down keys, the mouse wheel and the
 * class-wide IncreaseCommand and DecreaseCommand all move Value by Increment and clamp the result
 * into Minimum..Maximum. OnApplyTemplate locates the templated PART_TextBox and subscribes to it.
 * ValueChanged is raised here only when that text box reports a change; stepping from this class
 * does not raise it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telmero.Storage;

namespace Telmero.UI.Controls
{
	[TemplatePart(Name = "PART_TextBox", Type = typeof(NumericTextBox))]
	public class NumericUpDown : Control
	{
		/// <summary>
		/// This must match the element name in the control template. If no such element exists,
		/// EditTextBox stays null and no ValueChanged is forwarded.
		/// </summary>
		private const string c_TextBox = "PART_TextBox";

		public static readonly DependencyProperty DecimalPlacesProperty;
		public static readonly DependencyProperty MaximumProperty;
		public static readonly DependencyProperty MinimumProperty;
		public static readonly RoutedEvent ValueChangedEvent;
		public static readonly DependencyProperty ValueProperty;

		private static RoutedCommand _increaseCommand;

		private static RoutedCommand _decreaseCommand;

		public NumericUpDown()
			: base()
		{
			// Increment is a plain CLR property, not a dependency property, so it cannot be the
			// target of a binding or a style setter.
			Increment = 1;
		}

		static NumericUpDown()
		{
			DecimalPlacesProperty = DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(0));
			MaximumProperty = DependencyProperty.Register("Maximum", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata(100m));
			// Value defaults to 0 while Minimum defaults to 1. A fresh control therefore starts
			// below Minimum until the first step clamps it: increasing from 0 with Increment 1
			// gives Min(100, 1) = 1, then Max(1, 1) = 1.
			MinimumProperty = DependencyProperty.Register("Minimum", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata(1m));
			ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericUpDown));
			ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown),
				new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

			// Makes the control look up its default style by its own type, so the template that
			// supplies PART_TextBox must exist in the theme resources.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));

			// These are class command bindings, so every NumericUpDown handles the two commands
			// without a binding on each instance.
			InitializeCommands();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			AttachToVisualTree();
		}

		#region Public Events

		[Category("Behavior")]
		public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		#endregion

		#region Public Properties

		public decimal Increment { get; set; }

		[Bindable(true)]
		[Category("Behavior")]
		public decimal Minimum
		{
			get { return (decimal)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		[Bindable(true)]
		[Category("Behavior")]
		public decimal Maximum
		{
			get { return (decimal)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		[Bindable(true)]
		[Category("Behavior")]
		public decimal Value
		{
			get { return (decimal)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}


		[Bindable(true)]
		[Category("Behavior")]
		public int DecimalPlaces
		{
			get { return (int)GetValue(DecimalPlacesProperty); }
			set { SetValue(DecimalPlacesProperty, value); }
		}
		#endregion

		#region Public Command Properties
		public static RoutedCommand IncreaseCommand
		{
			get { return _increaseCommand; }
		}

		public static RoutedCommand DecreaseCommand
		{
			get { return _decreaseCommand; }
		}
		#endregion

		#region Command Methods

		private static void InitializeCommands()
		{
			_increaseCommand = new RoutedCommand("IncreaseCommand", typeof(NumericUpDown));
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown), new CommandBinding(_increaseCommand, OnIncreaseCommand));

			_decreaseCommand = new RoutedCommand("DecreaseCommand", typeof(NumericUpDown));
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown), new CommandBinding(_decreaseCommand, OnDecreaseCommand));
		}

		private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
		{
			NumericUpDown numericUpDown = sender as NumericUpDown;
			if (numericUpDown != null)
			{
				numericUpDown.OnIncrease();
			}
		}

		private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
		{
			NumericUpDown numericUpDown = sender as NumericUpDown;
			if (numericUpDown != null)
			{
				numericUpDown.OnDecrease();
			}
		}

		protected virtual void OnIncrease()
		{
			// The value is clamped to Maximum first and then to Minimum. For example, Value 99.5
			// with Increment 1 gives Min(100, 100.5) = 100. If Minimum exceeds Maximum, the
			// Math.Max step wins and the result is Minimum.
			Value = Math.Max(Minimum, Math.Min(Maximum, Value + 1 * Increment));
		}

		protected virtual void OnDecrease()
		{
			Value = Math.Max(Minimum, Math.Min(Maximum, Value - 1 * Increment));
		}

		#endregion

		#region Private Properties

		private NumericTextBox EditTextBox { get; set; }

		#endregion
		#region Private Methodes

		private void AttachToVisualTree()
		{
			// Unsubscribing first keeps a reapplied template from leaving the handler attached to
			// the old text box. Removal works because delegates with the same target and method
			// compare equal.
			DetachFromVisulaTree();

			// GetTemplateChild returns null when the part is absent. A part of any type other than
			// NumericTextBox makes this cast throw.
			EditTextBox = (NumericTextBox)GetTemplateChild(c_TextBox);

			if (EditTextBox != null)
				EditTextBox.ValueChanged += new RoutedPropertyChangedEventHandler<decimal>(EditTextBox_ValueChanged);
		}

		private void DetachFromVisulaTree()
		{
			if (EditTextBox != null)
				EditTextBox.ValueChanged -= new RoutedPropertyChangedEventHandler<decimal>(EditTextBox_ValueChanged);
		}

		private void EditTextBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			// Fresh arguments carry this control's routed event, so the text box's own event
			// continues its route unchanged. RaiseEvent then routes this copy from the control.
			RoutedPropertyChangedEventArgs<decimal> eChanged = new RoutedPropertyChangedEventArgs<decimal>(e.OldValue, e.NewValue);
			eChanged.RoutedEvent = ValueChangedEvent;

			RaiseEvent(eChanged);
		}


		#endregion

		#region Override 
		/// <summary>
		/// The preview (tunnelling) phase catches the arrows before child elements such as the text
		/// box see them. Marking them handled stops the bubbling KeyDown.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);

			if (e.Key == Key.Up)
			{
				OnIncrease();
				e.Handled = true;
			}

			if (e.Key == Key.Down)
			{
				OnDecrease();
				e.Handled = true;
			}

		}
		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);

			// Only the sign of Delta is used, so each wheel event moves the value by exactly one
			// Increment, clamped the same way as the keys.
			if (e.Delta != 0)
				Value = Math.Max(Minimum, Math.Min(Maximum, Value + Math.Sign(e.Delta) * Increment));
		}
		#endregion
	}
}
