/*
 * Carries a success flag and a message, both set by the constructor from its arguments.
 */
namespace Server.Events
{
    public class BurningResponseEvent : BaseEventArgs
    {
        public bool Success;
        public string Message;
        public BurningResponseEvent(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }
}
