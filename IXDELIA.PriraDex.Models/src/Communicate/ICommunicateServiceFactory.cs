namespace IXDELIA.PriraDex.Models.Communicate
{
    /// <summary>
    /// Creates the link registered under a key (Serial, USB or EC), configured and so connected.
    /// </summary>
    public interface ICommunicateServiceFactory
    {
        ICommunicateService Create(string key, CommunicateConfig communicateConfig);
    }
}
