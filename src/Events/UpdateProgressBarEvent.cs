/*
 * Carries a process state, a progress value and a message. The message is optional and defaults to
 * an empty string when left out.
 */
namespace Server.Events
{
    public class UpdateProgressBarEvent : BaseEventArgs
    {
        public GlobalVariables.ProccesState Proccess_state;
        public double Progress;
        public string Message;
        public UpdateProgressBarEvent(GlobalVariables.ProccesState proccess_state, double progress, string message = "")
        {
            Proccess_state = proccess_state;
            Progress = progress;
            Message = message;
        }
    }
}
