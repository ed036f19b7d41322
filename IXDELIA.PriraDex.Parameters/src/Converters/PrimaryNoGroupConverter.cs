using System;
using System.Windows.Data;
using IXDELIA.PriraDex.Parameters.Resources;
using Prism.Events;
using Prism.Ioc;
using IXDELIA.PriraDex.Models.Connection;
using CommonServiceLocator;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Device;


namespace IXDELIA.PriraDex.Parameters.Converters
{
    /// <summary>
    /// 转换参数的序号到名字.
    /// </summary>
    public class PrimaryNoGroupConverter : IValueConverter
    {
        private IServo _servo;
        private IContainerProvider _provider;
        /// <summary>
        /// Initializes a new instance of the <see cref="IXDELIA.PriraDex.Parameters.Converters.PrimaryNoGroupConverter"/> class.
        /// </summary>
        public PrimaryNoGroupConverter()
        {
            // The servo is looked up once, when XAML creates the converter. The service locator
            // must be ready by then, and this instance does not see later servo changes.
            _provider = ServiceLocator.Current.GetInstance<IContainerProvider>();
            _servo = _provider.Resolve<ServoProvider>().GetCurrentServo();
        }

        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// Convert the specified value, targetType, parameter and culture.
        /// </summary>
        /// <returns>The convert.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed int. The result is a resource key name, not translated text,
            // so the caller looks the key up.
            int num = (int)value;
            string propertyString;

            // Negative numbers select the all-groups entry.
            if (num < 0)
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_GroupAll);
                return propertyString;
            }

            // Groups go by hundreds: 0–99 is Group1, 100–199 is Group2, and so on. Everything from
            // 800 up falls into Group9.
            if(num < 100)
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group1);
                return propertyString;
            }
            if(num < 200)
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group2);
                return propertyString;
            }
            if(num < 300)
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group3);
                return propertyString;
            }
            if(num < 400)
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group4);
                return propertyString;
            }
            if(num < 500)
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group5);
                return propertyString;
            }
            if(num < 600)
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group6);
                return propertyString;
            }
            if(num < 700)
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group7);
                // Only this exact ServoNumber string switches group 7 to its alternate key.
                if (_servo.ServoNumber.ToString() == "10_1_1")
                {
                    propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group7_Shine);
                }
                return propertyString;
            }
            if(num < 800)
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group8);
                return propertyString;
            }
            else
            {
                propertyString = nameof(ParaEditorResources.Parameters_ParaEditor_Group9);
                return propertyString;
            }

        }

        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// 不要使用
        /// </summary>
        /// <returns>The convert back.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <exception cref="System.NotImplementedException"/>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
