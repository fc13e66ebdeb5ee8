// Stand-in for WMI (System.Management, Windows only): the members ComPort calls. A Win32_PnPEntity
// query lists one entity per serial port of this machine, captioned "Communications Port (<name>)",
// so only ports named COMn fit the "(COMn)" captions ComPort looks for. Device-change watchers
// start but never raise events.
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string property_name]
        {
            get { return properties.TryGetValue(property_name, out object value) ? value : null; }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string scope, string query_string)
        {
            query = query_string;
        }

        public List<ManagementObject> Get()
        {
            if (!query.Contains("Win32_PnPEntity"))
                throw new ManagementException("Invalid class: " + query);
            return SerialPort.GetPortNames()
                             .Select(name => new ManagementObject(new Dictionary<string, object>
                             {
                                 { "Caption", "Communications Port (" + name + ")" },
                             }))
                             .ToList();
        }
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string query_string)
        {
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
#pragma warning disable CS0067 // no device-change events on this machine
        public event EventArrivedEventHandler EventArrived;
#pragma warning restore CS0067

        public ManagementEventWatcher(WqlEventQuery query)
        {
        }

        public void Start()
        {
        }
    }
}
