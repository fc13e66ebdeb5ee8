/*
 * Event data for a pass or fail result with a message that defaults to empty.
 */
namespace Server.Events
{
    public class RomCrcTestEvent : BaseEventArgs
    {
        public bool Pass;
        public string Message;


        public RomCrcTestEvent(bool pass, string message = "")
        {
            Pass = pass;
            Message = message;
        }
    }
}
