using System;

namespace Server
{
    /// <summary>
    /// Base of every event that Manager publishes to its client.
    /// </summary>
    public class BaseEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Hands each event published by Manager to every subscribed client.
    /// </summary>
    public class Publisher
    {
        private static volatile Publisher instance;
        private static readonly object lockObj = new object();

        public static Publisher Instance
        {
            get
            {
                if (instance != null) return instance;
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new Publisher();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Raised for every published event, on the thread that published it.
        /// </summary>
        public event EventHandler<BaseEventArgs> Event_published;

        public void Publish(BaseEventArgs base_event)
        {
            Event_published?.Invoke(this, base_event);
        }
    }
}
