using System;
using System.Collections.Generic;

namespace Server
{
    public class DockingStationAPI : RobotAPI
    {
        public DockingStationAPI(GlobalVariables.ConnectionType connection_type, string com_port)
            : base(connection_type, GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.None, com_port)
        {
        }

        public override List<GlobalVariables.ApiMessageCommandType> Build_api_messages()
        {
            throw new NotImplementedException("#6");
        }
    }
}
