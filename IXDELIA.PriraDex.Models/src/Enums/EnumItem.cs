/*
 * Bindable view of a single enum member: its integer value, a display name, a description and the
 * enum type. CreateEnumItems reads the enum through reflection and returns one item per value that
 * Enum.GetValues yields, in that order. Each property setter raises PropertyChanged with the
 * setter's own name, so bound views refresh when a field changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Models.Enums
{
    public sealed class EnumItem : INotifyPropertyChanged
    {
        private string _description;
        private string _name;
        private int _value;
        private System.Type _type;
        /// <summary>
        /// COnstructor
        /// </summary>
        private EnumItem()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameter"></param>
        public EnumItem(object parameter)
        {
        }

        /// <summary>
        /// Implement INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Enumeration Item Description Value
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// EnumerationItem Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enumeration Item Value
        /// </summary>
        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enumeration Item Type
        /// </summary>
        public System.Type Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Create Items In Enumeration
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static IList<EnumItem> CreateEnumItems(System.Type type)
        {
            // Non-enum types are rejected with ArgumentException; a null type fails earlier with
            // NullReferenceException when IsEnum is read.
            if (!type.IsEnum)
            {
                throw new System.ArgumentException("T must be a eumerated type.");
            }

            var values = System.Enum.GetValues(type);
            var collection = new List<EnumItem>();
            foreach (var item in values)
            {
                // Convert.ToInt32 throws OverflowException when an enum value with a wider
                // underlying type (long, uint) does not fit in an int.
                var value = System.Convert.ToInt32(item);
                var valueContent = item.ToString();
                var description = valueContent;

                // The field is found by the member name from ToString. Members that share a value
                // each produce an item but resolve to the same name, so those items come out
                // identical.
                foreach (var attribute in item.GetType().GetField(valueContent).GetCustomAttributes(false))
                {
                    var displayAttribute = attribute as DisplayAttribute;
                    if (displayAttribute != null)
                    {
                        // A DisplayAttribute name replaces both Name and Description, and a
                        // DescriptionAttribute replaces only Description. Whichever is read last
                        // wins, so for [Display(Name="Quick")][Description("Runs fast")] the
                        // Description is "Runs fast" or "Quick" depending on the order reflection
                        // returns them.
                        valueContent = displayAttribute.Name;
                        description = valueContent;
                    }
                    else
                    {
                        var descriptionAttribute = attribute as DescriptionAttribute;
                        if (descriptionAttribute != null)
                        {
                            description = descriptionAttribute.Description;
                        }
                    }
                }
                // The private constructor is used here; the property setters fire PropertyChanged,
                // but no handler can be attached yet.
                collection.Add(new EnumItem() { Value = value, Name = valueContent, Description = description, Type = type });
            }
            return collection;
        }

        /// <summary>
        /// Property Changed Invok
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The name comes from CallerMemberName, so each setter reports its own property, for
            // example "Value".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
