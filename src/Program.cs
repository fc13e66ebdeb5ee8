/*
 * Runs the back-end as a console program. It reads the project type and serial port from the
 * command line, prints each published event, registers a serial robot and starts the Manager. It
 * then blocks until Ctrl+C or process exit.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Starts the back-end on its own and prints every event it publishes.
    /// Usage: Server [Robotools|Robotest|Devtools] [serial port|Auto]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Parsing ignores case, so "robotest" works. No argument falls back to Robotools, and
            // a name that is not a ProjectType member throws before any device is added.
            GlobalVariables.ProjectType project_type = args.Length > 0
                ? (GlobalVariables.ProjectType)Enum.Parse(typeof(GlobalVariables.ProjectType), args[0], true)
                : GlobalVariables.ProjectType.Robotools;
            string com_port = args.Length > 1 ? args[1] : "Auto";

            // Subscribing before the Manager calls lets the events they publish be printed.
            Publisher.Instance.Event_published += (sender, published_event) => Console.WriteLine(Describe(published_event));

            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            Manager.Client_up(project_type, project_type.ToString(), Assembly.GetExecutingAssembly().GetName().Version.ToString());
            Manager.Check_network_connection();
            Manager.Find_robot(true, com_port);

            ManualResetEvent stop = new ManualResetEvent(false);
            // Setting e.Cancel keeps Ctrl+C from killing the process at once, so WaitOne is
            // released and Main returns normally.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.WaitOne();
        }

        /// <summary>
        /// The event's name and its fields that hold plain values.
        /// </summary>
        private static string Describe(BaseEventArgs published_event)
        {
            // GetFields with no flags lists public fields only, properties excluded. For example,
            // an int field count of 3 and a null nullable x print as "count=3, x=".
            var fields = published_event.GetType().GetFields()
                                        .Where(field => field.FieldType.IsPrimitive || field.FieldType.IsEnum || field.FieldType == typeof(string) ||
                                                        Nullable.GetUnderlyingType(field.FieldType) != null)
                                        .Select(field => field.Name + "=" + field.GetValue(published_event));
            return published_event.GetType().Name + " " + string.Join(", ", fields);
        }
    }
}
