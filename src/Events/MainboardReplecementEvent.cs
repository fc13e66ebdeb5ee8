/*
 * Carries a message and two flags, Check_fail and Have_update, all three set straight from the
 * constructor's arguments.
 */
namespace Server.Events
{
    public class MainboardReplecementEvent : BaseEventArgs
    {
        public string Message;
        public bool Check_fail;
        public bool Have_update;
        public MainboardReplecementEvent(string message, bool check_fail, bool have_update)
        {
            Message = message;
            Check_fail = check_fail;
            Have_update = have_update;
        }
    }
}
