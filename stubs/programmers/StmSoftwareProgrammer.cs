// Stand-in for the maker's STM_Software_Programmer tool (RX robots): the members
// Manager.Burn_new_software_version calls. Start takes the settings; Software_version_program_start
// burns the image over the serial port (Programmers.UartBootloader) and returns when done.
using Programmers;

namespace STM_Software_Programmer
{
    public class FormMain
    {
        /// <summary>2 on success, anything else a failure.</summary>
        public int m_result;
        private string[] update_version_data;

        public FormMain(object owner)
        {
        }

        public void Start(bool silent, string[] update_version_data)
        {
            this.update_version_data = update_version_data;
        }

        public void Software_version_program_start()
        {
            m_result = new UartBootloader().Burn(update_version_data) == null ? 2 : 3;
        }
    }
}
