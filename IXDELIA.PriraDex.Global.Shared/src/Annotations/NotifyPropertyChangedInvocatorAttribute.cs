using System;

namespace IXDELIA.PriraDex.Global.Shared.Annotations
{
    /// <summary>
    ///     Indicates that the method is contained in a type that implements
    ///     <see cref="System.ComponentModel.INotifyPropertyChanged" /> and that it raises its
    ///     PropertyChanged event. A code-analysis annotation only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
