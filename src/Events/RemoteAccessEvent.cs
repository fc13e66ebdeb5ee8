/*
 * Event data describing a remote access session, in which the connection state, station name and
 * session id are required and the rest optional.
 */
namespace Server.Events
{
    public class RemoteAccessEvent : BaseEventArgs
    {
        public bool Is_connected;
        public string Station_name;
        public int Session_id;
        public string Robot_serial_number;
        public bool Is_update_setting_proccess;
        public string User_message;
        public int Eeprom_count;
        public int Recived_eeprom_index;
        /// <summary>
        /// Left out, the serial number is null, the settings update flag false, the user message
        /// empty and both eeprom counts zero, which are the values a caller passing only the first
        /// three arguments gets.
        /// </summary>
        public RemoteAccessEvent(bool is_connected, string station_name, int session_id, string robot_serial_number = null, bool is_update_setting_proccess = false, string user_message = "", int eeprom_count = 0, int recived_eeprom_index = 0)
        {
            Is_connected = is_connected;
            Station_name = station_name;
            Session_id = session_id;
            Robot_serial_number = robot_serial_number;
            Is_update_setting_proccess = is_update_setting_proccess;
            User_message = user_message;
            Eeprom_count = eeprom_count;
            Recived_eeprom_index = recived_eeprom_index;
        }
    }
}
