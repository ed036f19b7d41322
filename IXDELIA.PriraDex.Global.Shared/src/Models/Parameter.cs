using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// A drive parameter (Pn): its row in the Parameters table, the value read from the drive
    /// (Value) and the value being edited (EditString, parsed into EditValue in the base of its
    /// DataType).
    /// </summary>
    public class Parameter : IAddressItem
    {
        private string _editString;
        private int? _editValue;
        private bool _hasError;
        private long? _int64Value;
        private bool _isVisible = true;
        private int? _value;

        public event PropertyChangedEventHandler PropertyChanged;

        [DatabaseColumn]
        public int Id { get; set; }

        [DatabaseColumn]
        public int PrimaryNo { get; set; }

        [DatabaseColumn]
        public int? SubNo { get; set; }

        [DatabaseColumn]
        public int Address { get; set; }

        [LocalizableDatabaseColumn]
        public string Name { get; set; }

        [LocalizableDatabaseColumn]
        public string Description { get; set; }

        [DatabaseColumn]
        public DataType DataType { get; set; }

        [DatabaseColumn]
        public Authority Authority { get; set; }

        [DatabaseColumn]
        public int DefaultValue { get; set; }

        [DatabaseColumn]
        public int MinValue { get; set; }

        [DatabaseColumn]
        public int MaxValue { get; set; }

        [DatabaseColumn]
        public string Unit { get; set; }

        [DatabaseColumn]
        public ParameterProperty Property { get; set; }

        public IList<IAddressItem> Children { get; set; } = new List<IAddressItem>();

        public IList<IAddressItem> Neighbors { get; set; } = new List<IAddressItem>();

        public IAddressItem Parent { get; set; }

        public int? Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged();
            }
        }

        public long? Int64Value
        {
            get => _int64Value;
            set
            {
                _int64Value = value;
                OnPropertyChanged();
            }
        }

        public int? EditValue
        {
            get => _editValue;
            set
            {
                _editValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The edited text. Setting it parses the text in the base of DataType into EditValue;
        /// text that does not parse, or a value outside MinValue..MaxValue, sets HasError.
        /// </summary>
        public string EditString
        {
            get => _editString;
            set
            {
                _editString = value;
                int? editValue = null;
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        editValue = Convert.ToInt32(value, DataType.ToBase());
                    }
                }
                catch (Exception)
                {
                    editValue = null;
                }

                EditValue = editValue;
                HasError = !string.IsNullOrEmpty(value)
                           && (editValue == null || editValue < MinValue || editValue > MaxValue);
                OnPropertyChanged();
            }
        }

        public bool HasError
        {
            get => _hasError;
            set
            {
                _hasError = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Forgets the value read from the drive and the edit.
        /// </summary>
        public void ClearValue()
        {
            Value = null;
            Int64Value = null;
            _editString = null;
            EditValue = null;
            HasError = false;
            OnPropertyChanged(nameof(EditString));
        }

        /// <summary>
        /// Orders by PrimaryNo, then SubNo; a parameter without SubNo comes before its digits.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is IAddressItem other))
            {
                return 1;
            }

            return PrimaryNo != other.PrimaryNo
                ? PrimaryNo.CompareTo(other.PrimaryNo)
                : Nullable.Compare(SubNo, other.SubNo);
        }

        /// <summary>
        /// The text a search matches: number, name and description, e.g. "Pn005.1 Name Description".
        /// </summary>
        public override string ToString()
        {
            var number = SubNo.HasValue ? $"Pn{PrimaryNo:D3}.{SubNo}" : $"Pn{PrimaryNo:D3}";
            return $"{number} {Name} {Description}";
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
