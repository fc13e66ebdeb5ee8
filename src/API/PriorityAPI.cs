using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Server.API
{
    /// <summary>
    /// Calls to the Priority ERP web service (GlobalVariables.PRIORITY_SERVICE_URL): each call posts
    /// its fields as a form to the procedure's page and returns the text the ERP answers. An ERP
    /// that cannot be reached or answers with an error gives an empty answer and the failure goes
    /// to the log, since some callers (Check_for_notifications) have no handler of their own.
    /// </summary>
    public static class PriorityAPI
    {
        public enum PriorityUpadateParamsProcedure { Mainboard_replacement }

        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The ERP's record of the robot: its serial number and its stolen flag ("Y" or "N"); empty
        /// when the ERP does not know the robot or cannot be reached.
        /// </summary>
        public static string[] Check_stolen_robot_flag(string robot_serial_number)
        {
            return Call("Check_stolen_robot_flag", new Dictionary<string, string> { ["serial_number"] = robot_serial_number })
                   .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// Records the robot's mainboard serial number and version in the ERP; returns the ERP's
        /// message.
        /// </summary>
        public static string Update_priority_mainboard_version(string robot_serial_number, int robot_type, string mainboard_serial_number, int mainboard_version)
        {
            return Call("Update_priority_mainboard_version", new Dictionary<string, string> {
                ["serial_number"] = robot_serial_number, ["robot_type"] = robot_type.ToString(),
                ["mainboard_serial_number"] = mainboard_serial_number, ["mainboard_version"] = mainboard_version.ToString() });
        }

        /// <summary>
        /// Runs the procedure in the ERP for the robot. For Mainboard_replacement the ERP answers the
        /// robot's software version, or a text with "Replacement procedure was: Unsuccessful" when
        /// it refuses.
        /// </summary>
        public static string Update_priority_parameters(string robot_serial_number, int robot_type, int mainboard_version, string mainboard_serial_number, PriorityUpadateParamsProcedure procedure)
        {
            return Call("Update_priority_parameters", new Dictionary<string, string> {
                ["serial_number"] = robot_serial_number, ["robot_type"] = robot_type.ToString(),
                ["mainboard_version"] = mainboard_version.ToString(), ["mainboard_serial_number"] = mainboard_serial_number,
                ["procedure"] = procedure.ToString() });
        }

        private static string Call(string procedure, Dictionary<string, string> fields)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GlobalVariables.PRIORITY_SERVICE_URL + procedure)
                {
                    Content = new FormUrlEncodedContent(fields)
                };
                using (HttpResponseMessage response = client.Send(request))
                using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    response.EnsureSuccessStatusCode();
                    string answer = reader.ReadToEnd().Trim();
                    Manager.Add_line_to_log_file("Priority", procedure + " - " + answer);
                    return answer;
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, procedure);
                return string.Empty;
            }
        }
    }
}
