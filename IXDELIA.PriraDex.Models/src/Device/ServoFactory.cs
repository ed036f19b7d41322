/*
 * Builds the servo registered under a key: the container resolves the named IServo and assigns it
 * address table "0". A communication service is made for the same key and config and handed over
 * through InitialCommunicate when the object derives from Servo. Any other IServo is returned
 * without one.
 */
using Prism.Ioc;

using IXDELIA.PriraDex.Models.Address;
using IXDELIA.PriraDex.Models.Communicate;
namespace IXDELIA.PriraDex.Models.Device
{
    public class ServoFactory : IServoFactory
    {
        private readonly IContainerProvider _containerProvider;
        public ServoFactory(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
        }
        public IServo Create(string key, CommunicateConfig communicateConfig)
        {
            IServo servo = _containerProvider.Resolve<IServo>(key);
            // The address table "0", as the connect dialog gives an offline servo.
            servo.Address = _containerProvider.Resolve<ModbusAddressManager>().GetAddress("0");
            ICommunicateService communicate = _containerProvider.Resolve<ICommunicateServiceFactory>().Create(key, communicateConfig);
            switch (servo)
            {
                case Servo servo1:
                    servo1.InitialCommunicate(communicate);
                    break;
                default:
                    break;
            }
            return servo;
        }
    }

}
