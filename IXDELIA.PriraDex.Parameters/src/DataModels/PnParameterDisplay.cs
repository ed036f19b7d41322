/*
 * Holds one parameter's numbers, limits, access level and texts in two languages as bindable
 * properties, each setter going through Prism's SetProperty so bound views are told when a value
 * changes. FromParameter copies the numeric fields from a Parameter and looks up its Name and
 * Description keys in a Chinese and an English resource file to fill the four text properties.
 */
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Utility;
using Prism.Ioc;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// 描述参数的值
    /// </summary>
    public class PnParameterDisplay : BindableBase
    {
        private int _id;
        private int _primaryNo;
        private int? _subNo;
        private int _address;
        private int _maxValue;
        private int _minValue;
        private long _defaultValue;
        private Authority _authority;
        private string _nameZh;
        private string _nameEn;
        private string _descZh;
        private string _descEn;
        private string _unit;

        public int Id
        {
            get { return _id; }
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the stored one; every setter below works the same way.
            set { SetProperty(ref _id, value); }
        }

        public int PrimaryNo
        {
            get { return _primaryNo; }
            set { SetProperty(ref _primaryNo, value); }
        }

        /// <summary>
        /// Null when the parameter has no sub-number, kept nullable so that state carries over from
        /// the source Parameter.
        /// </summary>
        public int? SubNo
        {
            get { return _subNo; }
            set { SetProperty(ref _subNo, value); }
        }

        public int Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }

        public int MaxValue
        {
            get { return _maxValue; }
            set { SetProperty(ref _maxValue, value); }
        }

        public int MinValue
        {
            get { return _minValue; }
            set { SetProperty(ref _minValue, value); }
        }

        public long DefaultValue
        {
            get { return _defaultValue; }
            set { SetProperty(ref _defaultValue, value); }
        }

        public Authority Authority
        {
            get { return _authority; }
            set { SetProperty(ref _authority, value); }
        }

        public string NameZh
        {
            get { return _nameZh; }
            set { SetProperty(ref _nameZh, value); }
        }

        public string NameEn
        {
            get { return _nameEn; }
            set { SetProperty(ref _nameEn, value); }
        }

        public string DescZh
        {
            get { return _descZh; }
            set { SetProperty(ref _descZh, value); }
        }

        public string DescEn
        {
            get { return _descEn; }
            set { SetProperty(ref _descEn, value); }
        }

        public string Unit
        {
            get { return _unit; }
            set { SetProperty(ref _unit, value); }
        }

        /// <summary>
        /// Two XamlHelper instances are created and loaded on every call, so each display built
        /// reloads both resource files; StartLoad runs on both before the initializer calls
        /// GetString on either.
        /// </summary>
        public static PnParameterDisplay FromParameter(Parameter parameter)
        {
            var helper = new Infrastructure.Upgrade.XamlHelper() { FilePath = "Resources/Resource.zh-CN.xaml" };
            var helperEn = new Infrastructure.Upgrade.XamlHelper() { FilePath = "Resources/Resource.en-US.xaml" };
            helper.StartLoad();
            helperEn.StartLoad();
            // MaxValue and MinValue are cast to int to fit this class's fields while DefaultValue
            // stays long; Description and Name are used as keys, and each helper returns the text
            // for its own language.
            return new PnParameterDisplay()
            {
                Id = parameter.Id,
                MaxValue = (int)parameter.MaxValue,
                MinValue = (int)parameter.MinValue,
                DefaultValue = parameter.DefaultValue,
                Address = parameter.Address,
                Authority = parameter.Authority,
                PrimaryNo = parameter.PrimaryNo,
                SubNo = parameter.SubNo,
                Unit = parameter.Unit,
                DescEn = helperEn.GetString(parameter.Description),
                DescZh = helper.GetString(parameter.Description),
                NameEn = helperEn.GetString(parameter.Name),
                NameZh = helper.GetString(parameter.Name)
            };

        }
    }
}
