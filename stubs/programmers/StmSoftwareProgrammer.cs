// Stand-in for the maker's STM_Software_Programmer tool (RX robots): the members
// Manager.Burn_new_software_verion calls.
using System;

namespace STM_Software_Programmer
{
    public class FormMain
    {
        /// <summary>2 on success, anything else a failure.</summary>
        public int m_result;

        public FormMain(object owner)
        {
        }

        public void Start(bool silent, string[] update_version_data)
        {
            throw new NotImplementedException("#12");
        }

        public void Software_version_program_start()
        {
            throw new NotImplementedException("#12");
        }
    }
}
