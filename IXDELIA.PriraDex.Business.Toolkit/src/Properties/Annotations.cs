using System;

namespace IXDELIA.PriraDex.Business.Toolkit.Properties
{
    /// <summary>
    ///     Indicates that the function is used to notify that some property value has changed.
    ///     The method should be used as an event invocator in class, which implements the
    ///     <see cref="System.ComponentModel.INotifyPropertyChanged"/> interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }
}
