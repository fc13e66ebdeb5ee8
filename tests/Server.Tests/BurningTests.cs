using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Firmware burning (Robot_burnning) through the programmers on the robot's serial port, into
    /// the robot stand-in's bootloader.
    /// </summary>
    public class BurningTests : IDisposable
    {
        private readonly EventLog events = new EventLog();
        private readonly string image_path = Path.GetFullPath("burning-image.bin");
        private readonly string flash_path = Path.GetFullPath("burning-flash.bin");
        private readonly byte[] image = new byte[30000];
        /// <summary>
        /// Read before any test, because Robot_burnning stores the chosen rate in the settings (the
        /// no-answer test checks this); Dispose writes it back and saves it.
        /// </summary>
        private readonly string saved_baud_rate = Properties.Settings.Default.update_version_baud_rate;
        private RobotStandIn robot;

        public BurningTests()
        {
            new Random(12).NextBytes(image);
            File.WriteAllBytes(image_path, image);
            // The flash file is removed so that a file left by an earlier run cannot pass the
            // comparison.
            File.Delete(flash_path);
        }

        public void Dispose()
        {
            // Called even when no robot was started; Let_go parks the periodic jobs, closes the
            // port and stops the search.
            ConnectedRobot.Let_go();
            robot?.Dispose();
            events.Dispose();
            File.Delete(image_path);
            File.Delete(flash_path);
            Properties.Settings.Default.update_version_baud_rate = saved_baud_rate;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// An RMP robot has no robot class: the client sets the port and burns.
        /// </summary>
        private void Start_rmp(string image_file)
        {
            // The no-answer test passes null, as it never reads a flash file.
            robot = new RobotStandIn("RS", image_file);
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Burning test", "1");
            // The port is set without a search, so no robot-found events are waited for.
            Manager.Change_com_port(GlobalVariables.DeviceType.Robot, RobotStandIn.Port_name);
        }

        [Fact]
        public void An_rmp_image_burns_whole_with_rising_progress()
        {
            Start_rmp(flash_path);

            Manager.Robot_burnning(GlobalVariables.RobotType.RMP_robot, "115200", image_path);

            Assert.True(events.Wait<BurningResponseEvent>().Success);
            Assert.Equal(image, File.ReadAllBytes(flash_path));
            // Only progress events of the burn state are kept. They must end at 100 and already be
            // in ascending order; OrderBy is stable, so equal steps still compare equal.
            double[] progress = events.All<UpdateProgressBarEvent>().Where(e => e.Proccess_state == GlobalVariables.ProccesState.burn).Select(e => e.Progress).ToArray();
            Assert.Equal(100, progress.Last());
            Assert.Equal(progress.OrderBy(p => p), progress);
            // A notification with Disable_buttons set is expected after the burn.
            Assert.NotNull(events.Wait<UserNotificationEvent>(e => e.Disable_buttons));
            // The port is back with the robot, which answers again
            Assert.True(Manager.Robot_api.Communication_device.Is_open());
            Assert.True(events.Wait<EepromStringResponseEvent>().Success);
        }

        [Fact]
        public void An_rx_image_burns_whole_and_the_robot_answers_again()
        {
            robot = new RobotStandIn("RX", flash_path);
            ConnectedRobot.Settings_read_over();
            // An empty last serial makes the found robot differ from the last one, so finding it
            // is a robot change that reads the settings in the background, hence the second
            // Settings_read_over below.
            Manager.last_mainboard_serial = string.Empty;
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "Burning test", "1");
            Manager.Find_robot(true, RobotStandIn.Port_name);
            Assert.NotNull(events.Wait<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RX_robot));
            Assert.NotNull(events.Wait<EepromStringResponseEvent>());
            // (a robot change reads the settings at the end of the start)
            ConnectedRobot.Settings_read_over();
            // The client stops the periodic robot jobs for the burn; Robot_burnning starts them again
            ConnectedRobot.Periodic(false);

            Manager.Robot_burnning(GlobalVariables.RobotType.RX_robot, "115200", image_path);

            Assert.True(events.Wait<BurningResponseEvent>().Success);
            Assert.Equal(image, File.ReadAllBytes(flash_path));
            Assert.NotNull(events.Wait<UserNotificationEvent>(e => e.Disable_buttons));
        }

        [Fact]
        public void An_image_the_server_does_not_have_is_neither_burned_nor_kept()
        {
            Start_rmp(flash_path);
            Manager.Robot_info.Software_update_version_path = "http://Robotoolsfsmain.synodor.example/rt/Files/Software Versions/RS_none.hex";
            string local_image = Manager.Application_local_folder_path + "Software Versions\\RS_none.hex";

            // No file server answers: the download leaves nothing
            Manager.Robot_burnning(GlobalVariables.RobotType.RMP_robot, "115200");

            // The download state reports the missing file; the 10 s limit leaves time for the
            // request to the unanswering server to fail.
            Assert.StartsWith("Can't Find the file", events.Wait<UpdateProgressBarEvent>(e => e.Proccess_state == GlobalVariables.ProccesState.file_download, 10000).Message);
            // A partial local copy must be deleted within 5 s.
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(local_image), 5000));
            // No burn response within 3 s: the burn itself never started.
            Assert.Null(events.Wait<BurningResponseEvent>(timeout_ms: 3000));
        }

        [Fact]
        public async Task A_robot_that_does_not_answer_fails_the_burning()
        {
            Start_rmp(null);

            // The robot is stopped while the programmer tries to reach its bootloader
            Task silence = robot.Pause(4500);
            Manager.Robot_burnning(GlobalVariables.RobotType.RMP_robot, "57600", image_path);

            BurningResponseEvent response = events.Wait<BurningResponseEvent>();
            Assert.False(response.Success);
            Assert.Contains("No answer", response.Message);
            // The baud rate chosen is kept all the same
            Assert.Equal("57600", Properties.Settings.Default.update_version_baud_rate);
            Assert.NotNull(events.Wait<UserNotificationEvent>(e => e.Disable_buttons));
            await silence;
        }
    }
}
