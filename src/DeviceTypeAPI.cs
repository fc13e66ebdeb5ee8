using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// A device that the application talks to: the robot or a test device. Manager keeps one per
    /// slot of Devices and finds each class's nested ApiMessageId enum by reflection.
    /// </summary>
    public abstract class DeviceTypeAPI
    {
        public GlobalVariables.ConnectionType Connection_type;
        public GlobalVariables.DeviceType Device_type;
        public GlobalVariables.RobotType Robot_type;

        protected DeviceTypeAPI(GlobalVariables.ConnectionType connection_type,
                                GlobalVariables.DeviceType device_type,
                                GlobalVariables.RobotType robot_type)
        {
            Connection_type = connection_type;
            Device_type = device_type;
            Robot_type = robot_type;
        }

        /// <summary>
        /// The messages this device understands, with their parameters.
        /// </summary>
        public abstract List<GlobalVariables.ApiMessageCommandType> Build_api_messages();

        /// <summary>
        /// Reads the device's incoming bytes into packets; runs on its own thread.
        /// </summary>
        public abstract void Incoming_communication_handler();

        /// <summary>
        /// Sends the queued outgoing packets; runs on its own thread.
        /// </summary>
        public abstract void Outgoing_communication_handler();
    }
}

namespace Server.Interfaces
{
    /// <summary>
    /// Marks a robot API.
    /// </summary>
    public interface IRobotAPI
    {
    }
}
