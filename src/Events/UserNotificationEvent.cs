/*
 * Event data with several notification and robot status strings plus two flags. Every parameter is
 * optional, with strings defaulting to empty and flags to false, so callers pass only what they
 * need.
 */
namespace Server.Events
{
    public class UserNotificationEvent : BaseEventArgs
    {
        public string Notification_message;
        public string Robot_message;
        public string Robot_system_failure;
        public string Robot_stop_reson;
        public string Notification_command_message;
        public bool Clear;
        public bool Disable_buttons;
        /// <summary>
        /// clear sits between the robot stop reason and the command message in this list, so
        /// positional calls must follow that order.
        /// </summary>
        public UserNotificationEvent(string notification_message = "", string robot_message = "", string robot_system_failure = "", string robot_stop_reson = "", bool clear = false, string notification_command_message = "", bool disable_buttons = false)
        {
            Notification_message = notification_message;
            Robot_message = robot_message;
            Robot_system_failure = robot_system_failure;
            Robot_stop_reson = robot_stop_reson;
            Clear = clear;
            Notification_command_message = notification_command_message;
            Disable_buttons = disable_buttons;
        }
    }
}
