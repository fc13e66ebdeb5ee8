/*
 * Event data reporting whether sending feedback succeeded, with a message; both are set by the
 * constructor.
 */
namespace Server.Events
{
    public class SendFeedbackResponseEvent : BaseEventArgs
    {
        public bool Success;
        public string Message;
        public SendFeedbackResponseEvent(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }
}
