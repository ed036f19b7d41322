using System;
using System.ComponentModel;
using System.Linq;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Models
{
  /// <summary>
  /// Gives one channel its own property descriptors, each with its own BrowsableAttribute, so
  /// showing or hiding an editor on that channel leaves the other channels as they are.
  /// </summary>
  internal sealed class ChannelDescriptionProvider : TypeDescriptionProvider
  {
    private readonly ICustomTypeDescriptor _descriptor;

    public ChannelDescriptionProvider(Channel channel) : base(TypeDescriptor.GetProvider(typeof(Channel)))
    {
      _descriptor = new ChannelDescriptor(base.GetTypeDescriptor(typeof(Channel), channel));
    }

    public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
    {
      return _descriptor;
    }

    private sealed class ChannelDescriptor : CustomTypeDescriptor
    {
      private readonly PropertyDescriptorCollection _properties;

      public ChannelDescriptor(ICustomTypeDescriptor parent) : base(parent)
      {
        _properties = new PropertyDescriptorCollection(base.GetProperties().Cast<PropertyDescriptor>()
          .Select(p => TypeDescriptor.CreateProperty(typeof(Channel), p, new BrowsableAttribute(p.IsBrowsable)))
          .ToArray());
      }

      public override PropertyDescriptorCollection GetProperties() => _properties;

      public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) =>
        new PropertyDescriptorCollection(_properties.Cast<PropertyDescriptor>()
          .Where(p => attributes == null || p.Attributes.Contains(attributes)).ToArray());
    }
  }
}
