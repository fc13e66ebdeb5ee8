/*
 * Event data reporting whether a factory default operation succeeded, with a message and the
 * RobotAPI.FactoryDefaultType value involved.
 */
using Server.API;

namespace Server.Events
{
    public class FactoryDefaultEvent : BaseEventArgs
    {
        public bool Success;
        public string Message;
        public RobotAPI.FactoryDefaultType Factory_default_type;
        public FactoryDefaultEvent(bool success, string message, RobotAPI.FactoryDefaultType factory_default_type)
        {
            Success = success;
            Message = message;
            Factory_default_type = factory_default_type;
        }
    }

}
