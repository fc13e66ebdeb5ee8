/*
 * Event data with one flag telling whether loading settings succeeded.
 */
namespace Server.Events
{
    public class LoadSettingsResultEvent : BaseEventArgs
    {
        public bool Sucess;
        public LoadSettingsResultEvent(bool sucess)
        {
            Sucess = sucess;
        }
    }
}
