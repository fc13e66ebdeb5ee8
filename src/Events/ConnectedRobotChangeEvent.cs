/*
 * Carries a robot type and a connection type, each set from the constructor argument of the same
 * name and held in public fields.
 */
namespace Server.Events
{
    public class ConnectedRobotChangeEvent : BaseEventArgs
    {
        public GlobalVariables.RobotType Robot_type;
        public GlobalVariables.ConnectionType Connection_type;
        public ConnectedRobotChangeEvent(GlobalVariables.RobotType robot_type, GlobalVariables.ConnectionType connection_type)
        {
            Robot_type = robot_type;
            Connection_type = connection_type;
        }
    }
}
