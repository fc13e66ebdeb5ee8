/*
 * Instance lazily builds one shared Communication on first access, locking so concurrent first
 * callers get the same object.
 */
namespace Server
{
    public class Communication
    {
        private static volatile Communication instance;
        private static readonly object lockObj = new object();

        public static Communication Instance
        {
            get
            {
                if (instance != null) return instance;
                lock (lockObj)
                {
                    // Rechecked because another thread may have created it while this one waited.
                    if (instance == null)
                    {
                        instance = new Communication();
                    }
                }
                return instance;
            }
        }

        public Communication()
        {
           
        }
    }
}
