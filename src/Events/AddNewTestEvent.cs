/*
 * Event arguments that hold three values, all set by the constructor and public: a new test id, an
 * error count and error message text.
 */
namespace Server.Events
{
    public class AddNewTestEvent : BaseEventArgs
    {
        public int New_test_id;
        public int Error_count;
        public string Error_messages;



        public AddNewTestEvent(int new_test_id, int error_count, string error_messages)
        {
            New_test_id = new_test_id;
            Error_count = error_count;
            Error_messages = error_messages;
        }
    }   
}
