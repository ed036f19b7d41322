using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Models.Attributes;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.PriraDex.Models.DataModels
{
    /// <summary>
    /// 伺服参数 (Pn). A row of the Parameters table; Name and Description are resource keys.
    /// Value is the value read from or written to the drive, EditString the text being edited
    /// and EditValue that text read in the parameter's base.
    /// </summary>
    public class Parameter : IAddressItem
    {
        private long? _value;
        private long? _editValue;
        private string _editString;
        private string _name;
        private string _description;
        private bool _isVisible = true;
        private bool _hasError;
        private bool _isDiff;
        private bool? _isInRecipe;

        public event PropertyChangedEventHandler PropertyChanged;

        public Parameter()
        {
            Neighbors = new List<IAddressItem>();
            Children = new List<IAddressItem>();
        }

        [DatabaseColumn]
        public int Id { get; set; }

        [DatabaseColumn]
        public int PrimaryNo { get; set; }

        [DatabaseColumn]
        public int? SubNo { get; set; }

        [DatabaseColumn]
        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(); }
        }

        [DatabaseColumn]
        public string Description
        {
            get => _description;
            set { _description = value; OnPropertyChanged(); }
        }

        [DatabaseColumn]
        public DataType DataType { get; set; }

        [DatabaseColumn]
        public Authority Authority { get; set; }

        [DatabaseColumn]
        public int Address { get; set; }

        [DatabaseColumn]
        public long DefaultValue { get; set; }

        [DatabaseColumn]
        public long MinValue { get; set; }

        [DatabaseColumn]
        public long MaxValue { get; set; }

        [DatabaseColumn]
        public string Unit { get; set; }

        [DatabaseColumn]
        public ParameterProperty Property { get; set; }

        public bool NeedRestart { get; set; }

        public bool? IsInRecipe
        {
            get => _isInRecipe;
            set { _isInRecipe = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Axis the value belongs to on a multi-axis drive.
        /// </summary>
        public int AxisNo { get; set; }

        /// <summary>
        /// When true (the default), Value refuses a value outside MinValue..MaxValue.
        /// </summary>
        public bool NeedCheckSetValueInRange { get; set; } = true;

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a value out of range, leaving Value and the edit
        /// text unchanged. An accepted value also becomes the edit text, in the parameter's base.
        /// </summary>
        public long? Value
        {
            get => _value;
            set
            {
                if (value != null && NeedCheckSetValueInRange && (value < MinValue || value > MaxValue))
                {
                    throw new ArgumentOutOfRangeException(nameof(Value), value, $"Pn{PrimaryNo} accepts {MinValue} to {MaxValue}.");
                }

                SetValueOnly(value);
                // A parent's value is carried into its digits (the children, by SubNo), and a
                // digit's value into its parent.
                if (value == null) return;
                foreach (var child in Children)
                {
                    if (child is Parameter digit && digit.SubNo != null)
                        digit.SetValueOnly(((uint)value.Value).GetNumberBit(digit.SubNo.Value, DataType.ToBase()));
                }
                if (Parent is Parameter parent && SubNo != null && parent.Value != null)
                {
                    var parentValue = (uint)parent.Value.Value;
                    Methods.SetNumberBit(ref parentValue, SubNo.Value, (uint)value.Value, parent.DataType.ToBase());
                    parent.Value = parentValue;
                }
            }
        }

        private void SetValueOnly(long? value)
        {
            _value = value;
            OnPropertyChanged(nameof(Value));
            EditString = Methods.ConvertNumberToReadableString(MaxValue, value, DataType.ToBase(), Children.Count);
        }

        public long? Int64Value { get; set; }

        /// <summary>
        /// Setting the text also sets EditValue; text that is no number in the parameter's base
        /// leaves EditValue null.
        /// </summary>
        public string EditString
        {
            get => _editString;
            set
            {
                _editString = value;
                OnPropertyChanged();
                try
                {
                    EditValue = string.IsNullOrEmpty(value) ? (long?)null : Convert.ToInt64(value, DataType.ToBase());
                }
                catch (FormatException)
                {
                    EditValue = null;
                }
                catch (OverflowException)
                {
                    EditValue = null;
                }
                // A digit's edit is folded into its parent's word, which Write and Save send.
                if (Parent is Parameter parent && SubNo != null && EditValue != null && parent.EditValue != null)
                {
                    var parentValue = (uint)parent.EditValue.Value;
                    Methods.SetNumberBit(ref parentValue, SubNo.Value, (uint)EditValue.Value, parent.DataType.ToBase());
                    parent.EditString = Methods.ConvertNumberToReadableString(parent.MaxValue, parentValue, parent.DataType.ToBase(), parent.Children.Count);
                }
            }
        }

        public long? EditValue
        {
            get => _editValue;
            set { _editValue = value; OnPropertyChanged(); }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set { _isVisible = value; OnPropertyChanged(); }
        }

        public bool HasError
        {
            get => _hasError;
            set { _hasError = value; OnPropertyChanged(); }
        }

        public bool IsDiff
        {
            get => _isDiff;
            set { _isDiff = value; OnPropertyChanged(); }
        }

        public IList<IAddressItem> Children { get; set; }

        public IList<IAddressItem> Neighbors { get; set; }

        public IAddressItem Parent { get; set; }

        /// <summary>
        /// Forgets the value read before, and the edit text and error with it.
        /// </summary>
        public void ClearValue()
        {
            _value = null;
            OnPropertyChanged(nameof(Value));
            EditString = null;
            HasError = false;
        }

        /// <summary>
        /// Prefix shown before the parameter number, as in "Pn 005.1".
        /// </summary>
        public string GetPredix()
        {
            return "Pn";
        }

        /// <summary>
        /// Orders by PrimaryNo, then SubNo; an item without SubNo comes before its sub-items.
        /// </summary>
        public int CompareTo(object obj)
        {
            var b = obj as Parameter;
            if (b == null)
                return 1;
            if (PrimaryNo != b.PrimaryNo)
                return PrimaryNo - b.PrimaryNo;
            if (SubNo == null && b.SubNo == null)
                return 0;
            if (SubNo != null && b.SubNo != null)
                return SubNo.Value - b.SubNo.Value;
            return SubNo == null ? -1 : 1;
        }

        public override string ToString()
        {
            return Name;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
