using System;
using System.Globalization;
using System.Windows.Data;
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Ioc;

namespace IXDELIA.PriraDex.Utility.Converters
{
    /// <summary>
    /// Turns a resource key into its text in the current language.
    /// </summary>
    public class KeyToStringConverter : IValueConverter
    {
        private readonly IContainerProvider _container;

        public KeyToStringConverter(IContainerProvider container)
        {
            _container = container;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Resolved on use, so the converter does not depend on registration order.
            return _container.Resolve<ILocalizationManager>().GetString(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
