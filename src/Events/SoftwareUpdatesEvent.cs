namespace Server.Events
{
    public class SoftwareUpdatesEvent : BaseEventArgs
    {
        /// <summary>
        /// True when no usable software version row was found; Error_message then says why.
        /// </summary>
        public bool Check_Fail;
        public bool Have_update;
        public string Error_message;
        public string Required_download_version;
        public SoftwareUpdatesEvent(bool check_fail, bool have_update, string error_message, string required_download_version)
        {
            Check_Fail = check_fail;
            Have_update = have_update;
            Error_message = error_message;
            Required_download_version = required_download_version;
        }
    }
}
