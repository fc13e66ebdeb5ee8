using System;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// A robot stand-in found and connected as the start joins things (a device of its family on a
    /// serial port, the client up, a search on the port), then its periodic jobs parked so that a
    /// test's requests meet only their own answers. Disposing stops the jobs, the port and the robot.
    /// </summary>
    public sealed class ConnectedRobot : IDisposable
    {
        public readonly RobotStandIn Stand_in;
        public readonly EventLog Events = new EventLog();

        public ConnectedRobot(GlobalVariables.RobotType robot_type, params string[] options)
        {
            Stand_in = new RobotStandIn(robot_type.ToString().Substring(0, 2), options: options);
            Same_robot();
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, robot_type);
            // The family's tables, as a robot change fills them
            ((RobotFamilyAPI)Manager.Robot_api).Fill_robot_tables();
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Robot test", "1");
            Manager.Find_robot(true, RobotStandIn.Port_name);
            try
            {
                Assert.NotNull(Events.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == robot_type, 15000));
                // The start of the communication ends with the first strings
                Assert.NotNull(Events.Wait<EepromStringResponseEvent>(null, 15000));
                Periodic(false);
                // A robot of another family than the last one is a robot change: its settings
                // read in the background would talk on the line with the test
                Settings_read_over();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// A settings read that an earlier robot change started in the background is over: it
        /// talks on the same line.
        /// </summary>
        public static void Settings_read_over()
        {
            SpinWait.SpinUntil(() => !Manager.Robot_get_setting_enable, 20000);
        }

        /// <summary>
        /// The robot found next is the last one seen: a robot change would also read all settings
        /// and ask the ERP for a stolen robot while the test talks to the robot.
        /// </summary>
        public static void Same_robot()
        {
            Settings_read_over();
            Manager.last_mainboard_serial = Manager.Robot_info.Mainboard_serial_number;
        }

        /// <summary>
        /// Wakes or parks the connection thread's periodic jobs; parking waits for the end of its
        /// pass and of the answers to it.
        /// </summary>
        public static void Periodic(bool enable)
        {
            Manager.Robot_enable_periodic_communication(enable);
            if (!enable)
                Thread.Sleep(300);
        }

        /// <summary>
        /// The robot's EEPROM parameter of that name (API_EEPROM_PARAM_ID_ left out), as read now
        /// (in up to five tries: on a busy machine an answer may miss the 200 ms of one); -1 if
        /// none came.
        /// </summary>
        public static long Parameter(string name, bool get_default = false)
        {
            return Manager.Get_robot_eeprom_parameter_by_index(Id(name), 5, get_default) ? RobotAPI.Requested_eeprom_param_value : -1;
        }

        public static short Id(string name)
        {
            return (short)Manager.Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_" + name);
        }

        /// <summary>
        /// Robot_enable_get_settings, waiting for the settings it publishes at its end.
        /// </summary>
        public EepromParametersResponseEvent Get_settings()
        {
            using (EventLog log = new EventLog())
            {
                Manager.Robot_enable_get_settings();
                return log.Wait<EepromParametersResponseEvent>(e => e.All_params_requested && !e.Get_settings_init, 10000);
            }
        }

        /// <summary>
        /// Parks the connection thread once its pass is over, stops every periodic job, closes the
        /// port and stops the search.
        /// </summary>
        public static void Let_go()
        {
            Periodic(false);
            Manager.Robot_check_connection(false);
            Manager.Robot_enable_telemetry(false);
            Manager.Robot_enable_analog_data(false);
            Manager.Robot_enable_keep_alive(false);
            Manager.Robot_reset_sleep_counter(false);
            Manager.Robot_get_user_messages_enable(false);
            Manager.Close_com_port(true);
            Manager.Find_robot(false);
        }

        public void Dispose()
        {
            Let_go();
            Stand_in.Dispose();
            Events.Dispose();
        }
    }
}
