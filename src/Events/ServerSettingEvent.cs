/*
 * Event data whose constructor sets nothing, so both list fields start null until assigned.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class ServerSettingEvent : BaseEventArgs
    {
        public List<string> Server_com_ports;
        public List<GlobalVariables.SoftwareVerions> Software_verions_table;

        public ServerSettingEvent()
        {
        }
    }
}
