/*
 * Event data pairing a robot type with an integer configuration value, both copied from the
 * constructor arguments.
 */
namespace Server.Events
{
    public class RobotConfigurationEvent : BaseEventArgs
    {
        public GlobalVariables.RobotType Robot_type;
        public int Robot_configuration;



        public RobotConfigurationEvent(GlobalVariables.RobotType robot_type, int robot_configuration)
        {
            Robot_type = robot_type;
            Robot_configuration = robot_configuration;
        }
    }
}
