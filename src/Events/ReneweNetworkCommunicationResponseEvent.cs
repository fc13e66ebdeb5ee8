/*
 * Carries a single flag, Network_connection, taken unchanged from the constructor's only argument.
 */
namespace Server.Events
{
    public class ReneweNetworkCommunicationResponseEvent : BaseEventArgs
    {
        public bool Network_connection;
        public ReneweNetworkCommunicationResponseEvent(bool network_connection)
        {
            Network_connection = network_connection;
        }
    }
}
