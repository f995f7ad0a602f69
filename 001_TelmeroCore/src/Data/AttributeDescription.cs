/*
 * Keeps one character attribute's integer value as a WPF dependency property. Once the attribute
 * is initialized, every change goes through the repository's character creation system. The coerce
 * callback asks that system whether the attribute may go down or up, and keeps the old value if it
 * may not. The change callback then tells the system to increase or decrease the attribute and
 * raises ValueChanged. Before Initialized is true, values pass through without checks or notices,
 * so the first assignment acts as setup.
 */
using System;
using System.Windows;
using ContentModel;
using Telmero.Storage;

namespace Telmero.Core.Data
{
    public class AttributeDescription : DependencyObject
    {
        /// <summary>
        /// Gates both callbacks; while false, values are set without asking or notifying the
        /// character creation system.
        /// </summary>
        bool _initialized;
        #region Value
        /// <summary>
        /// Идентификатор свойства зависимости Value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(int), typeof(AttributeDescription), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnValueChanged), new CoerceValueCallback(OnValueCoerce)));
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set 
            {
                SetValue(ValueProperty, value);
                // Set only after SetValue, so the first assignment through this property is
                // neither coerced nor reported, while later ones are.
                _initialized = true;
            }
        }

        #endregion

        public AttributeType AttributeType { get; set; }
        public bool Initialized { get { return _initialized; } set { _initialized = value; } }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AttributeDescription attribute = (AttributeDescription)d;
            // Changes made before initialization stop here, so the creation system is not told
            // about setup values.
            if (!attribute.Initialized) return;
            attribute.OnValueChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Вызывается, когда значение свойства зависимости <see cref="ValueProperty"/> должно быть модифицировано.
        /// </summary>
        /// <param name="d">Объект, для значения свойства <see cref="ValueProperty"/> к-рого необходимо выполнить преобразование.</param>
        /// <param name="value">Значение, к-рое выполняет преобразование.</param>
        /// <returns>Значение после преобразования.</returns>
        private static object OnValueCoerce(DependencyObject d, object value)
        {
            AttributeDescription attribute = (AttributeDescription)d;
            if (!attribute.Initialized) return value;

            int newValue = (int)value;
            // During coercion Value still returns the current effective value. For example, if
            // Value is 5 and 6 is requested but CanIncreaseAttributeValue refuses, 5 is returned
            // and no change callback follows.
            int oldValue = attribute.Value;

            if (newValue < oldValue)
            {
                if (Repository.Game.CharacterCreationSystem.CanDecreaseAttributeValue(attribute.AttributeType)) 
                    return value;
                else return attribute.Value;
            }

            if (newValue > oldValue)
            {
                if (Repository.Game.CharacterCreationSystem.CanIncreaseAttributeValue(attribute.AttributeType)) 
                    return value;
                else return attribute.Value;
            }
            else return value;
        }

        protected virtual void OnValueChanged(int oldValue, int newValue)
        {
            // Called once per change whatever its size: going from 3 to 7 calls
            // IncreaseAttributeValue once, not four times.
            if (newValue > oldValue) Repository.Game.CharacterCreationSystem.IncreaseAttributeValue(AttributeType);
            if (newValue < oldValue) Repository.Game.CharacterCreationSystem.DecreaseAttributeValue(AttributeType);
            if (_valueChanged != null) _valueChanged(this, EventArgs.Empty);
        }

        private event EventHandler _valueChanged = null;
        public event EventHandler ValueChanged
        {
            add { _valueChanged += value; }
            remove { _valueChanged -= value; }
        }
    }
}
