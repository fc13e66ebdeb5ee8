/*
 * Event data for a message with a header and text; the image path is optional and stays null when
 * omitted.
 */
namespace Server.Events
{
    public class UserMessageEvent : BaseEventArgs
    {
        public string Header;
        public string Message;
        public string Image_path;
        public UserMessageEvent(string header, string message, string image_path = null)
        {
            Header = header;
            Message = message;
            Image_path = image_path;
        }
    }
}
