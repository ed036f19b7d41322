using System;

namespace IXDELIA.PriraDex.Business.InputReference.Properties
{
    /// <summary>
    /// Indicates that the method raises the PropertyChanged event of its INotifyPropertyChanged
    /// type. A code-analysis annotation only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
