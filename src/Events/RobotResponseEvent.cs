/*
 * Event type that adds no fields; its constructor does nothing.
 */
namespace Server.Events
{
    public class RobotResponseEvent : BaseEventArgs
    {
        public RobotResponseEvent()
        {
        }
    }
}
