using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Server
{
    /// <summary>
    /// Runs the diagnostic tests of GlobalVariables.Tests_type_table.
    /// </summary>
    public static class Testing
    {
        public static bool Test_canceled;

        public static Task Start_test(int test_id)
        {
            throw new NotImplementedException("#6");
        }

        public static void User_response_ready(GlobalVariables.DialogsUserButton user_selected_button)
        {
            throw new NotImplementedException("#6");
        }

        public static void Bit_result_handler(int bit_test_id, List<string> output_names, List<string> output_values, long bit_errors, long bit_warnings)
        {
            throw new NotImplementedException("#6");
        }

        public static void Diagnostic_bit_result_handler(long bit_errors, long bit_warnings, bool smart_test)
        {
            throw new NotImplementedException("#6");
        }
    }
}
