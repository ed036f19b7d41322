using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// Bindable view of one enum member or option: its value, display name and description.
    /// </summary>
    public sealed class EnumItem : INotifyPropertyChanged
    {
        private string _description;
        private string _name;
        private Type _type;
        private int _value;

        /// <summary>
        /// The parameter is not used; the properties are set by the creator.
        /// </summary>
        public EnumItem(object parameter)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public int Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged();
            }
        }

        public Type Type
        {
            get => _type;
            set
            {
                _type = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One item per member of the enum type, in value order. Name comes from
        /// LocalizableEnumName and Description from LocalizableDescription (or any Description);
        /// a member without them uses its own name for both.
        /// </summary>
        public static IList<EnumItem> CreateEnumItems(Type type)
        {
            if (!type.IsEnum)
            {
                throw new ArgumentException("T must be a eumerated type.");
            }

            var collection = new List<EnumItem>();
            foreach (var item in Enum.GetValues(type))
            {
                var name = item.ToString();
                var description = name;
                foreach (var attribute in type.GetField(name).GetCustomAttributes(false))
                {
                    if (attribute is LocalizableEnumNameAttribute nameAttribute)
                    {
                        name = nameAttribute.Name;
                    }
                    else if (attribute is DescriptionAttribute descriptionAttribute)
                    {
                        description = descriptionAttribute.Description;
                    }
                }

                collection.Add(new EnumItem(null)
                {
                    Value = Convert.ToInt32(item), Name = name, Description = description, Type = type
                });
            }

            return collection;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
