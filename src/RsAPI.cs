using System;
using System.Collections.Generic;

namespace Server
{
    public class RsAPI : RobotAPI
    {
        public RsAPI(GlobalVariables.ConnectionType connection_type, string com_port)
            : base(connection_type, GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.None, com_port)
        {
        }

        public enum BitNormalType { }

        public static RsAPI Instance(GlobalVariables.ConnectionType connection_type, string com_port)
        {
            throw new NotImplementedException("#3");
        }

        public override List<GlobalVariables.ApiMessageCommandType> Build_api_messages()
        {
            throw new NotImplementedException("#3");
        }
    }
}
