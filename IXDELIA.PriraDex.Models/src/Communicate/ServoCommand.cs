/*
 * Base of the configured drive commands: ReadAsync, ReadRangeAsync and WriteAsync each only await
 * the matching protected Internal method, so each link-specific subclass supplies just the
 * transfer. The link is passed in on every call, not held by the command. IsGenericType tests an
 * instance against an open generic base type.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Models.Communicate
{
    /// <summary>
    /// Derived command types must be listed here for XML serialization to handle them.
    /// </summary>
    [XmlInclude(typeof(USBInt32Command))]
    [XmlInclude(typeof(USBInt16Command))]
    [XmlInclude(typeof(ECInt32Command))]
    [XmlInclude(typeof(ECInt16Command))]
    [XmlInclude(typeof(SerialInt32Command))]
    [XmlInclude(typeof(SerialInt16Command))]
    public abstract class ServoCommand
    {
        /// <summary>
        /// Each subclass implements these three; a range read passes its length through unchanged.
        /// </summary>
        protected abstract Task<int> InternalReadAsync(ICommunicateService communicateService);
        protected abstract Task<System.Collections.Generic.IEnumerable<int>> InternalReadRangeAsync(ICommunicateService communicateService, uint length);
        protected abstract Task InternalWriteAsync(ICommunicateService communicateService, int value);

        internal async Task<int> ReadAsync(ICommunicateService communicateService)
        {
            return await InternalReadAsync(communicateService);
        }

        internal async Task<System.Collections.Generic.IEnumerable<int>> ReadRangeAsync(ICommunicateService communicateService, uint length)
        {
            return await InternalReadRangeAsync(communicateService, length);
        }

        internal async Task WriteAsync(ICommunicateService communicateService, int value)
        {
            await InternalWriteAsync(communicateService, value);
        }

        /// <summary>
        /// Walks base types so a subclass of a generic definition is matched too; e.g.
        /// ECInt16Command matches ECCommand&lt;&gt;.
        /// </summary>
        internal static bool IsGenericType(System.Type genericType, object instance)
        {
            // instance must not be null, since GetType on null throws.
            var type = instance.GetType();
            while (type != null)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == genericType)
                    return true;
                // The chain ends at object, whose BaseType is null, so a class with no such
                // generic ancestor gives false.
                type = type.BaseType;
            }
            return false;
        }

        public CommandKey Key { get; set; }
    }

    /// <summary>
    /// Adds no members; T is short or int in the derived commands shown.
    /// </summary>
    public abstract class ServoCommand<T> : ServoCommand
    {
    }
}
