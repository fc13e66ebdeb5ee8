// Stand-in for the maker's SW_Version_Programmer tool (RMP and Handling 2.0 robots): the members
// Manager.Burn_new_software_version calls. It burns the image in the background over the serial
// port (Programmers.UartBootloader) while the caller polls m_result and the page counts.
using System.Threading;
using Programmers;

namespace SW_Version_Programmer
{
    public class FormMain
    {
        /// <summary>1 while programming, 2 on success, anything else a failure.</summary>
        public volatile int m_result;
        public string user_info_str = "";
        private readonly string[] update_version_data;
        private readonly UartBootloader bootloader = new UartBootloader();

        public FormMain(string[] update_version_data)
        {
            this.update_version_data = update_version_data;
        }

        public void Start_programming()
        {
            m_result = 1;
            new Thread(() =>
            {
                string error = bootloader.Burn(update_version_data);
                user_info_str = error ?? "";
                m_result = error == null ? 2 : 3;
            }) { IsBackground = true }.Start();
        }

        public uint Get_received_pages_number()
        {
            return bootloader.Received_pages;
        }

        public uint Get_total_pages_number()
        {
            return bootloader.Total_pages;
        }
    }
}
