/*
 * Event data carrying one message string, set by the constructor.
 */
namespace Server.Events
{
    public class DebugerEvent: BaseEventArgs
    {
        public string Message;
        public DebugerEvent(string message)
        {
            Message = message;
        }
    }
}
