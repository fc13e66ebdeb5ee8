namespace Server
{
    /// <summary>
    /// The message ids every robot family shares, where Manager reads them without a robot class.
    /// </summary>
    public class Virtual_Robot
    {
        public enum ApiMessageId { Telemetry = RsAPI.ApiMessageId.Telemetry }
    }
}
