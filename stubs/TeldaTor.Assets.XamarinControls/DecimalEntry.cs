// Stand-in for the TeldaTor.Assets.XamarinControls package: an Entry whose text is a decimal number, written with DecimalSeperator, kept in step with a bindable Value.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeldaTor.Assets.XamarinControls
{
    public class DecimalValueChangedEventArgs : EventArgs
    {
        public DecimalValueChangedEventArgs(decimal newValue)
        {
            NewValue = newValue;
        }

        public decimal NewValue { get; }
    }

    /// <summary>
    /// A numeric entry. Typed text is parsed into Value with DecimalSeperator as the decimal
    /// separator (empty text is 0; text that is not such a number is refused and the previous text
    /// comes back); a Value set from code or a binding is shown in the text.
    /// </summary>
    public class DecimalEntry : Entry
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(decimal), typeof(DecimalEntry), 0m, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((DecimalEntry)b).OnValueChanged((decimal)n));

        private string _decimalSeperator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        // Set while this control writes Text or Value itself, so the other side is not rewritten.
        private bool _syncing;
        private string _lastGoodText = string.Empty;

        public DecimalEntry()
        {
            Keyboard = Keyboard.Numeric;
        }

        public event EventHandler<DecimalValueChangedEventArgs> ValueChanged;

        public decimal Value
        {
            get => (decimal)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>The decimal separator used in the text, e.g. "," or ".".</summary>
        public string DecimalSeperator
        {
            get => _decimalSeperator;
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("The decimal separator cannot be empty.", nameof(value));
                if (value == _decimalSeperator)
                    return;
                _decimalSeperator = value;
                // Text written with the old separator is shown again with the new one.
                if (!string.IsNullOrEmpty(Text))
                    ShowValue(Value);
            }
        }

        /// <summary>The kind of number this entry takes.</summary>
        public string Type => "decimal";

        /// <summary>The part of the text before the separator; setting it keeps the decimal part.</summary>
        public string MainPart
        {
            get => SplitText().Main;
            set
            {
                var decimals = SplitText().Decimals;
                Text = string.IsNullOrEmpty(decimals) ? value : value + DecimalSeperator + decimals;
            }
        }

        /// <summary>The part of the text after the separator; setting it keeps the main part.</summary>
        public string DecimalPart
        {
            get => SplitText().Decimals;
            set
            {
                var main = SplitText().Main;
                if (string.IsNullOrEmpty(main))
                    main = "0";
                Text = string.IsNullOrEmpty(value) ? main : main + DecimalSeperator + value;
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == TextProperty.PropertyName)
                OnTextChanged();
        }

        private (string Main, string Decimals) SplitText()
        {
            var text = Text ?? string.Empty;
            var at = text.IndexOf(DecimalSeperator, StringComparison.Ordinal);
            return at < 0 ? (text, string.Empty) : (text.Substring(0, at), text.Substring(at + DecimalSeperator.Length));
        }

        private NumberFormatInfo Format()
        {
            var format = (NumberFormatInfo)NumberFormatInfo.InvariantInfo.Clone();
            format.NumberDecimalSeparator = DecimalSeperator;
            format.NumberGroupSeparator = DecimalSeperator == "," ? "." : ",";
            return format;
        }

        private void OnTextChanged()
        {
            if (_syncing)
                return;
            var text = Text;
            decimal parsed;
            if (string.IsNullOrWhiteSpace(text))
                parsed = 0m;
            else if (!decimal.TryParse(text,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                Format(), out parsed))
            {
                // Not a number: the entry refuses it and shows the text it had.
                SetTextQuietly(_lastGoodText);
                return;
            }

            _lastGoodText = text ?? string.Empty;
            _syncing = true;
            try
            {
                Value = parsed;
            }
            finally
            {
                _syncing = false;
            }
        }

        private void OnValueChanged(decimal newValue)
        {
            if (!_syncing)
                ShowValue(newValue);
            ValueChanged?.Invoke(this, new DecimalValueChangedEventArgs(newValue));
        }

        private void ShowValue(decimal value)
        {
            var text = value.ToString(Format());
            _lastGoodText = text;
            SetTextQuietly(text);
        }

        private void SetTextQuietly(string text)
        {
            _syncing = true;
            try
            {
                Text = text;
            }
            finally
            {
                _syncing = false;
            }
        }
    }
}
