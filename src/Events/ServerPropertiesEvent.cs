/*
 * Event data bundling test type and software version lists with server status values. Only the
 * test type list is required; every other argument is optional and defaults to null, or to false
 * for Is_table_update.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class ServerPropertiesEvent : BaseEventArgs
    {
        public List<GlobalVariables.TestType> Tests_type_table;
        public List<GlobalVariables.SoftwareVerions> Software_verions_table;
        public string Message;
        /// <summary>
        /// These nullable values stay null when the caller leaves them out, which keeps an omitted
        /// value apart from an explicit false or zero.
        /// </summary>
        public bool? Remote_server_connection;
        public bool? Work_offline;
        public bool? Download_files;
        public int? Download_files_count;
        public bool Is_table_update;
        public string Test_connection_messages;
        /// <summary>
        /// test_connection_messages comes before is_table_update here, the reverse of the field
        /// order, so positional calls must follow this list.
        /// </summary>
        public ServerPropertiesEvent(List<GlobalVariables.TestType> tests_type, List<GlobalVariables.SoftwareVerions> software_verions_table = null, string message = null, bool? remote_server_connection = null, bool? work_offline = null, bool? download_files = null, int? download_files_count = null, string test_connection_messages = null, bool is_table_update = false)
        {
            Tests_type_table = tests_type;
            Software_verions_table = software_verions_table;
            Message = message;
            Remote_server_connection = remote_server_connection;
            Work_offline = work_offline;
            Download_files = download_files;
            Download_files_count = download_files_count;
            Test_connection_messages = test_connection_messages;
            Is_table_update = is_table_update;
        }
    }
}
