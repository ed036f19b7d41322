using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CommonServiceLocator;
using IXDELIA.PriraDex.Utility.Converters;

namespace IXDELIA.PriraDex.Utility.Localization
{
    /// <summary>
    /// Binds a title to the localized text of a resource key. KeyParam, when set, is formatted
    /// into the text; Prefix goes in front and Suffix after, each joined by the separator given
    /// as ConverterParameter: with " - ", "#1 - Trace - Servo1". An empty prefix or suffix is left
    /// out. CultureName only makes the text re-evaluate when the language changes.
    /// </summary>
    public class LocalizedBinding : MultiBinding
    {
        private BindingBase _key;
        private BindingBase _keyParam;
        private BindingBase _cultureName;
        private BindingBase _prefix;
        private BindingBase _suffix;

        public LocalizedBinding()
        {
            Converter = new LocalizedTextConverter(this);
        }

        public BindingBase Key
        {
            get { return _key; }
            set { _key = Add(value); }
        }

        public BindingBase KeyParam
        {
            get { return _keyParam; }
            set { _keyParam = Add(value); }
        }

        public BindingBase CultureName
        {
            get { return _cultureName; }
            set { _cultureName = Add(value); }
        }

        public BindingBase Prefix
        {
            get { return _prefix; }
            set { _prefix = Add(value); }
        }

        public BindingBase Suffix
        {
            get { return _suffix; }
            set { _suffix = Add(value); }
        }

        /// <summary>
        /// The converter gets the values in the order the bindings were added.
        /// </summary>
        private BindingBase Add(BindingBase binding)
        {
            Bindings.Add(binding);
            return binding;
        }

        private object ValueOf(object[] values, BindingBase binding)
        {
            var index = binding == null ? -1 : Bindings.IndexOf(binding);
            return index < 0 || values[index] == DependencyProperty.UnsetValue ? null : values[index];
        }

        private class LocalizedTextConverter : IMultiValueConverter
        {
            private readonly LocalizedBinding _binding;

            public LocalizedTextConverter(LocalizedBinding binding)
            {
                _binding = binding;
            }

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                var keyToString = ServiceLocator.Current.GetInstance<KeyToStringConverter>();
                var text = (string)keyToString.Convert(_binding.ValueOf(values, _binding._key), typeof(string), null, culture);
                var keyParam = _binding.ValueOf(values, _binding._keyParam);
                if (keyParam != null)
                {
                    text = string.Format(text, keyParam);
                }
                var separator = parameter as string ?? string.Empty;
                var prefix = _binding.ValueOf(values, _binding._prefix) as string;
                if (!string.IsNullOrEmpty(prefix))
                {
                    text = prefix + separator + text;
                }
                var suffix = _binding.ValueOf(values, _binding._suffix) as string;
                if (!string.IsNullOrEmpty(suffix))
                {
                    text = text + separator + suffix;
                }
                return text;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
