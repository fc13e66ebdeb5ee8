namespace Server
{
    public class Virtual_Robot
    {
        public enum ApiMessageId { Telemetry }
    }
}
