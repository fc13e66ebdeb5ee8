// Stand-in for the maker's SW_Version_Programmer tool (RMP and Handling 2.0 robots): the members
// Manager.Burn_new_software_verion calls.
using System;

namespace SW_Version_Programmer
{
    public class FormMain
    {
        /// <summary>1 while programming, 2 on success, anything else a failure.</summary>
        public int m_result;
        public string user_info_str = "";

        public FormMain(string[] update_version_data)
        {
        }

        public void Start_programming()
        {
            throw new NotImplementedException("#12");
        }

        public uint Get_received_pages_number()
        {
            throw new NotImplementedException("#12");
        }

        public uint Get_total_pages_number()
        {
            throw new NotImplementedException("#12");
        }
    }
}
