/*
 * Holds a SpecifyDataType value stored as an object and provides a localized display name, which
 * ToString returns, along with a typed enum view.
 */
using IXDELIA.PriraDex.Utility.Interfaces;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor
{
    public class SpecifyDataTypeHelper
    {
        private ILocalizationManager _localizationManager;
        private SpecifyDataType _actualSpecifyDataType;

        public SpecifyDataTypeHelper(ILocalizationManager localizationManager)
        {
            _localizationManager = localizationManager;
        }

        private string _name = "";

        public string Name
        {
            get
            {
                // The name is looked up again on every read, with the value's text as the key and
                // that text itself as the fallback, so a value assigned through the setter is
                // replaced on the next read.
                _name = _localizationManager.GetString(SpecifyDataType.ToString());
                if (string.IsNullOrEmpty(_name))
                {
                    _name = SpecifyDataType.ToString();
                }
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        public object SpecifyDataType { get; set; }

        public SpecifyDataType TryGetSpecifyDataTypeEnum()
        {
            // The parsed enum is cached and parsed again only when the stored object's text
            // differs from it. Enum.Parse throws if the text names no SpecifyDataType member.
            if (_actualSpecifyDataType.ToString() != SpecifyDataType.ToString())
            {
                _actualSpecifyDataType = (SpecifyDataType)System.Enum.Parse(typeof(SpecifyDataType), SpecifyDataType.ToString());
            }
            return _actualSpecifyDataType;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
