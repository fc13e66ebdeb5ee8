/*
 * Holds the constants, enums, plain data types and static tables that the rest of the server
 * shares. These include packet byte offsets and message type codes, charge-stage codes, SQL table
 * and column names, server and local folder paths, and the records for tests, commands, results
 * and robot configuration. Most nested types are field holders whose constructors only set
 * defaults, and the static lists and dictionaries stay null until other code assigns them. The one
 * part with real behavior is OutgoingPacketsQueue, a mutex-guarded list. Senders call Enqueue with
 * a priority and an optional timeout, and an AutoResetEvent is signalled on each new packet.
 * Readers find an item with Index_get_by_priority, can test it with Item_is_timeout, and remove it
 * with Dequeue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;

using Newtonsoft.Json.Serialization;

using System.IO.Compression;
using System.IO;

namespace Server
{
  /// <summary>
  /// Static container: every member is a constant, a static field or a nested type, so every static
  /// table here is one process-wide copy. Apart from OutgoingPacketsQueue, nothing in the class
  /// locks, so any thread that writes a static list or dictionary shares it unguarded with every
  /// reader.
  /// </summary>
  public static class GlobalVariables
  {
    /// <summary>
    /// 170 is 0xAA in hex; it is an int constant, so comparing it with a received byte promotes the
    /// byte to int before the comparison.
    /// </summary>
    public const int API_MSG_PREAMBLE = 170;
    /// <summary>
    /// The COM_PACKET_INDEX_ values name byte positions 0 to 5 of a packet buffer. The per-message
    /// offsets that follow start at 6, the first position after INDICATION_2, so a packet always
    /// carries at least six header bytes before any payload that those offsets address.
    /// </summary>
    public const int COM_PACKET_INDEX_START_BYTE = 0;
    public const int COM_PACKET_INDEX_MESSAGE_SIZE = 1;
    public const int COM_PACKET_INDEX_MESSAGE_TYPE = 2;
    public const int COM_PACKET_INDEX_MESSAGE_ID = 3;
    public const int COM_PACKET_INDEX_INDICATION_1 = 4;
    public const int COM_PACKET_INDEX_INDICATION_2 = 5;
    /// <summary>
    /// Several offsets below share the value 6, for the A2D reading number, the BIT result and the
    /// EEPROM parameter value. Each is read only inside its own message type, so they do not
    /// collide. A2D readings then continue from 7.
    /// </summary>
    public const int API_MSG_TYPE_A2D_INDEX_A2D_READING_NUMBER = 6;
    public const int API_MSG_TYPE_A2D_INDEX_A2D_READINGS = 7;
    public const int API_MSG_TYPE_BIT_INDEX_BIT_RESULT = 6;
    public const int API_MSG_TYPE_EEPROM_PARAM_GET_INDEX_PARAM_VALUE = 6;
    /// <summary>
    /// The API_MSG_TYPE_ codes from here on are not consecutive: 7, 9, 10, 30, 31, 32 and 15. A new
    /// type needs a number none of these use. REAL_TIME_GRAPH's 7 is a type code, not the byte
    /// offset 7 used for A2D readings above.
    /// </summary>
    public const int API_MSG_TYPE_REAL_TIME_GRAPH = 7;
    public const int API_MSG_TYPE_DEBUG_STR = 9;
    public const int API_MSG_TYPE_DEBUG_DATA = 10;
    /// <summary>
    /// The UART, mobile application and Bluetooth codes, 30 to 32, are contiguous, while
    /// ROBOT_CONFIGURATION sits apart at 15, so the codes cannot be treated as a dense range.
    /// </summary>
    public const int API_MSG_TYPE_UART = 30;
    public const int API_MSG_TYPE_MOBILE_APPLICATION = 31;
    public const int API_MSG_TYPE_BLUETOOTH = 32;
    public const int API_MSG_TYPE_ROBOT_CONFIGURATION = 15;

    /// <summary>
    /// Single-member enum; logo_path has the value 0.
    /// </summary>
    public enum DealerDetails { logo_path };

    /// <summary>
    /// The Priority ERP's web service: API.PriorityAPI posts each call to this address followed by
    /// the procedure's name.
    /// </summary>
    public const string PRIORITY_SERVICE_URL = "http://Robotoolspriority.synodor.example/Priority/";

    /// <summary>
    /// Static, with no initializer, so it is null until other code assigns a list. Each
    /// UserSettingType keeps an index, a name and a long value together.
    /// </summary>
    public static List<UserSettingType> User_settings_dictionary;
    /// <summary>
    /// These three name-to-int maps are null until assigned. The indexer throws
    /// KeyNotFoundException for an absent name, so lookups of names that may be missing need
    /// ContainsKey or TryGetValue.
    /// </summary>
    public static Dictionary<string, int> Telemetry_data_dictionary;
    public static Dictionary<string, int> Eeprom_string_dictionary;
    public static Dictionary<string, int> Analog_data_dictionary;

    /// <summary>
    /// Null until assigned. Each APIEepromParameterType starts with value and default value 0, so a
    /// 0 here does not by itself show that the robot has sent the parameter.
    /// </summary>
    public static List<APIEepromParameterType> Eeprom_param_values;
    /// <summary>
    /// Static bool, so false until set; nothing in this class sets it back.
    /// </summary>
    public static bool Received_all_robot_settings;
    /// <summary>
    /// Defaults to 0 until assigned.
    /// </summary>
    public static int Number_of_eeproms_in_robot;

    /// <summary>
    /// Null until assigned. ServerSettingsInfo has no constructor, so even a freshly created
    /// instance has a null Last_used_com_ports.
    /// </summary>
    public static ServerSettingsInfo Server_settings;
    /// <summary>
    /// Null until assigned; each entry pairs a RobotType and a RobotMessageType with a message id
    /// and text.
    /// </summary>
    public static List<RobotUserMessageType> Robot_user_messages;

    public const int OLD_BIT_TEST_SIZE = 8;

    /// <summary>
    /// Null until assigned; every DebugInfoType added starts with an empty Debug_data list and zero
    /// row counters.
    /// </summary>
    public static List<DebugInfoType> Debug_info_Table;
    /// <summary>
    /// A cap of 150 debug parameters; nothing in this class enforces it on Debug_data.
    /// </summary>
    public const int DEBUG_MAX_PARAM = 150;
    public const string DEBUG_SAVED_USER_SELECTED_NAME = "User Selection";
    public const string DEBUG_SAVED_TIME_STAMP_NAME = "Time Stamp";

    /// <summary>
    /// Each entry ends with "\r\n", so an exact match against received text must include that
    /// carriage return and line feed. The list is public and mutable, so any code can add to it or
    /// reorder it, which changes what a given index refers to.
    /// </summary>
    public static List<string> DebugStringsMessages = new List<string>() {
      "debug wire:\r\n",
      "battery cell volt fix\r\n",
      "debug battery & charge:\r\n" };

    /// <summary>
    /// Distinct values 0 to 3. ALL_OUTSIDE, 3, is also the bitwise OR of LEFT (1) and RIGHT (2),
    /// and the bumper states below follow the same layout with FRONT as 3.
    /// </summary>
    public const int WIRE_STATE_ALL_INSIDE = 0;
    public const int WIRE_STATE_LEFT = 1;
    public const int WIRE_STATE_RIGHT = 2;
    public const int WIRE_STATE_ALL_OUTSIDE = 3;

    /// <summary>
    /// LEFT 0 and RIGHT 1 can index a two-element array directly, such as one slot per side.
    /// </summary>
    public const int ROBOT_DEFINE_LEFT = 0;
    public const int ROBOT_DEFINE_RIGHT = 1;

    /// <summary>
    /// Keyed by TranslationRowType, which overrides neither Equals nor GetHashCode. Lookups
    /// therefore match by object reference: a new TranslationRowType with the same text and
    /// controller name is a different key and will not find an existing entry.
    /// </summary>
    public static Dictionary<TranslationRowType, string> Languages_dictionary;

    /// <summary>
    /// Members take 0 to 7 in declaration order (English 0, German 1 up to Italian 7). Inserting or
    /// reordering members changes the numbers of those after them, and with them any value stored
    /// as an int.
    /// </summary>
    public enum LanguagesType { English, German, Dutch, French, Swedish, Norwegian, Danish, Italian }
    /// <summary>
    /// A static enum field starts at 0, so until assigned this reads as English.
    /// </summary>
    public static LanguagesType Selected_language;
    /// <summary>
    /// Null until assigned.
    /// </summary>
    public static List<TranslationRowType> New_translation_keys;

    /// <summary>
    /// Two configuration numbers, 3 and 4; nothing here checks them against
    /// RobotConfigurationInfo.Robot_configuration.
    /// </summary>
    public const int RS_RED_2_CONFIGURATION = 3;
    public const int RC_RED_2_CONFIGURATION = 4;

    /// <summary>
    /// Handle states 0 to 2, with CLEAR as 0, the value an unset int field already holds.
    /// </summary>
    public const int HANDLE_STATE_CLEAR = 0;
    public const int HANDLE_STATE_LIFT = 1;
    public const int HANDLE_STATE_PRESS = 2;

    /// <summary>
    /// Bumper states 0 to 3, with CLEAR as 0. FRONT, 3, equals LEFT | RIGHT (1 | 2).
    /// </summary>
    public const int BUMPER_STATE_CLEAR = 0;
    public const int BUMPER_STATE_LEFT = 1;
    public const int BUMPER_STATE_RIGHT = 2;
    public const int BUMPER_STATE_FRONT = 3;

    /// <summary>
    /// The charge stages run from 1 to 44 without gaps, and no stage is named 0, so a default int
    /// of 0 matches none of them. Groups by value: 1 to 11 are the basic charge and problem stages,
    /// 12 to 30 are the charge protocol stages, 31 is discharge, 32 to 38 are current calibration,
    /// and 39 to 44 are capacity check.
    /// </summary>
    public const int CHARGE_STAGE_INIT = 1;
    public const int CHARGE_STAGE_CHARGE_START = 2;
    public const int CHARGE_STAGE_BATTERY_DEAD = 3;
    public const int CHARGE_STAGE_CHARGE_1 = 4;
    public const int CHARGE_STAGE_CHARGE_2 = 5;
    public const int CHARGE_STAGE_CHARGE_3 = 6;
    public const int CHARGE_STAGE_CHARGE_END = 7;
    public const int CHARGE_STAGE_PROBLEM_START = 8;
    public const int CHARGE_STAGE_PROBLEM_CHARGE_VOLT = 9;
    public const int CHARGE_STAGE_PROBLEM_CHARGE_CURRENT = 10;
    public const int CHARGE_STAGE_PROBLEM_END = 11;
    /// <summary>
    /// The protocol block spans 19 values, 12 through 30: START, two triggers, two charge sources,
    /// VOLT_ON, telemetry INIT, RECEIVE_1 to 6, ANALYZE, SUCCESS, FAILURE, two iterations and END.
    /// </summary>
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_START = 12;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TRIGGER_1 = 13;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TRIGGER_2 = 14;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_SOURCE_1 = 15;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_SOURCE_2 = 16;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_VOLT_ON = 17;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_INIT = 18;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_1 = 19;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_2 = 20;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_3 = 21;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_4 = 22;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_5 = 23;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_6 = 24;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_ANALYZE = 25;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_SUCCESS = 26;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_FAILURE = 27;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_ITERATION_1 = 28;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_ITERATION_2 = 29;
    public const int CHARGE_STAGE_CHARGE_PROTOCOL_END = 30;
    /// <summary>
    /// A single stage at 31, sitting between the protocol block and the calibration block.
    /// </summary>
    public const int CHARGE_STAGE_BATTERY_DISCHARGE = 31;
    /// <summary>
    /// The calibration block spans seven values, 32 to 38.
    /// </summary>
    public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_START = 32;
    public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_INIT = 33;
    public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_WAIT_1 = 34;
    public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_WAIT_2 = 35;
    public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_PERFORM = 36;
    public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_COMPLETE = 37;
    public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_END = 38;
    /// <summary>
    /// The capacity check block spans six values, 39 to 44, the last named stage.
    /// </summary>
    public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_START = 39;
    public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_INIT = 40;
    public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_WAIT = 41;
    public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_PERFORM = 42;
    public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_COMPLETE = 43;
    public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_END = 44;

    /// <summary>
    /// A Newtonsoft.Json contract resolver. It makes a type that implements a dictionary interface
    /// serialize as a JSON array of its entries, each entry a Key/Value object, instead of a JSON
    /// object. A key that is not a string, such as a TranslationRowType, is then written as a full
    /// object and is not reduced to a property-name string.
    /// </summary>
    public class DictionaryAsArrayResolver : DefaultContractResolver
    {
      /// <summary>
      /// Newtonsoft calls this once per type, and the resolver caches the resulting contract, so
      /// the choice below is made once per type.
      /// </summary>
      protected override JsonContract CreateContract(Type objectType)
      {
        // Matches a type that implements the non-generic IDictionary, or any closed
        // IDictionary<K,V>; comparing GetGenericTypeDefinition with IDictionary<,> accepts every
        // key and value type. A Dictionary<string,int> matches on both counts.
        if (objectType.GetInterfaces().Any(i => i == typeof(IDictionary) ||
              (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))))
        {
          // An array contract makes the serializer treat the dictionary as a collection of
          // KeyValuePair items, which it enumerates and, when reading, adds back through
          // ICollection<KeyValuePair>.
          return base.CreateArrayContract(objectType);
        }
        return base.CreateContract(objectType);
      }
    }
    /// <summary>
    /// One translatable text entry, holding its source string, the UI control it belongs to, a
    /// maximum width and optional font settings.
    /// </summary>
    public class TranslationRowType
    {
      public int Index;
      public string Source_string;
      public string Controller_name;
      /// <summary>
      /// The field name is spelled Max_witdh, while the constructor parameter is max_width.
      /// </summary>
      public double Max_witdh;
      public string Font_weight;
      public string Font_family;
      public string Font_style;
      public string Font_stretch;
      public double Font_size;
      public bool Is_update;

      /// <summary>
      /// Only the source string, controller name and width are required. The font strings default
      /// to empty, font_size to 0 (a float literal widened to double), index to -1 and is_update to
      /// false.
      /// </summary>
      public TranslationRowType(string source_string, string controller_name, double max_width, string font_weight = "",
        string font_family = "", string font_style = "", string font_stretch = "", double font_size = 0f, int index = -1, bool is_update = false)
      {
        Index = index;
        Source_string = source_string;
        Controller_name = controller_name;
        Max_witdh = max_width;
        Font_weight = font_weight;
        Font_family = font_family;
        Font_style = font_style;
        Font_stretch = font_stretch;
        Font_size = font_size;
        Is_update = is_update;
      }
    }

    /// <summary>
    /// Holds an HTTP path, a message body and login pair together as one argument; FtpParamType
    /// below has the same four fields.
    /// </summary>
    public class HttpParamType
    {
      public string Dns_path;
      public string Message;
      public string User_name;
      public string Password;

      public HttpParamType(string dns_path, string message, string user_name, string password)
      {
        Dns_path = dns_path;
        Message = message;
        User_name = user_name;
        Password = password;
      }
    }
    public class FtpParamType
    {
      public string Dns_path;
      public string Message;
      public string User_name;
      public string Password;

      public FtpParamType(string dns_path, string message, string user_name, string password)
      {
        Dns_path = dns_path;
        Message = message;
        User_name = user_name;
        Password = password;
      }
    }

    /// <summary>
    /// Adds a port and a default database to the shape of the HTTP and FTP holders.
    /// </summary>
    public class SqlParamType
    {
      public string Dns_path;
      public string Message;
      public string User_name;
      public string Password;
      public string Port;
      public string Default_db;

      /// <summary>
      /// The parameter named default_catalog is stored in Default_db.
      /// </summary>
      public SqlParamType(string dns_path, string message, string user_name, string password, string port, string default_catalog)
      {
        Dns_path = dns_path;
        Message = message;
        User_name = user_name;
        Password = password;
        Port = port;
        Default_db = default_catalog;
      }
    }

    /// <summary>
    /// Names a database table and the callback that receives it as a DataTable.
    /// </summary>
    public class DbTablesType
    {
      public string Db_name;
      public string Table_name;
      /// <summary>
      /// Invoked with the loaded DataTable. The sorting column list is optional and stays null when
      /// not given, so code that reads it needs a null check.
      /// </summary>
      public Action<DataTable> Save_table_function;
      public List<string> Column_name_for_sorting;

      public DbTablesType(string db_name, string table_name, Action<DataTable> save_table_function, List<string> column_name_for_sorting = null)
      {
        Db_name = db_name;
        Table_name = table_name;
        Save_table_function = save_table_function;
        Column_name_for_sorting = column_name_for_sorting;
      }
    }
    /// <summary>
    /// Describes a remote file by its path, a timestamp and its size in bytes as a long.
    /// </summary>
    public class FtpFileInfoType
    {
      public string Path;
      public DateTime Date_time;
      public long Size;

      public FtpFileInfoType(string path, DateTime date_time, long size)
      {
        Path = path;
        Date_time = date_time;
        Size = size;
      }
    }
    /// <summary>
    /// Mail settings for a feedback kind.
    /// </summary>
    public class MailConfigurationType
    {
      public string Application_type;
      public MailFeedbackType Feedback_type;
      public string Source_mail;
      public string Password;
      public int Port;
      public List<string> Mail_adresses;
      public string Smtp;
      public double Max_size;
      /// <summary>
      /// Sets every field except Smtp, which stays null. Feedback_type starts as None, and
      /// Mail_adresses starts as an empty list, not null.
      /// </summary>
      public MailConfigurationType()
      {
        Application_type = string.Empty;
        Feedback_type = MailFeedbackType.None;
        Source_mail = string.Empty;
        Password = string.Empty;
        Port = 0;
        Mail_adresses = new List<string>();
        Max_size = 0;
      }
    }

    public enum MailFeedbackType { None, Comments, Bug_report, Questions }

    /// <summary>
    /// Ten column names, in this order, for the test types table; the text matches the
    /// SQL_SERVER_TEST_TYPE_TABLE_COLUMN_ constants of the same names. The names are held without
    /// square brackets.
    /// </summary>
    public static class SqlServerRobotestTestTypeTableColumnNames
    {
      public static List<string> Column_names = new List<string>()
      {
        "Test ID",
        "Test Name",
        "Robot Type",
        "Robot Configuration",
        "Required Loops",
        "Required Time",
        "Software Release ID",
        "Software Test ID",
        "Mainboard ID",
        "API version ID",
      };
    }
    /// <summary>
    /// Twenty-six unbracketed column names for the test commands table, in the same order and text
    /// as the SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_ constants. Adding a column means adding it
    /// both here and among the constants.
    /// </summary>
    public static class SqlServerTestCommandsTableColumnNames
    {
      public static List<string> Column_names = new List<string>()
      {
        "Test Id",
        "Command Id",
        "Loop Id",
        "Command Function Id",
        "Command Name",
        "API Message ID",
        "Api Message Type",
        "Sub Api Message Type",
        "Wait For Result",
        "Parameters",
        "User Message",
        "Image Path",
        "Pass Next Command",
        "Fail Next Command",
        "Pass User Message",
        "Fail User Message",
        "Pass Image Path",
        "Fail Image Path",
        "Ok Button Text",
        "Cancel Button Text",
        "Internal Command ID",
        "Internal Test ID",
        "Max Communication Retry",
        "Delay",
        "Is Cancel Button Stop Test",
        "Device Id",
      };
    }
    /// <summary>
    /// Fifteen column names for the test results table. These are already wrapped in square
    /// brackets, unlike the two lists above, and match the SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_
    /// constants in order and text.
    /// </summary>
    public static class SqlServerTestResultsTableColumnNames
    {
      public static List<string> Column_names = new List<string>()
      {
        "[Test Id]",
        "[Command Id]",
        "[Result Index]",
        "[Loop Id]",
        "[Result Name]",
        "[Min Expected Value]",
        "[Max Expected Value]",
        "[Analize Function]",
        "[Sampling Time]",
        "[Sampling Number]",
        "[Sampling Delay]",
        "[Sampling Timeout]",
        "[Required Value Min]",
        "[Required Value Max]",
        "[Expected Values]",
      };
    }
    /// <summary>
    /// Six bracketed column names for the test devices table, matching the
    /// SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_ constants.
    /// </summary>
    public static class SqlServerTestDevicesTableColumnNames
    {
      public static List<string> Column_names = new List<string>()
      {
        "[Test Id]",
        "[Device Id]",
        "[Device Type]",
        "[Robot Type]",
        "[Device Name]",
        "[Default Com]",
      };
    }

    /// <summary>
    /// One test definition: its identity and the robot and software it targets, flags for where it
    /// is shown, its run requirements, and its commands, result tree and devices.
    /// </summary>
    public class TestType
    {
      public int Test_id;
      public string Test_name;
      public int Robot_type;
      public List<int> Robot_configuration;
      public int Software_release_id;
      public int Software_test_id;
      public int Mainboard_id;
      public int Api_version_id;
      public string Button_text;
      public string Button_image_path;
      public bool Show_in_tests;
      public bool Show_in_calibrations;
      public bool Show_in_bit_test;
      public bool Show_in_bit_calibration;
      public string Test_image_path;
      public string Test_message;
      public bool Show_on_debug_mode;
      public bool Show_on_beta_version;
      public bool Show_on_release_version;
      public bool Show_on_dev_version;
      public int Required_loops;
      public TimeSpan Required_time;

      public TestState Test_state;
      public TestCommandType Current_command;
      public List<TestCommandType> Test_commands;
      public List<TestTreeType> Test_tree;
      public List<TestDeviceType> Devices;

      public TestType()
      {
        // A fresh command object that is not an element of Test_commands. Until code assigns a
        // real command, Current_command reads as the defaults: Loop_id 1, Sub_test, Init state.
        Current_command = new TestCommandType();

        Test_id = 0;
        Test_name = string.Empty;
        Robot_type = 0;
        // Left null rather than an empty list, so iterating it needs a null check first.
        Robot_configuration = null;

        Software_release_id = 0;
        Software_test_id = 0;

        Mainboard_id = 0;
        Api_version_id = 0;

        Button_text = string.Empty;
        Button_image_path = string.Empty;

        Show_in_tests = false;
        Show_in_calibrations = false;
        Show_in_bit_test = false;
        Show_in_bit_calibration = false;

        Show_on_debug_mode = false;
        Show_on_beta_version = false;
        Show_on_release_version = false;
        Show_on_dev_version = false;

        Test_image_path = string.Empty;
        Test_message = string.Empty;

        Required_loops = 0;
        Required_time = TimeSpan.Zero;
        // Test_commands, Test_tree and Devices all start as empty lists, so adding to them needs
        // no null check.
        Test_commands = new List<TestCommandType>();

        Test_state = TestState.Unknown;

        Test_tree = new List<TestTreeType>();

        Devices = new List<TestDeviceType>();
      }
    }

    /// <summary>
    /// Values 0 to 5 in declaration order. Sub_test is 0, and a new TestCommandType also sets it
    /// explicitly as its default.
    /// </summary>
    public enum CommandFunctions
    {
      Sub_test,
      User_message,
      User_question,
      Api,
      Save_configuration_parameter,
      Read_configuration_parameter,
    };
    /// <summary>
    /// One step of a test: what to run (a sub test, a dialog, an API message or a configuration
    /// read or write), the device to use, where to go on pass and on fail, the dialogs to show, and
    /// the results to collect.
    /// </summary>
    public class TestCommandType
    {
      public int Test_id;
      public int Command_id;
      public int Loop_id;
      public CommandFunctions Command_function;
      public string Command_name;

      public int Device_id;
      public int Api_message_id;
      public int Api_message_type;
      public byte Sub_api_message_type;
      public bool Wait_for_result;

      public int Internal_test_id;
      public int Internal_command_id;

      public string Parameters;
      public string User_message;
      public string Image_path;

      /// <summary>
      /// Pass_next_command is an int while Fail_next_command is a string, so the two branches
      /// cannot be read the same way.
      /// </summary>
      public int Pass_next_command;
      public string Fail_next_command;

      public string Pass_user_message;
      public string Pass_Image_Path;

      public string Fail_user_message;
      public string Fail_Image_Path;

      public DialogsUserButton Ok_button_text;
      public DialogsUserButton Cancel_button_text;

      public int Max_communication_retry;
      public int Delay;
      public bool Is_cancel_button_stop_test;
      public List<TestResultType> Test_Results;

      public TestState Internal_test_result;
      public TestState Command_state;
      public TestDeviceType Device_type;
      /// <summary>
      /// Typed as Object, so a reader must cast it to the type that code stored there.
      /// </summary>
      public Object Command_View;

      public TestCommandType()
      {
        Test_id = 0;
        Command_id = 0;
        // Loop_id starts at 1 and Max_communication_retry at 1, not 0. A command built with the
        // defaults belongs to the first loop and allows one communication attempt.
        Loop_id = 1;
        Command_function = CommandFunctions.Sub_test;
        Command_name = string.Empty;

        Device_id = 0;
        Api_message_id = 0;
        Api_message_type = 0;
        Sub_api_message_type = 0x00;
        Wait_for_result = false;
        Internal_command_id = 0;
        Internal_test_id = 0;

        Parameters = string.Empty;
        User_message = string.Empty;
        Image_path = string.Empty;

        Pass_next_command = 0;
        Fail_next_command = string.Empty;
        Pass_user_message = string.Empty;
        Pass_Image_Path = string.Empty;
        Fail_user_message = string.Empty;
        Fail_Image_Path = string.Empty;
        Ok_button_text = DialogsUserButton.None;
        Cancel_button_text = DialogsUserButton.None;
        Max_communication_retry = 1;
        Delay = 0;
        Is_cancel_button_stop_test = false;

        Test_Results = new List<TestResultType>();
        // Each command gets its own TestDeviceType (Robot, RobotType.None), not a shared one, so
        // changing one command's device does not affect another.
        Device_type = new TestDeviceType();

        // Both states start at Init, where TestType itself starts at Unknown.
        Internal_test_result = TestState.Init;
        Command_state = TestState.Init;
      }
    }

    /// <summary>
    /// Three small enums; each first member (Numeric, Recived_value, Get_value) is value 0, the
    /// default for an unset field of that type.
    /// </summary>
    public enum ResultType { Numeric, String, Object, Test_result, Selected_button }
    public enum ResultAnalizeFunction { Recived_value, Min_value, Max_value, Avg_value, Delta, Added_value };
    public enum TestRestAnalizeFunctions { Get_value, Get_Min_value, Get_Max_value };

    /// <summary>
    /// One expected result of a command, with its thresholds, sampling settings and the measured
    /// value.
    /// </summary>
    public class TestResultType
    {
      public int Test_id;
      public int Command_id;
      public string Result_name;
      public int Loop_id;
      public int Result_index;

      /// <summary>
      /// Null means the bound is not set, which differs from a bound of 0. A reader has to check
      /// HasValue before comparing a value against it.
      /// </summary>
      public double? Min_expected_value;
      public double? Max_expected_value;

      public List<int> Expected_values;

      /// <summary>
      /// Integer bounds that can also be unset, separate from the double expected values above.
      /// </summary>
      public int? Required_value_min;
      public int? Required_value_max;

      public ResultAnalizeFunction Analize_function;

      public int Sampling_time;
      public int Sampling_number;
      public int Sampling_delay;
      /// <summary>
      /// Null means no sampling timeout is set, unlike the other sampling fields, which default to
      /// 0.
      /// </summary>
      public int? Sampling_timeout;

      /// <summary>
      /// Null until a value is measured. Typed as Object, so the reader casts to whatever type was
      /// stored.
      /// </summary>
      public Object Result_values;

      public TestState Result_state;
      public TestResultFunctions Result_function;

      public TestResultType()
      {
        Test_id = 0;
        Command_id = 0;
        Result_name = string.Empty;
        Result_index = 0;
        Loop_id = 1;

        Min_expected_value = null;
        Max_expected_value = null;
        Expected_values = new List<int>();

        Result_values = null;

        Analize_function = ResultAnalizeFunction.Recived_value;

        Sampling_time = 0;
        Sampling_number = 0;
        Sampling_delay = 0;
        Sampling_timeout = null;

        Required_value_min = null;
        Required_value_max = null;

        Result_state = TestState.Init;

        Result_function = TestResultFunctions.Between_Thresholds;
      }
    }

    /// <summary>
    /// No_connection is 0, the default for an unset field.
    /// </summary>
    public enum ConnectionType { No_connection, Serial_port, Ble, Http_client }
    public enum DeviceType { Robot, Ate, Docking_station, Mulitimeter, Gsm, main_controller, dual_robot }

    /// <summary>
    /// Values 0 to 4 line up with RobotType (None, RS, RC, RX, RK). From 5 on they differ:
    /// AllDevices 5 is Ate, while RobotType 5 is RMP_robot, so casting between the two enums is
    /// only meaningful below 5.
    /// </summary>
    public enum AllDevices { None, RS_robot, RC_robot, RX_robot, Rk_Robot, Ate, Docking_station, Mulitimeter, Gsm }

    /// <summary>
    /// Links a device id within a test to its kind, robot type, name and default port name.
    /// </summary>
    public class TestDeviceType
    {
      public int Test_id;
      public int Device_id;
      public DeviceType Device_type;
      public RobotType Robot_type;
      public string Device_name;
      public string Default_com;

      public TestDeviceType()
      {
        Test_id = 0;
        Device_id = 0;
        Device_type = DeviceType.Robot;
        Robot_type = RobotType.None;
        Device_name = string.Empty;
        Default_com = string.Empty;
      }
    }
    /// <summary>
    /// None is 0, the value a new TestCommandType gives both of its button fields.
    /// </summary>
    public enum DialogsUserButton { None, Ok, Cancel, Yes, No, Skip, Retry, Continue, Reselect }

    /// <summary>
    /// A flat row for one result of one command of one test: ids, names, the value as text, and
    /// optional min and max text, which stay null when not passed.
    /// </summary>
    public class TestTreeType
    {
      public string Test_Name;
      public string Command_Name;
      public string Result_Name;
      public string Result_value;
      public string Result_min_value;
      public string Result_max_value;
      public int Test_id;
      public int Command_id;
      public int Result_index;
      public TestState Result_status;

      public TestTreeType(int test_id, int command_id, int result_index, TestState result_status, string test_name,
        string command_name, string result_name, string result_value, string result_min_value = null, string result_max_value = null)
      {
        Test_id = test_id;
        Command_id = command_id;
        Result_index = result_index;
        Result_status = result_status;
        Test_Name = test_name;
        Command_Name = command_name;
        Result_Name = result_name;
        Result_value = result_value;
        Result_min_value = result_min_value;
        Result_max_value = result_max_value;
      }
    }

    /// <summary>
    /// Dictionary keyed by a pair. Tuple compares its items with their default equality, so two
    /// Tuple.Create(1, "a") calls find the same entry. Item types without value equality, such as
    /// TranslationRowType, still match only by reference.
    /// </summary>
    public class TwoKeyDictionary<TKey1, TKey2, TValue> : Dictionary<Tuple<TKey1, TKey2>, TValue>
    {
      /// <summary>
      /// Get throws KeyNotFoundException for an absent pair, as Dictionary's indexer does; set adds
      /// a new pair or overwrites an existing one.
      /// </summary>
      public TValue this[TKey1 key1, TKey2 key2]
      {
        get
        {
          return base[Tuple.Create(key1, key2)];
        }
        set
        {
          base[Tuple.Create(key1, key2)] = value;
        }
      }
      /// <summary>
      /// Throws ArgumentException if the pair is already present, where the two-key setter above
      /// would overwrite.
      /// </summary>
      public void Add(TKey1 key1, TKey2 key2, TValue value)
      {
        base.Add(Tuple.Create(key1, key2), value);
      }
      /// <summary>
      /// Overloads, and does not replace, the base ContainsKey(Tuple), so both forms can be called.
      /// </summary>
      public bool ContainsKey(TKey1 key1, TKey2 key2)
      {
        return base.ContainsKey(Tuple.Create(key1, key2));
      }
    }

    /// <summary>
    /// One robot operation record held as auto-properties, with no constructor. Strings start null,
    /// numbers 0, bools false, and DateTime values DateTime.MinValue. Property types vary (Int16,
    /// int, Int64, decimal, double, string, bool, DateTime), so a value copied in must fit its
    /// property. An Int16 property, for example, holds at most 32767.
    /// </summary>
    public class HistoryDataType
    {
      /// <summary>
      /// Operation_Id (long) and OperationID (string) are separate properties; setting one does not
      /// change the other.
      /// </summary>
      public long Operation_Id { get; set; }
      public string OperationID { get; set; }
      public DateTime Operation_Date { get; set; }
      public string Robot_Serial_Number { get; set; }
      public Int16 product_family_id { get; set; }
      public int model_id { get; set; }
      public string Software_Version { get; set; }
      public Int16 mainboard_version_id { get; set; }
      public string Near_Wire_Enable_Zone_Main { get; set; }
      public string Near_Wire_Enable_Zone_A { get; set; }
      public string Near_Wire_Enable_Zone_B { get; set; }
      public string Operation_Start_Automatic { get; set; }
      public string Scan_In_Motion_Enable { get; set; }
      public Boolean Subzone_Passage_Enter_Detect_Enable { get; set; }
      public int Operation_Halt_Reason_ID { get; set; }
      public DateTime Charge_Stage_1_Start_Time { get; set; }
      public DateTime Charge_Stage_2_Start_Time { get; set; }
      public DateTime Charge_Stage_3_Start_Time { get; set; }
      public decimal Charge_Battery_Volt_Max { get; set; }
      public DateTime Operation_Start_Time { get; set; }
      public DateTime Base_Search_Start_Time { get; set; }
      public int Battery_Cell_Volt_Imbalance { get; set; }
      public DateTime Operation_Stop_Time { get; set; }
      public Int16 Operation_Eco_Mode_Stop_Time { get; set; }
      public int Operation_GoTo_Base_Reason_ID { get; set; }
      public int Operation_Stop_Reason_ID { get; set; }
      public Int16 Base_Depart_Disable_Reason_ID { get; set; }
      public int Email_ID { get; set; }
      public Int16 Email_Retry_Number { get; set; }
      public Int16 Operation_Cycle_Index { get; set; }
      public string Time { get; set; }
      public Int16 Operation_Zone_ID { get; set; }
      public decimal Charge_Stage_1_Battery_Capacity_End { get; set; }
      public decimal Charge_Stage_2_Battery_Capacity_End { get; set; }
      public Int16 Charge_Ambience_Temperature { get; set; }
      public decimal Base_Signal_Detect_Time { get; set; }
      public string Base_Signal_Detect_Type { get; set; }
      public int Battery_Capacity_Reset_Charge_Cycle { get; set; }
      public decimal Battery_Cell_1_Volt_Operation_GoTo_Base { get; set; }
      public decimal Battery_Cell_1_2_Volt_Operation_GoTo_Base { get; set; }
      public decimal Battery_Cell_1_3_Volt_Operation_GoTo_Base { get; set; }
      public decimal Battery_Cell_1_4_Volt_Operation_GoTo_Base { get; set; }
      public decimal Battery_Cell_1_5_Volt_Operation_GoTo_Base { get; set; }
      public decimal Battery_Cell_1_6_Volt_Operation_GoTo_Base { get; set; }
      public decimal Battery_Cell_1_7_Volt_Operation_GoTo_Base { get; set; }
      public decimal Battery_Cell_1_8_Volt_Operation_GoTo_Base { get; set; }
      public int Battery_Cell_Volt_Operation_GoTo_Base_Flag { get; set; }
      public Int16 Scan_Fwd_Time { get; set; }
      public decimal Scan_Fwd_Time_Format { get; set; }
      public decimal Scan_Bwd_Time { get; set; }
      public decimal Scan_Turn_Time { get; set; }
      public int Scan_Fwd_Movement_Count { get; set; }
      public int Scan_Bwd_Movement_Count { get; set; }
      public int Scan_Turn_Movement_Count { get; set; }
      public Int16 GoTo_Base_Follow_Wire_Time { get; set; }
      public decimal GoTo_Base_Follow_Wire_Time_Format { get; set; }
      public Int16 Scan_Time { get; set; }
      public decimal Scan_Time_Format { get; set; }
      public Int16 Drive_Overcurrent_Events { get; set; }
      public Int16 Drive_Overheat_Events { get; set; }
      public Int16 Mow_Overcurrent_Events { get; set; }
      public Int16 Mow_Overheat_Events { get; set; }
      public Int16 Front_Wheel_Dropoff_Events { get; set; }
      public Int16 Front_Wheel_Slippage_Events { get; set; }
      public Int16 No_Wire_Signal_Events { get; set; }
      public Int16 Battery_Temperature { get; set; }
      public Int16 Mow_Left_Temperature { get; set; }
      public Int16 Mow_Right_Temperature { get; set; }
      public int Mow_Left_Current { get; set; }
      public int Mow_Right_Current { get; set; }
      public int Mow_Left_Speed { get; set; }
      public int Mow_Right_Speed { get; set; }
      public Int16 Drive_Left_Current { get; set; }
      public Int16 Drive_Right_Current { get; set; }
      public int Bumper_Front_Events { get; set; }
      public Int16 Bumper_Left { get; set; }
      public Int16 Bumper_Right { get; set; }
      public Int16 Front_Wheel_Dropoff { get; set; }
      public Int16 Handle_Average { get; set; }
      public Int16 Tilt_Vertical_Angle { get; set; }
      public Int16 Tilt_Horizontal_Angle { get; set; }
      public int Wire_Left_In { get; set; }
      public int Wire_Right_In { get; set; }
      public int Wire_Left_Out { get; set; }
      public int Wire_Right_Out { get; set; }
      public int Edge_Distance { get; set; }
      public decimal Operation_Battery_Capacity_Drawn { get; set; }
      public Int64 Battery_Capacity_Reset_Reason_ID { get; set; }
      public decimal Operation_Battery_Capacity_Start { get; set; }
      public decimal Operation_Battery_Capacity_Stop { get; set; }
      public Int16 Active_Zone_ID { get; set; }
      public Int16 Area_Zone_Main_ID { get; set; }
      public Int16 Area_Zone_A_ID { get; set; }
      public Int16 Area_Zone_B_ID { get; set; }
      public Int16 Area_Subzone_1_ID { get; set; }
      public Int16 Area_Subzone_2_ID { get; set; }
      public Int16 Area_Subzone_3_ID { get; set; }
      public Int16 Area_Subzone_4_ID { get; set; }
      public string Program_Disable_Reason_Binary { get; set; }
      public string Program_During_Inactive_Time { get; set; }
      public Int16 Mow_Cycle_Time_Interval_Zone_Main_ID { get; set; }
      public Int16 Mow_Cycle_Time_Interval_Zone_A_ID { get; set; }
      public Int16 Mow_Cycle_Time_Interval_Zone_B_ID { get; set; }
      public decimal Mow_Time_Zone_Main { get; set; }
      public decimal Mow_Time_Zone_A { get; set; }
      public decimal Mow_Time_Zone_B { get; set; }
      public decimal Mow_Time_Subzone_1 { get; set; }
      public decimal Mow_Time_Subzone_2 { get; set; }
      public decimal Mow_Time_Subzone_3 { get; set; }
      public decimal Mow_Time_Subzone_4 { get; set; }
      public decimal Mow_Cycle_Time_Zone_Main { get; set; }
      public decimal Mow_Cycle_Time_Zone_A { get; set; }
      public decimal Mow_Cycle_Time_Zone_B { get; set; }
      public string Mow_Time_Complete_Zone_Main_And_Subzones { get; set; }
      public string Mow_Time_Complete_Zone_Main { get; set; }
      public string Mow_Time_Complete_Zone_A { get; set; }
      public string Mow_Time_Complete_Zone_B { get; set; }
      public string Mow_Time_Complete_Subzone_1 { get; set; }
      public string Mow_Time_Complete_Subzone_2 { get; set; }
      public string Mow_Time_Complete_Subzone_3 { get; set; }
      public string Mow_Time_Complete_Subzone_4 { get; set; }
      public string Mow_Cycle_Time_Complete_Zone_Main { get; set; }
      public string Mow_Cycle_Time_Complete_Zone_A { get; set; }
      public string Mow_Cycle_Time_Complete_Zone_B { get; set; }
      public string Mow_Cycle_Complete_Zone_Main { get; set; }
      public string Mow_Cycle_Complete_Zone_A { get; set; }
      public string Mow_Cycle_Complete_Zone_B { get; set; }
      public string Base_Enable_Zone_Active { get; set; }
      public string Base_Enable_Zone_Main { get; set; }
      public string Base_Enable_Zone_A { get; set; }
      public string Base_Enable_Zone_B { get; set; }
      public string Edge_Enable_Zone_Main { get; set; }
      public string Edge_Enable_Zone_A { get; set; }
      public string Edge_Enable_Zone_B { get; set; }
      public string Program_Inactive_Days_Binary { get; set; }
      public string Program_Inactive_Hours_1_Enable { get; set; }
      public DateTime Program_Inactive_Hours_1_From { get; set; }
      public DateTime Program_Inactive_Hours_1_To { get; set; }
      public string Program_Inactive_Hours_2_Enable { get; set; }
      public DateTime Program_Inactive_Hours_2_From { get; set; }
      public DateTime Program_Inactive_Hours_2_To { get; set; }
      public Int16 Program_Intensity_Zone_Main { get; set; }
      public Int16 Program_Intensity_Zone_A { get; set; }
      public Int16 Program_Intensity_Zone_B { get; set; }
      public Int16 Program_Intensity_Subzone_1 { get; set; }
      public Int16 Program_Intensity_Subzone_2 { get; set; }
      public Int16 Program_Intensity_Subzone_3 { get; set; }
      public Int16 Program_Intensity_Subzone_4 { get; set; }
      public string Child_Lock_Enable { get; set; }
      public string Anti_Theft_Enable { get; set; }
      public string Eco_Mode_Enable { get; set; }
      public int Mow_RPM_Normal_Mode { get; set; }
      public int Mow_RPM_Eco_Mode { get; set; }
      public Int16 Humidity_Operation_Stop { get; set; }
      public Int16 Humidity_Base_Depart_Disable { get; set; }
      public Int16 Humidity { get; set; }
      public Int16 Edge_Near_Wire_Track_Max { get; set; }
      public int Edge_Near_Wire_Track { get; set; }
      public Int16 Edge_Follow_Near_Wire_Amplitude { get; set; }
      public decimal Robot_Work_Time_Total { get; set; }
      public decimal Entry_Point_Distance_Subzone_1 { get; set; }
      public decimal Entry_Point_Distance_Subzone_2 { get; set; }
      public decimal Entry_Point_Distance_Subzone_3 { get; set; }
      public decimal Entry_Point_Distance_Subzone_4 { get; set; }
      public decimal Charge_Stage_1_Cell_Volt_Min { get; set; }
      public decimal Charge_Stage_3_Cell_Volt_Min { get; set; }
      public Int16 Charge_Cell_Number_Volt_Min { get; set; }
      public string Operation_Start_From_Base { get; set; }
      public int Miscellaneous_1 { get; set; }
      public int Miscellaneous_2 { get; set; }
      public int Operation_Status_Id { get; set; }
      public string Robot_Operation_Data_Analyzer_Version { get; set; }
      public string Comments { get; set; }
      public int Qc_Defect_Number { get; set; }
      public int Battery_Low_Current_Calibration { get; set; }
      public int Battery_High_Current_Calibration { get; set; }
      public int Scan_Leg_Total { get; set; }
      public int Scan_In_Motion_Leg { get; set; }
      public int Scan_In_Motion_Leg_Fail { get; set; }
      public string Turn_In_Motion_Enable { get; set; }
      public int Wire_Linear_Amplitude_Max_Learn { get; set; }
      public int Scan_In_Motion_Tangent_Distance { get; set; }
      public int Wire_Linear_Amplitude_Max_User { get; set; }
      public decimal Battery_Cell_1_Volt_Operation_Stop { get; set; }
      public decimal Battery_Cell_2_Volt_Operation_Stop { get; set; }
      public decimal Battery_Cell_3_Volt_Operation_Stop { get; set; }
      public decimal Battery_Cell_4_Volt_Operation_Stop { get; set; }
      public decimal Battery_Cell_5_Volt_Operation_Stop { get; set; }
      public decimal Battery_Cell_6_Volt_Operation_Stop { get; set; }
      public decimal Battery_Cell_7_Volt_Operation_Stop { get; set; }
      public decimal Battery_Cell_8_Volt_Operation_Stop { get; set; }
      public decimal Battery_Cell_1_Volt_Operation_Start { get; set; }
      public decimal Battery_Cell_2_Volt_Operation_Start { get; set; }
      public decimal Battery_Cell_3_Volt_Operation_Start { get; set; }
      public decimal Battery_Cell_4_Volt_Operation_Start { get; set; }
      public decimal Battery_Cell_5_Volt_Operation_Start { get; set; }
      public decimal Battery_Cell_6_Volt_Operation_Start { get; set; }
      public decimal Battery_Cell_7_Volt_Operation_Start { get; set; }
      public decimal Battery_Cell_8_Volt_Operation_Start { get; set; }
      public Int64 Battery_Cycle_Number { get; set; }
      public int Charge_Problem_Reason_ID { get; set; }
      public DateTime Charge_Battery_Cell_Volt_Balance_Time { get; set; }
      public string GSM_Sim_Card_ID { get; set; }
      public string Sim_Type { get; set; }
      public int Drive_Overcurrent_Motor_Speed_Events { get; set; }
      public Int16 Edge_Quarter { get; set; }
      public string Base_Depart_Disable_Reasons_Binary { get; set; }
      public Int16 Charge_Force_Battery_Full_Reason_ID { get; set; }
      public int Scan_In_Motion_Leg_Wire_Out { get; set; }
      public decimal Edge_Time { get; set; }
      public Int64 Edge_Mow_Time { get; set; }
      public decimal Program_Mow_Time_Required { get; set; }
      public decimal Program_Mow_Time_Required_Zone_Main { get; set; }
      public decimal Program_Mow_Time_Required_Zone_A { get; set; }
      public decimal Program_Mow_Time_Required_Zone_B { get; set; }
      public decimal Program_Mow_Time_Required_Sub_Zone_1 { get; set; }
      public decimal Program_Mow_Time_Required_Sub_Zone_2 { get; set; }
      public decimal Program_Mow_Time_Required_Sub_Zone_3 { get; set; }
      public decimal Program_Mow_Time_Required_Sub_Zone_4 { get; set; }
      public string Perimeter_Island_Enable { get; set; }
      public string Humidity_Enable { get; set; }
      public string Humidity_Sensitivity { get; set; }
      public string Humidity_Sensitivity_Desc { get; set; }
      public int Anti_Theft_Password { get; set; }
      public Int16 Perimeter_Board_Version { get; set; }
      public Int16 Edge_Near_Wire_Track_Max_Zone_Main { get; set; }
      public Int16 Edge_Near_Wire_Track_Max_Zone_A { get; set; }
      public Int16 Edge_Near_Wire_Track_Max_Zone_B { get; set; }
      public Int16 Edge_Near_Wire_Track_Max_Sub_Zone_1 { get; set; }
      public Int16 Edge_Near_Wire_Track_Max_Sub_Zone_2 { get; set; }
      public Int16 Edge_Near_Wire_Track_Max_Sub_Zone_3 { get; set; }
      public Int16 Edge_Near_Wire_Track_Max_Sub_Zone_4 { get; set; }
      public string Mobile_Device_App_In_Use { get; set; }
      public decimal Edge_GoTo_Entry_Point_Time { get; set; }
      public DateTime Operation_Mow_Start_Time { get; set; }
      public decimal Operation_Halt_Time { get; set; }
      public string Operation_Stop_State_Binary { get; set; }
      public decimal Charge_Stage_1_Battery_Capacity_Start { get; set; }
      public DateTime Battery_Base_Depart_Enable_Time { get; set; }
      public int Edge_Distance_Accumulate { get; set; }
      public Int16 Base_Signal_Valid { get; set; }
      public Int16 Edge_Follow_Near_Wire_Base_Signal_Detect_Count { get; set; }
      public string Edge_Follow_Near_Wire_End_Reason_Binary { get; set; }
      public string Edge_End_Reason_Binary { get; set; }
      public string Program_Turbo_Mow_Enable { get; set; }
      public bool Wire_Out_Event { get; set; }
      /// <summary>
      /// Ten parallel slots of stop events. Slot n is spread across Number_n_ID, Count_n, Date_n,
      /// Time_n, Type_n_ID and Zone_n_ID, so the same n has to be used in all six groups.
      /// </summary>
      public int Operation_Stop_Event_Number_1_ID { get; set; }
      public int Operation_Stop_Event_Number_2_ID { get; set; }
      public int Operation_Stop_Event_Number_3_ID { get; set; }
      public int Operation_Stop_Event_Number_4_ID { get; set; }
      public int Operation_Stop_Event_Number_5_ID { get; set; }
      public int Operation_Stop_Event_Number_6_ID { get; set; }
      public int Operation_Stop_Event_Number_7_ID { get; set; }
      public int Operation_Stop_Event_Number_8_ID { get; set; }
      public int Operation_Stop_Event_Number_9_ID { get; set; }
      public int Operation_Stop_Event_Number_10_ID { get; set; }
      public Int16 Operation_Stop_Event_Count_1 { get; set; }
      public Int16 Operation_Stop_Event_Count_2 { get; set; }
      public Int16 Operation_Stop_Event_Count_3 { get; set; }
      public Int16 Operation_Stop_Event_Count_4 { get; set; }
      public Int16 Operation_Stop_Event_Count_5 { get; set; }
      public Int16 Operation_Stop_Event_Count_6 { get; set; }
      public Int16 Operation_Stop_Event_Count_7 { get; set; }
      public Int16 Operation_Stop_Event_Count_8 { get; set; }
      public Int16 Operation_Stop_Event_Count_9 { get; set; }
      public Int16 Operation_Stop_Event_Count_10 { get; set; }
      public DateTime Operation_Stop_Event_Date_1 { get; set; }
      public DateTime Operation_Stop_Event_Date_2 { get; set; }
      public DateTime Operation_Stop_Event_Date_3 { get; set; }
      public DateTime Operation_Stop_Event_Date_4 { get; set; }
      public DateTime Operation_Stop_Event_Date_5 { get; set; }
      public DateTime Operation_Stop_Event_Date_6 { get; set; }
      public DateTime Operation_Stop_Event_Date_7 { get; set; }
      public DateTime Operation_Stop_Event_Date_8 { get; set; }
      public DateTime Operation_Stop_Event_Date_9 { get; set; }
      public DateTime Operation_Stop_Event_Date_10 { get; set; }
      public DateTime Operation_Stop_Event_Time_1 { get; set; }
      public DateTime Operation_Stop_Event_Time_2 { get; set; }
      public DateTime Operation_Stop_Event_Time_3 { get; set; }
      public DateTime Operation_Stop_Event_Time_4 { get; set; }
      public DateTime Operation_Stop_Event_Time_5 { get; set; }
      public DateTime Operation_Stop_Event_Time_6 { get; set; }
      public DateTime Operation_Stop_Event_Time_7 { get; set; }
      public DateTime Operation_Stop_Event_Time_8 { get; set; }
      public DateTime Operation_Stop_Event_Time_9 { get; set; }
      public DateTime Operation_Stop_Event_Time_10 { get; set; }
      public Int16 Operation_Stop_Event_Type_1_ID { get; set; }
      public Int16 Operation_Stop_Event_Type_2_ID { get; set; }
      public Int16 Operation_Stop_Event_Type_3_ID { get; set; }
      public Int16 Operation_Stop_Event_Type_4_ID { get; set; }
      public Int16 Operation_Stop_Event_Type_5_ID { get; set; }
      public Int16 Operation_Stop_Event_Type_6_ID { get; set; }
      public Int16 Operation_Stop_Event_Type_7_ID { get; set; }
      public Int16 Operation_Stop_Event_Type_8_ID { get; set; }
      public Int16 Operation_Stop_Event_Type_9_ID { get; set; }
      public Int16 Operation_Stop_Event_Type_10_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_1_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_2_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_3_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_4_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_5_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_6_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_7_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_8_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_9_ID { get; set; }
      public Int16 Operation_Stop_Event_Zone_10_ID { get; set; }
      public Int64 Operation_Cycle_ID { get; set; }
      public Int16 Caller_ID { get; set; }
      public DateTime Email_Receive_Date { get; set; }
      public int Operation_duration { get; set; }
      public int Operation_duration_without_conditions { get; set; }
      public string B2B_Operation { get; set; }
      public string B2B_Auto_Operation { get; set; }
      public string Clean_Operation { get; set; }
      public Int64 Mowing_duration { get; set; }
      public Int64 Mowing_duration_without_Conditions { get; set; }
      public decimal Fast_charging_average_current { get; set; }
      public decimal Fast_charging_average_current_without_conditions { get; set; }
      public int Total_Lawn_Area { get; set; }
      public string Base_to_Stop_Operation { get; set; }
      public decimal Charged_capacity { get; set; }
      public decimal Charging_duration { get; set; }
      public decimal Charging_duration_without_conditions { get; set; }
      public decimal Fast_charging_capacity { get; set; }
      public decimal Fast_charging_capacity_without_conditions { get; set; }
      public int Fast_charging_duration { get; set; }
      public int Fast_charging_duration_without_conds { get; set; }
      public int Balancing_duration { get; set; }
      public int Balancing_duration_without_conditions { get; set; }
      /// <summary>
      /// Seven Adjacent_Cells_diff slots, against eight slots for each per-cell volt group above.
      /// </summary>
      public int Adjacent_Cells_diff_1 { get; set; }
      public int Adjacent_Cells_diff_2 { get; set; }
      public int Adjacent_Cells_diff_3 { get; set; }
      public int Adjacent_Cells_diff_4 { get; set; }
      public int Adjacent_Cells_diff_5 { get; set; }
      public int Adjacent_Cells_diff_6 { get; set; }
      public int Adjacent_Cells_diff_7 { get; set; }
      public DateTime Mow_Stop_time { get; set; }
      public int Mowing_duration_Temp { get; set; }
      public string AreaZoneTypeID { get; set; }
      public int ContinueStage { get; set; }
      public int Charge_Stage_2_1_Start_Time { get; set; }
      public decimal Charge_Stage_2_1_Start_Time_Format { get; set; }
      public int Charge_Stage_3_2_Start_Time { get; set; }
      public decimal Charge_Stage_3_2_Start_Time_Format { get; set; }
      public int DiffSearchingTime { get; set; }
      public int Searching_base_to_wire_duration { get; set; }
      public int OperationDurationWithoutCond { get; set; }
      public int Power_Supply_Voltage { get; set; }
      public int Power_Supply_Voltage_Max { get; set; }
      public DateTime Charge_Stage_1_Start_Date { get; set; }
      public string Operation_Stop_Reason { get; set; }
      public int Operation_Stop_Reason_Status { get; set; }
      public string Operation_Stop_Reason_Short_Msg { get; set; }
      public Int16 Stop_Alert { get; set; }
      public int Area_Zone_Main_meter_max { get; set; }
      public int Area_Zone_A_meter_max { get; set; }
      public int Area_Zone_B_meter_max { get; set; }
      public int Area_Zone_1_meter_max { get; set; }
      public int Area_Zone_2_meter_max { get; set; }
      public int Area_Zone_3_meter_max { get; set; }
      public int Area_Zone_4_meter_max { get; set; }
      public string Mow_Cycle_Time_Interval_Zone_Main { get; set; }
      public string Mow_Cycle_Time_Interval_Zone_A { get; set; }
      public string Mow_Cycle_Time_Interval_Zone_B { get; set; }
      public double Required_Mowing_duration_Min { get; set; }
      public double Required_Mowing_duration_Max { get; set; }
      public double Fast_Charging_Average_Current_Min { get; set; }
      public double Fast_Charging_Average_Current_Max { get; set; }
      public double Average_operation_current_Min { get; set; }
      public double Average_operation_current_Max { get; set; }
      public double Required_max_Batetry_Capacity_Start_Min { get; set; }
      public double Required_max_Batetry_Capacity_Start_Max { get; set; }
      public string Base_Search_Stop_Reason { get; set; }
      public int High_RPM_duration { get; set; }
      public int Maintenance_ratio { get; set; }
      public int Operation_duration_with_Conds { get; set; }
      public decimal Charging_duration_with_Conds { get; set; }
      public int Balancing_duration_with_Conds { get; set; }
      public decimal Mowing_duration_without_Conditions_Format { get; set; }
      public decimal Average_operation_current { get; set; }
      public decimal Average_operation_current_without_conditions { get; set; }
      public double Mowing_duration_ratio { get; set; }
      public decimal Balancing_duration_Format { get; set; }
      public decimal Searching_base_laps { get; set; }
      public decimal Searching_base_laps_without_conditions { get; set; }
      public int Searching_base_duration { get; set; }
      public decimal Searching_base_duration_Format { get; set; }
      public int Smart_Mow_ratio { get; set; }
      public int Smart_Mow_1_sensor_ratio { get; set; }
      public int Smart_Mow_2_sensor_ratio { get; set; }
      public int Mowing_Efficiency { get; set; }
      public string Operation_Starting_Mode { get; set; }
      public int Max_cells_difference { get; set; }
      public decimal T_PART { get; set; }
      public string OperationMode { get; set; }
      public int OperationModeID { get; set; }
      public Boolean Edge_Near_Wire_Enable { get; set; }
      public Boolean Shelter_Enable { get; set; }
      public Boolean Edge_On_Off { get; set; }
      public int Mow_Left_Overcurrent_Events { get; set; }
      public int Mow_Right_Overcurrent_Events { get; set; }
      public int Drive_Left_Overcurrent_Events { get; set; }
      public int Drive_Right_Overcurrent_Events { get; set; }
      public int Mow_Left_Overheat_Events { get; set; }
      public int Mow_Right_Overheat_Events { get; set; }
      public Boolean Bumper_Rear_Enable { get; set; }
      public Int16 Wire_Active_Signal_Type_ID { get; set; }
      public Int16 GSM_Module_Type { get; set; }
      public Int16 GSM_RSSI_Level { get; set; }
      public int Tilt_Vertical_Angle_Absolute { get; set; }
      public int Tilt_Horizontal_Angle_Absolute { get; set; }
      public int MaxCellsColorFlag { get; set; }
      public int Balancing_duration_Old { get; set; }
      public decimal Robot_Work_Time_Total_Old { get; set; }
      public Int64 Operation_Id_Old { get; set; }
      public DateTime Operation_Start_Time_Old { get; set; }
      public int Holeflag { get; set; }
      public Int64 SortID { get; set; }
      public Int64 ChargeTimeSortID { get; set; }
      public string Scan_In_Motion_Enable_On_Count { get; set; }
      public string Robot_Serial_Number_last { get; set; }
      public string Last_SW_Ver_OperationID { get; set; }
    }
    /// <summary>
    /// A named API command with its result names and parameters; Sub_api_command lets commands nest
    /// into a tree.
    /// </summary>
    public class ApiMessageCommandType
    {
      public string Name;
      public int Api_message_id;
      public List<string> Result_Values;
      public List<ApiMessageParameterType> Parameters;
      /// <summary>
      /// Null, not an empty list, when no sub commands are given, so walking the tree needs a null
      /// check at each node.
      /// </summary>
      public List<ApiMessageCommandType> Sub_api_command;

      public ApiMessageCommandType(string name, int api_message_id, List<string> result_Values, List<ApiMessageParameterType> parameters,
        List<ApiMessageCommandType> sub_api_command = null)
      {
        Name = name;
        Api_message_id = api_message_id;
        Parameters = parameters;
        Result_Values = result_Values;
        Sub_api_command = sub_api_command;
      }
    }
    /// <summary>
    /// One parameter of an API command: its wire size, how its value is presented, optional named
    /// values, and optional default and bounds.
    /// </summary>
    public class ApiMessageParameterType
    {
      public string Name;
      public ParameterType Type;
      public ParameterOptions Parameter_value_type;
      public Dictionary<string, int> Values;
      public int? Default_value;
      public int? Min_value;
      /// <summary>
      /// Max is long? while Min is int?, so the upper bound can go past int.MaxValue, 2147483647.
      /// </summary>
      public long? Max_value;
      public int Calculated_value;
      public bool Save_only_changes;
      public bool extend_this_values;

      public ApiMessageParameterType(string name, ParameterType type, ParameterOptions parameter_value_type = ParameterOptions.Value,
      List<string> parameters_name = null, List<int> parameters_value = null, int? default_value = null,
      int? min_value = null, long? max_value = null)
      {
        Name = name;
        Type = type;
        Parameter_value_type = parameter_value_type;
        // Values is built only when both lists are given, pairing them by position: names
        // {"Off","On"} with values {0,1} give Off→0 and On→1. Extra values are ignored. A value
        // list shorter than the name list throws ArgumentOutOfRangeException, and a repeated name
        // throws ArgumentException from ToDictionary. With either list null, Values stays null.
        if (parameters_name != null && parameters_value != null)
          Values = parameters_name.Select((key, i) => new { key, value = parameters_value[i] }).ToDictionary(pair => pair.key, pair => pair.value);
        Default_value = default_value;
        Min_value = min_value;
        Max_value = max_value;
        Calculated_value = 0;
        // Save_only_changes starts true and extend_this_values false; the constructor has no
        // parameter for either.
        Save_only_changes = true;
        extend_this_values = false;
      }

      /// <summary>
      /// Nested enums, so outside this class they are written as
      /// ApiMessageParameterType.ParameterType and ApiMessageParameterType.ParameterOptions.
      /// </summary>
      public enum ParameterType { Byte, Short, Long }
      public enum ParameterOptions { Value, List, Bool, Bitmap, TimeSpan, Table }
    }
    /// <summary>
    /// One robot message text, identified by robot type, message kind and id. The defaults are
    /// None, User_message, 0 and an empty string.
    /// </summary>
    public class RobotUserMessageType
    {
      public RobotType Robot_type;
      public RobotMessageType Message_type;
      public int Message_id;
      public string Message;

      public RobotUserMessageType()
      {
        Robot_type = RobotType.None;
        Message_type = RobotMessageType.User_message;
        Message_id = 0;
        Message = string.Empty;
      }
    }
    /// <summary>
    /// A long value lets a setting hold values past the int range.
    /// </summary>
    public class UserSettingType
    {
      public int Param_index;
      public string Param_name;
      public long Param_value;

      public UserSettingType(int param_index, string param_name, long param_value)
      {
        Param_index = param_index;
        Param_name = param_name;
        Param_value = param_value;
      }
    }

    /// <summary>
    /// Six names, indexes 0 to 5, with "None" at 0. A reason number outside 0 to 5 indexed here
    /// throws IndexOutOfRangeException.
    /// </summary>
    public static readonly string[] Operation_stop_reason_type_name =
    {
      "None",
      "No Start",
      "Operation Stop",
      "Operation Halt",
      "Go To DS",
      "Charge Problem",
    };

    /// <summary>
    /// Seven names, one per Zones member in the same order, so Zone_name[(int)Zones.SEPARATED_B] is
    /// "Separated B". The count equals ZONE_ALL_ZONE_NUMBER, 3 + 4.
    /// </summary>
    public static readonly string[] Zone_name = {
      "Zone Main",
      "Separated A",
      "Separated B",
      "SubZone 1",
      "SubZone 2",
      "SubZone 3",
      "SubZone 4",
    };
    /// <summary>
    /// ZONE_MAIN is 0 and the rest follow 1 to 6, matching the indexes of Zone_name.
    /// </summary>
    public enum Zones
    {
      ZONE_MAIN = 0,
      SEPARATED_A,
      SEPARATED_B,
      ZONE_MAIN_SUBZONE_1,
      ZONE_MAIN_SUBZONE_2,
      ZONE_MAIN_SUBZONE_3,
      ZONE_MAIN_SUBZONE_4
    }

    /// <summary>
    /// Fourteen names: three DS markers at 0 to 2, ten Misc markers at 3 to 12, and "None" at 13.
    /// MARKER_NUMBER is 3 + 10 = 13, so "None" sits one past the last real marker.
    /// </summary>
    public static readonly string[] marker_name = {
      "DS Zone Main",
      "DS Zone A",
      "DS Zone B",
      "Misc 1",
      "Misc 2",
      "Misc 3",
      "Misc 4",
      "Misc 5",
      "Misc 6",
      "Misc 7",
      "Misc 8",
      "Misc 9",
      "Misc 10",
      "None",
    };

    /// <summary>
    /// 0x3c is 60 in decimal, held as a byte.
    /// </summary>
    public const byte COMMUNICATION_CONNECTOR_KEEP_ALIVE_TIME = 0x3c;

    /// <summary>
    /// A limit of 5; nothing in this class trims Last_used_com_ports to it.
    /// </summary>
    public const int MAX_PORTS_SETTING_TO_SAVE = 5;
    /// <summary>
    /// Three separated zones, counting the main zone as the first: ZONE_MAIN, SEPARATED_A and
    /// SEPARATED_B, Zones values 0 to 2. The four subzones follow as 3 to 6.
    /// </summary>
    public const int ZONE_SEPARATED_ZONE_NUMBER = 3;
    public const int ZONE_MAIN_SUBZONE_NUMBER = 4;
    /// <summary>
    /// 3 + 4 = 7, a compile-time constant. Changing either count changes it, but Zone_name and
    /// Zones have to be edited by hand to match.
    /// </summary>
    public const int ZONE_ALL_ZONE_NUMBER = ZONE_SEPARATED_ZONE_NUMBER + ZONE_MAIN_SUBZONE_NUMBER;

    /// <summary>
    /// Three DS markers plus ten Misc markers give MARKER_NUMBER 13, matching the layout of
    /// marker_name.
    /// </summary>
    public const int MARKER_DS_NUMBER = 3;
    public const int MARKER_MISC_NUMBER = 10;
    public const int MARKER_NUMBER = MARKER_DS_NUMBER + MARKER_MISC_NUMBER;

    /// <summary>
    /// 24 × 60 = 1440 minutes, held as a long.
    /// </summary>
    public const long TIME_MINUTE_IN_DAY = 24 * 60;

    /// <summary>
    /// Index 3 is the first index past the three separated zones (0 to 2). 0xff is 255, the largest
    /// byte value.
    /// </summary>
    public const int ACTIVE_ZONE_NOT_SET_INDEX = 3;
    public const int ACTIVE_ZONE_NOT_SET_VALUE = 0xff;

    /// <summary>
    /// 0xffff is 65535, the largest unsigned 16-bit value.
    /// </summary>
    public const int PRGORAM_MOW_DEPARTURE_TIME_NOT_SET = 0xffff;

    /// <summary>
    /// Dealer branding fields, all starting as empty strings rather than null.
    /// </summary>
    public class DealerInfoType
    {
      public string Logo_image_path;
      public string Company_name;
      public string State;

      public DealerInfoType()
      {
        Logo_image_path = string.Empty;
        Company_name = string.Empty;
        State = string.Empty;
      }
    }

    /// <summary>
    /// Describes one debug message kind for a robot type: its rows, parameters and the raw debug
    /// string.
    /// </summary>
    public class DebugInfoType
    {
      public class DebugParametersType
      {
        public bool Show_param;
        public string Name;
        public string Value;
        /// <summary>
        /// Starts false; nothing in this class sets it.
        /// </summary>
        public bool Is_duplicated;

        public DebugParametersType()
        {
          Show_param = false;
          Name = string.Empty;
          Value = string.Empty;
          Is_duplicated = false;
        }
      }

      public RobotType Robot_type;
      public int Debug_id;
      public string Debug_name;
      public List<DebugParametersType> Debug_data;
      public string Row_prefix;
      public int Debug_row_number;
      public int Debug_row_param_count;
      public string Debug_string;
      public string Debug_gruop_name;

      /// <summary>
      /// Time_stamp is a string here, while DebugSaveType.RowType keeps a DateTime, so moving data
      /// between them requires a parse or a format.
      /// </summary>
      public string Time_stamp;
      public int Debug_row_count;


      public DebugInfoType()
      {
        Robot_type = RobotType.None;
        Debug_id = 0;
        Debug_name = string.Empty;
        Debug_data = new List<DebugParametersType>();
        Row_prefix = string.Empty;
        Debug_row_number = 0;
        Debug_row_param_count = 0;
        Debug_string = string.Empty;
        Debug_gruop_name = string.Empty;
        Time_stamp = string.Empty;
        Debug_row_count = 0;
      }
    }

    /// <summary>
    /// One named sample for a graph, pairing a timestamp with a double value.
    /// </summary>
    public class DebugGraphParameterType
    {
      public class GraphValueType
      {
        public DateTime Timestamp { get; set; }
        public double Value { get; set; }

        public GraphValueType(DateTime timestamp, double value)
        {
          Timestamp = timestamp;
          Value = value;
        }
      }

      public string Parameter_name;
      public GraphValueType Graph_Value;

      public DebugGraphParameterType(string parameter_name, GraphValueType graph_Value)
      {
        Parameter_name = parameter_name;
        Graph_Value = graph_Value;
      }
    }

    /// <summary>
    /// A saved debug capture: an id and name with rows, where each row holds named parameters with
    /// a selected flag and its own timestamp.
    /// </summary>
    public class DebugSaveType
    {
      public class RowType
      {
        public class Parameter
        {
          public string Name;
          public string Value;
          public bool Is_selected;

          public Parameter(string name, string value, bool is_selected)
          {
            Name = name;
            Value = value;
            Is_selected = is_selected;
          }
        }

        public string Row_name;
        public List<Parameter> Parameters;
        public DateTime Time_stamp;
        /// <summary>
        /// Stores the caller's list as is, so later changes to that list show up in the row.
        /// </summary>
        public RowType(string debug_row_name, List<Parameter> parameters, DateTime timestamp)
        {
          Row_name = debug_row_name;
          Parameters = parameters;
          Time_stamp = timestamp;
        }
      }

      public int Debug_id;
      public string Debug_name;
      public List<RowType> Debug_rows;

      public DebugSaveType(int debug_id, string debug_name, List<RowType> debug_rows)
      {
        Debug_id = debug_id;
        Debug_name = debug_name;
        Debug_rows = debug_rows;
      }
    }

    /// <summary>
    /// A copy of one table of a local database together with its last-modified time.
    /// </summary>
    public class LocalDatabaseBackupType
    {
      public string Database_initial_catalog;
      public string Table_name;
      public DataTable Table;
      public DateTime Last_modify;

      public LocalDatabaseBackupType(string database_initial_catalog, string table_name, DataTable table, DateTime last_modify)
      {
        Database_initial_catalog = database_initial_catalog;
        Table_name = table_name;
        Table = table;
        Last_modify = last_modify;
      }
    }

    /// <summary>
    /// A decoded response: two bytes of packet id, a message id and up to 600 parameter slots.
    /// </summary>
    public class ResponseInfoType
    {
      public byte[] packet_id;
      public APIParametersType[] api_parameters;
      public int api_message_id;

      public ResponseInfoType()
      {
        packet_id = new byte[2];
        api_message_id = 0;
        // Every one of the 600 slots is filled with a new APIParametersType, so any index 0 to 599
        // can be written without a null check. Each new ResponseInfoType therefore allocates 601
        // objects.
        api_parameters = new APIParametersType[600];

        for (int i = 0; i < api_parameters.Count(); i++)
        {
          api_parameters[i] = new APIParametersType();
        }
      }
    }
    /// <summary>
    /// A parameter in numeric and text form, starting as 0 and an empty string.
    /// </summary>
    public class APIParametersType
    {
      public long parameter;
      public string parameter_string;

      public APIParametersType()
      {
        parameter = 0;
        parameter_string = string.Empty;
      }
    }
    /// <summary>
    /// Value and default both start at 0 until the robot's values are stored.
    /// </summary>
    public class APIEepromParameterType
    {
      public string Parameter_name;
      public int Parameter_id;
      public long Parameter_value;
      public long Parameter_default_value;

      public APIEepromParameterType(string name, int id)
      {
        Parameter_name = name;
        Parameter_id = id;
        Parameter_value = 0;
        Parameter_default_value = 0;
      }
    }
    /// <summary>
    /// One BIT error text for a robot type, test id and error bit number; fields use lowercase
    /// names, as in the other BIT types.
    /// </summary>
    public class BitTestErrorMessage
    {
      public int robot_type;
      public int test_id;
      public int error_bit_number;
      public string message;
      public BitTestErrorMessage()
      {
        robot_type = 0;
        test_id = 0;
        error_bit_number = 0;
        message = string.Empty;
      }
    }

    /// <summary>
    /// A BIT test's output parameter names, starting as an empty list.
    /// </summary>
    public class BitTestOutputParam
    {
      public int robot_type;
      public int test_id;
      public string test_name;
      public List<string> output_param_names;
      public BitTestOutputParam()
      {
        robot_type = 0;
        test_id = 0;
        test_name = string.Empty;
        output_param_names = new List<string>();
      }
    }
    /// <summary>
    /// A BIT test's identity and the software and mainboard it targets, with named integer input
    /// values.
    /// </summary>
    public class BitTestInputParam
    {
      public class InputParam
      {
        public string param_name;
        public int param_value;

        public InputParam(string name, int value)
        {
          param_name = name;
          param_value = value;
        }
      }
      public int robot_type;
      public int test_id;
      public string test_name;
      public int software_release_id;
      public int software_test_id;
      public int mainboard_id;
      public int api_version_id;
      public List<InputParam> input_params;

      public BitTestInputParam()
      {
        robot_type = 0;
        test_id = 0;
        test_name = string.Empty;
        software_release_id = 0;
        software_test_id = 0;
        mainboard_id = 0;
        api_version_id = 0;
        input_params = new List<InputParam>();
      }
    }
    /// <summary>
    /// Two integer lists, both starting empty, not null.
    /// </summary>
    public class DBComplexStringParse
    {
      public List<int> range1;
      public List<int> range2;
      public DBComplexStringParse()
      {
        range1 = new List<int>();
        range2 = new List<int>();
      }
    }
    /// <summary>
    /// Only the two strings are set; robot_type and model_id keep their default of 0.
    /// </summary>
    public class RobotModel
    {
      public int robot_type;
      public int model_id;
      public string model_name;
      public string product_line_name;
      public RobotModel()
      {
        model_name = String.Empty;
        product_line_name = string.Empty;
      }
    }
    /// <summary>
    /// One software build: the robot type and configuration it fits, its mainboard versions, its
    /// path and ids, optional ROM CRC and memory size.
    /// </summary>
    public class SoftwareVerions
    {
      public int Robot_type;
      public int Configuration;
      public List<int> Mainboard_versions;
      public string Software_version_path;
      public int software_version_release_id;
      public int software_version_test_id;
      public List<string> esb;
      public string comments;
      public int? Rom_crc;

      /// <summary>
      /// Defaults to M512KB, value 1, and not to the enum's 0 member, M384KB.
      /// </summary>
      public RobotCpuMemorySize cpu_memory_size;

      public SoftwareVerions()
      {
        Robot_type = 0;
        Configuration = 0;
        Mainboard_versions = new List<int>();
        Software_version_path = string.Empty;
        software_version_release_id = 0;
        software_version_test_id = 0;
        esb = new List<string>();
        comments = string.Empty;
        Rom_crc = null;
        cpu_memory_size = RobotCpuMemorySize.M512KB;
      }
    }
    /// <summary>
    /// The state read from a connected robot, from type and versions to serial numbers, connection
    /// flag and memory size.
    /// </summary>
    public class RobotConfigurationInfo
    {
      public RobotType Robot_type;
      public int Software_configuration_id;
      public int Robot_configuration;
      public int Software_release_id;
      public int Software_test_id;
      public int Mainboard_version;
      public string Robot_serial_number;
      public string Mainboard_serial_number;
      public string Mainboard_version_name;
      public bool Is_connected;
      public string Software_update_version_path;
      /// <summary>
      /// Api_version and Rom_crc are null until known, so 0 and "not received" are different
      /// values.
      /// </summary>
      public int? Api_version;
      public int Model_id;
      public bool Robot_configuration_recived;
      public int? Rom_crc;

      public RobotCpuMemorySize Cpu_memory_size;

      public RobotConfigurationInfo()
      {
        Robot_type = RobotType.None;
        Software_configuration_id = 0;
        Robot_configuration = 0;
        Software_release_id = 0;
        Software_test_id = 0;
        Mainboard_version = 0;
        Robot_serial_number = string.Empty;
        Mainboard_serial_number = string.Empty;
        Mainboard_version_name = string.Empty;
        Is_connected = false;
        Software_update_version_path = string.Empty;
        Api_version = null;
        Model_id = 0;
        Rom_crc = null;
        Robot_configuration_recived = false;
        Cpu_memory_size = RobotCpuMemorySize.M512KB;
      }
    }
    /// <summary>
    /// Lawn schedule options with two inactive-hour windows, as TimeSpan values starting at zero.
    /// </summary>
    public class LawnOptionsInfo
    {
      public bool program_enable;
      public bool show_program_enable;
      public bool incative_time1_enable;
      public bool incative_time2_enable;
      public TimeSpan inactive_hour_from_1;
      public TimeSpan inactive_hour_to_1;
      public TimeSpan inactive_hour_from_2;
      public TimeSpan inactive_hour_to_2;

      /// <summary>
      /// Seven day flags, the same count as the Days enum (Sunday 0 to Saturday 6), all starting
      /// false.
      /// </summary>
      public bool[] inactive_days = new bool[7];
      /// <summary>
      /// Eight zone flags, all false at first; Zone_name has seven entries.
      /// </summary>
      public bool[] program_zones_enabled = new bool[8];
    }

    /// <summary>
    /// Parallel seven-element arrays indexed by day. The mow_time_required entries start null,
    /// departure_time entries TimeSpan.Zero, and active_zones entries 0.
    /// </summary>
    public class LawnOptionsAlternativeInfo
    {
      public bool program_schedule_on_off;

      public bool[] active_days = new bool[7];
      public TimeSpan[] departure_time = new TimeSpan[7];
      public string[] mow_time_required = new string[7];
      public int[] active_zones = new int[7];
    }

    /// <summary>
    /// No constructor, so every field starts null or false until set; Last_used_com_ports needs a
    /// new list before it is added to.
    /// </summary>
    public class ServerSettingsInfo
    {
      public string update_version_baud_rate;
      public List<string> Last_used_com_ports;
      public bool distance_format_feet;
      public bool time_format_twelve_hours;
      public string Dealer_logo_image_path;
    }

    /// <summary>
    /// Values go 0 to 4 in the order go, cancel, up, down, stop.
    /// </summary>
    public enum FakeButtons { go, cancel, up, down, stop }

    /// <summary>
    /// A priority queue of outgoing byte packets shared by sender and reader threads. Enqueue,
    /// Index_get_by_priority, Dequeue and Packet_exist hold the mutex while they touch the list;
    /// Count and Item_is_timeout read it without the mutex.
    /// </summary>
    public class OutgoingPacketsQueue
    {
      /// <summary>
      /// Public, so it can be read or changed directly.
      /// </summary>
      public List<OutgoingPacketsQueueItem> m_items = new List<OutgoingPacketsQueueItem>();
      /// <summary>
      /// How long, in milliseconds, a sender waits for the queue.
      /// </summary>
      public enum RetryTimeType { Default = 100 }
      /// <summary>
      /// Seconds a robot packet may wait in the queue before it is dropped unsent.
      /// </summary>
      public enum PriotityType { Robot = 5 }
      /// <summary>
      /// Set by Enqueue after each Add. An AutoResetEvent releases one waiting thread and then
      /// resets, so several packets queued before a wait leave just one signal. A woken reader can
      /// find more than one item and has to go by Count, not by the number of signals.
      /// </summary>
      public AutoResetEvent m_outgoing_communication_auto_reset_event = new AutoResetEvent(false);
      /// <summary>
      /// A System.Threading.Mutex is owned by the thread that takes it and can be taken again by
      /// that thread, which has to release it once per WaitOne. Unnamed, so it applies only within
      /// this process.
      /// </summary>
      private Mutex mutex = new Mutex();

      /// <summary>
      /// Returns 0 when m_items is null, since the field is public and could be replaced.
      /// </summary>
      public int Count
      {
        get
        {
          if (m_items == null) return 0;
          return m_items.Count;
        }
      }

      /// <summary>
      /// One queued packet: its bytes, the communication object it belongs to, a priority and an
      /// end time.
      /// </summary>
      public class OutgoingPacketsQueueItem
      {
        const int PRIORITY_VALUE_MAX = 10;
        const int PRIORITY_VALUE_MIN = 0;

        public byte[] Values;
        public int Priority;
        public object Communication;
        /// <summary>
        /// Starts as DateTime.MinValue unless the constructor gives another value.
        /// </summary>
        public DateTime End_time = new DateTime();

        public OutgoingPacketsQueueItem(byte[] new_value, ref object new_communication, int new_priority, DateTime new_end_time)
        {
          Values = new_value;
          Priority = new_priority;
          Communication = new_communication;
          End_time = new_end_time;

          // Priority is clamped to the range 0 to 10: 15 is stored as 10 and -3 as 0. The
          // selection scan then only ever compares values in that range.
          if (Priority > PRIORITY_VALUE_MAX) Priority = PRIORITY_VALUE_MAX;
          if (Priority < PRIORITY_VALUE_MIN) Priority = PRIORITY_VALUE_MIN;
        }
      }

      /// <summary>
      /// The timeout is in seconds from now. Without a positive timeout (the default is -1),
      /// End_time stays DateTime.MinValue, which is earlier than any DateTime.Now, so
      /// Item_is_timeout reports such a packet as timed out as soon as it is checked.
      /// </summary>
      public void Enqueue(byte[] new_value, ref object communication, int new_priority, int new_timeout = -1)
      {
        DateTime timeout = new DateTime();

        // At 12:00:00 with new_timeout 5, End_time becomes 12:00:05 local time, since DateTime.Now
        // is local and Item_is_timeout compares against Now as well.
        if (new_timeout > 0)
        {
          timeout = DateTime.Now.AddSeconds(new_timeout);
        }

        // The duplicate check and the Add are made under one hold of the mutex (Packet_exist
        // takes it again, which the owning thread may), so the same bytes are queued once.
        mutex.WaitOne();

        // A byte-for-byte equal packet already in the queue makes the new one drop silently, even
        // if its priority or communication object differs. In that case the event is not set.
        if (Packet_exist(new_value))
        {
          mutex.ReleaseMutex();
          return;
        }

        // Added at the end, then signalled. Both happen before the mutex is released, so a woken
        // reader that takes the mutex will see the item.
        m_items.Add(new OutgoingPacketsQueueItem(new_value, ref communication, new_priority, timeout));
        m_outgoing_communication_auto_reset_event.Set();

        mutex.ReleaseMutex();
      }

      /// <summary>
      /// Returns the index of the highest-priority item, or -1 when the queue is empty. The index
      /// comes from one snapshot under the mutex, but the mutex is released before returning, so
      /// the list can change before Dequeue(index) is called.
      /// </summary>
      public int Index_get_by_priority()
      {
        int index = -1;
        int max_priority = 0;

        mutex.WaitOne();

        try
        {
          // Seeds the scan with item 0. On an empty list index stays -1 and the loop below does
          // not run.
          if (m_items != null && Count > 0)
          {
            max_priority = m_items[0].Priority;
            index = 0;
          }

          // The comparison is strict, so among equal priorities the earliest queued item wins.
          // Priorities [3, 7, 7, 2] give index 1, not 2.
          for (int i = 1; i < Count; i++)
          {
            int item_priority = m_items[i].Priority;
            if (max_priority < item_priority)
            {
              max_priority = item_priority;
              index = i;
            }
          }
        }
        catch (Exception exc)
        {
          // A failure during the scan is handed to Manager.Catch_exception with this method's
          // name, and execution goes on to release the mutex and return the index found so far.
          Manager.Catch_exception(exc, "Index_get_by_priority");
        }

        // Released on both the normal path and the exception path, because the catch above does
        // not rethrow.
        mutex.ReleaseMutex();

        return index;
      }

      /// <summary>
      /// Removes and returns the item at index, or returns null without change when the index is
      /// negative or not below Count, such as the -1 from an empty queue.
      /// </summary>
      public OutgoingPacketsQueueItem Dequeue(int index)
      {
        OutgoingPacketsQueueItem outgoing_packet = null;

        mutex.WaitOne();

        try
        {
          // The bounds check is made under the mutex, so it holds for the RemoveAt that follows.
          if (Count > index && index >= 0)
          {
            outgoing_packet = m_items[index];
            // RemoveAt shifts every later item down by one, so an index taken before this call for
            // a later item now points one past it.
            m_items.RemoveAt(index);
          }
        }
        catch (Exception exc)
        {
          Manager.Catch_exception(exc, "Dequeue");
        }

        mutex.ReleaseMutex();

        return outgoing_packet;
      }

      /// <summary>
      /// Called from Enqueue while that thread already holds the mutex. Taking it again works
      /// because the mutex is recursive, and each return path releases exactly once, which leaves
      /// Enqueue's own hold in place.
      /// </summary>
      private bool Packet_exist(byte[] new_value)
      {
        mutex.WaitOne();

        try
        {
          for (int i = 0; i < Count; i++)
          {
            // SequenceEqual compares the whole arrays element by element, so each check costs time
            // in both queue length and packet length.
            if (m_items[i].Values.SequenceEqual(new_value))
            {
              mutex.ReleaseMutex();
              return true;
            }
          }
        }
        catch (Exception exc)
        {
          Manager.Catch_exception(exc, "Packet_exist");
        }

        mutex.ReleaseMutex();

        return false;
      }

      /// <summary>
      /// Returns false for an index out of range. Reads the item's End_time without the mutex.
      /// </summary>
      public bool Item_is_timeout(int index)
      {
        bool is_timeout = false;

        if (Count > index && index >= 0)
        {
          // Strictly earlier than now counts as timed out; an item whose end time equals now does
          // not.
          if (m_items[index].End_time < DateTime.Now)
          {
            is_timeout = true;
          }
        }

        return is_timeout;
      }
    }

    /// <summary>
    /// Names for API message ids, used as string keys. The casing is not uniform (for example
    /// "Eeprom_param_get" but "eeprom_string_set"), so an ordinal comparison must match it exactly.
    /// </summary>
    public static class ApiMessageIdNames
    {
      public const string A2D = "A2d";
      public const string TELEMETRY = "Telemetry";
      public const string BIT = "Bit";
      public const string ACKNOWLEDGE = "Acknowledge";
      public const string DUMMY = "Dummy";
      public const string EEPROM_PARAM_GET = "Eeprom_param_get";
      public const string EEPROM_PARAM_SET = "Eeprom_param_set";
      public const string FACTORY_DEFAULT = "Factory_default";
      public const string EEPROM_STRING_GET = "Eeprom_string_get";
      public const string MENU_PLACE_SET = "Menu_place_set";
      public const string FAKE_BUTTON_PRESS = "Fake_button_press";
      public const string EEPROM_PARAM_GET_DEFAULT = "Eeprom_param_get_default";
      public const string FINAL_TEST_ENABLE = "Final_test_enable";
      public const string RESET = "Reset";
      public const string ROBOT_CONFIGURATION = "Robot_configuration";
      public const string SLEEP = "Sleep";
      public const string CHARGE_PREPARE = "Charge_prepare";
      public const string CHARGE_EXIT = "Charge_exit";
      public const string MOW_MOTOR = "Mow_motor";
      public const string DRIVE_NAVIGATION = "Drive_navigation";
      public const string AUTOMATIC_OPERATION = "Automatic_operation";
      public const string MISCELLANEOUS = "Miscellaneous";
      /// <summary>
      /// From here on the names are all lowercase, unlike the capitalized names above.
      /// </summary>
      public const string EEPROM_STRING_SET = "eeprom_string_set";
      public const string DRIVE_MOTOR = "drive_motor";
      public const string EEPROM_PARAMS_GET = "eeprom_params_get";
      public const string REMOTE_CONTROL = "remote_control";
      public const string USER_MESSAGE = "user_message";
      public const string SPECIAL_INFORMATION = "special_information";
      public const string EXTERNAL_DATA = "external_data";
      public const string EEPROM_DEFAULT_PARAMS_GET = "eeprom_default_params_get";
      public const string EEPROM_PARAMS_SET = "eeprom_params_set";
      public const string EEPROM_PARAMS_GET_1 = "eeprom_params_get_1";
      public const string ROBOT_OPERATION_INFORMATION_GET = "robot_operation_information_get";
      public const string ROM_MEMORY_TEST = "rom_memory_test";
    }

    /// <summary>
    /// Sunday 0 to Saturday 6, the same numbering as System.DayOfWeek, so a DayOfWeek value cast to
    /// int maps directly onto these members.
    /// </summary>
    public enum Days { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday };

    #region Local & Http Variables
    /// <summary>
    /// Three HTTP server bases, a main and two backups. The *_PORT_* values that follow are path
    /// segments that begin and end with '/', and the folder names end with '/', so base + segment +
    /// folder concatenates without extra separators.
    /// </summary>
    public const string HTTP_SERVER_DNS_MAIN = "http://files-main.example";
    public const string HTTP_SERVER_DNS_BACKUP1 = "http://files-backup1.example";
    public const string HTTP_SERVER_DNS_BACKUP2 = "http://files-backup2.example";
    public const string HTTP_CLIENT_PASSWORD = "<PASSWORD>";
    public const string HTTP_CLIENT_USERNAME = "tools_user";
    /// <summary>
    /// Each of these three segments starts with '/' and ends with "Files/", for example
    /// "/rt/Files/".
    /// </summary>
    public const string HTTP_SERVER_PORT_ROBOTOOLS = "/rt/Files/";
    public const string HTTP_SERVER_PORT_ROBOTESTS = "/rtst/Files/";
    public const string HTTP_SERVER_PORT_RNDTOOLS = "/rndt/Files/";
    public const string HTTP_BUTTONS_ICON_FOLDER_NAME = "Buttons Icon/";
    public const string HTTP_TESTS_IMAGES_FOLDER_NAME = "Test Images/";
    public const string HTTP_LOCAL_DB_FOLDER_NAME = "Local DB/";
    public const string HTTP_SOFTWARE_VERSIONS_FOLDER_NAME = "Software Versions/";
    /// <summary>
    /// Local base folders end with a backslash, and the folder names that follow end with one too.
    /// A base plus one folder name therefore gives a path that ends in a separator, ready for a
    /// file name.
    /// </summary>
    public const string ROBOTOOLS_LOCAL_FOLDER = "C:\\RenbeLio\\Robotools\\Project\\Files\\";
    public const string ROBOTESTS_LOCAL_FOLDER = "C:\\RenbeLio\\Robotests\\Project\\Files\\";
    public const string RNDTOOLS_LOCAL_FOLDER = "C:\\RenbeLio\\RndTools\\Project\\Files\\";
    /// <summary>
    /// Relative folder names, each ending with "\\", to be appended to one of the local base
    /// folders above.
    /// </summary>
    public const string SETTINGS_FOLDER_NAME = "Robot Settings\\";
    public const string COMPANY_SETTING = "Company Settings\\";
    public const string SOFTWARE_VERSIONS_FOLDER_NAME = "Software Versions\\";
    public const string TESTS_IMAGES_FOLDER_NAME = "Test Images\\";
    public const string BUTTONS_ICON_FOLDER_NAME = "Buttons Icon\\";
    public const string DEBUG_FILES_FOLDER_NAME = "Debug Files\\";
    public const string TEMP_FOLDER_NAME = "Temp\\";
    public const string LOGS_FOLDER_NAME = "Logs\\";
    public const string LOCAL_DB_FOLDER_NAME = "Local DB\\";
    public const string USER_SETTINGS_FOLDER_NAME = "User Settings\\";

    /// <summary>
    /// File names only, with no folder; they are combined with a folder by the code that uses them.
    /// </summary>
    public const string LOCAL_ZIP_FILE_NAME_LOCAL_DB_TAMPLATE = "Local DB Tamplate.zip";
    public const string LOCAL_ZIP_FILE_NAME_STM_PROGRAMER = "STM Software Programmer.zip";
    /// <summary>
    /// The local database template, the schema of the local database (see AccessOleDbAPI).
    /// </summary>
    public const string LOCAL_DB_TAMPLATE_FILE_NAME = "Local DB Tamplate.xlsx";

    public const string SOFTWARE_PROGRAMER_FOLDER = "C:\\RenbeLio\\STM Software Programmer\\";

    /// <summary>
    /// Unlike the *_LOCAL_FOLDER constants, these three paths end without a trailing backslash.
    /// </summary>
    public const string LOCAL_ROBOTOOLS_SQL_SERVER_PATH = "C:\\RenbeLio\\Robotools\\Project\\Files\\Local DB";
    public const string LOCAL_ROBOTESTS_SQL_SERVER_PATH = "C:\\RenbeLio\\Robotests\\Project\\Files\\Local DB";
    public const string LOCAL_RNDTOOLS_SQL_SERVER_PATH = "C:\\RenbeLio\\RndTools\\Project\\Files\\Local DB";
    #endregion

    #region FTP
    /// <summary>
    /// The FTP bases carry their port inside the literal string. FTP_SERVER_PORT holds the same
    /// number separately, so changing one does not change the other.
    /// </summary>
    public const string FTP_SERVER_DNS_MAIN = "ftp://files-main.example:2120/Files/";
    public const string FTP_SERVER_DNS_BACKUP1 = "ftp://files-backup1.example:2120/Files/";
    public const string FTP_SERVER_DNS_BACKUP2 = "ftp://files-backup2.example:2120/Files/";
    public const string FTP_ROBOTOOLS_CLIENT_USERNAME = "tools_user";
    public const string FTP_ROBOTESTS_CLIENT_USERNAME = "tests_user";
    public const string FTP_RNDTOOLS_CLIENT_USERNAME = "rnd_user";
    public const string FTP_ROBOTOOLS_CLIENT_PASSWORD = "<PASSWORD>";
    public const string FTP_ROBOTESTS_CLIENT_PASSWORD = "<PASSWORD>";
    public const string FTP_RNDTOOLS_CLIENT_PASSWORD = "<PASSWORD>";

    /// <summary>
    /// 2120, the same number written into the three FTP base strings above.
    /// </summary>
    public const int FTP_SERVER_PORT = 2120;

    /// <summary>
    /// FTP folder names use '/' separators, while the local names above use '\\'.
    /// </summary>
    public const string FTP_TESTS_IMAGES_FOLDER_NAME = "Test Images/";
    public const string FTP_BUTTONS_ICON_FOLDER_NAME = "Buttons Icon/";
    public const string FTP_LOCAL_DB_FOLDER_NAME = "Local DB/";
    public const string FTP_SOFTWARE_VERSIONS_FOLDER_NAME = "Software Versions/";
    #endregion

    /// <summary>
    /// Values 0 to 4 in order, from init to finish.
    /// </summary>
    public enum ProccesState
    {
      init,
      in_proccess,
      file_download,
      burn,
      finish
    }
    public enum ProjectType
    {
      Robotools,
      Robotest,
      Devtools
    }

    #region Local & SQL Variables
    /// <summary>
    /// Three SQL hosts, a main and two backups.
    /// </summary>
    public const string SQL_SERVER_DNS_MAIN = "sql-main.example";
    public const string SQL_SERVER_DNS_BACKUP1 = "sql-backup1.example";
    public const string SQL_SERVER_DNS_BACKUP2 = "sql-backup2.example";
    /// <summary>
    /// Starts with a backslash and ends with ",1010", the "\\instance,port" form that SQL Server
    /// data sources accept after a host name. It is appended to a host, not used alone.
    /// </summary>
    public const string SQL_SERVER_PORT = "\\DMZ-SQL,1010";
    public const string SQL_CLIENT_USERNAME = "tools_user";
    public const string SQL_CLIENT_PASSWORD = "<PASSWORD>";
    /// <summary>
    /// Database names, used as the initial catalog when connecting; Xlsx_default_tables_file uses
    /// SQL_SERVER_ROBOTOOLS as the database for its one entry.
    /// </summary>
    public const string SQL_SERVER_PRODUCT_LINE_DATABASE = "SW_PRODUCT_LINE";
    public const string SQL_SERVER_SMART_BITS = "SW_ROBOT_BIT_TESTS";
    public const string SQL_SERVER_ROBOTOOLS = "SW_ROBOTOOLS";
    public const string SQL_SERVER_ROBOTESTS = "SW_ROBOTESTS";
    public const string SQL_SERVER_RNDTOOLS = "SW_RNDTOOLS";
    #endregion

    #region SQL Tables Names
    /// <summary>
    /// Every table name except Model contains a space and is held in square brackets, so it can be
    /// placed into SQL text as is.
    /// </summary>
    public const string SQL_SERVER_TABLE_NAME_MODEL = "Model";
    public const string SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS = "[Software Versions]";
    public const string SQL_SERVER_TABLE_NAME_TEST_INPUT_PARAM = "[Test Input Param]";
    public const string SQL_SERVER_TABLE_NAME_TEST_OUTPUT_PARAM = "[Test Output Param]";
    public const string SQL_SERVER_TABLE_NAME_OUTPUT_PARAM_NAME = "[Output Param Name]";
    public const string SQL_SERVER_TABLE_NAME_TEST_ERROR_MESSAGES = "[Tests Error Messages]";
    public const string SQL_SERVER_TABLE_NAME_TEST_COMMANDS = "[Test Commands]";
    public const string SQL_SERVER_TABLE_NAME_TEST_TYPES = "[Test Types]";
    public const string SQL_SERVER_TABLE_NAME_TEST_RESULTS = "[Test Results]";
    public const string SQL_SERVER_TABLE_NAME_TEST_DEVICES = "[Test Devices]";
    public const string SQL_SERVER_TABLE_NAME_DEBUG_PARAMETERS = "[Debug Parameters]";
    public const string SQL_SERVER_TABLE_NAME_ROBOT_MESSAGES = "[Robot Messages]";
    public const string SQL_SERVER_TABLE_NAME_MAIL_CONFIGURATION = "[Mail Configuration]";
    #endregion

    #region SQL Test Type Table Columns Names

    /// <summary>
    /// Unbracketed column names containing spaces. As SQL text they must be bracketed by the
    /// caller, while as DataTable column names they are used as they stand.
    /// </summary>
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_ID = "Test ID";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_NAME = "Test Name";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_ROBOT_TYPE = "Robot Type";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_ROBOT_CONFIGURATION = "Robot Configuration";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SOFTWARE_RELEASE_ID = "Software Release ID";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SOFTWARE_TEST_ID = "Software Test ID";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_MAINBOARD_ID = "Mainboard ID";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_API_VERSION_ID = "API version ID";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_TEXT = "Button Text";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_IMAGE_PATH = "Button Image Path";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_IN_TESTS = "Show In Tests";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_IN_CALIBRATIONS = "Show In Calibrations";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_IN_BIT_TESTS = "Show In Bit Tests";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_IN_BIT_CALIBRATIONS = "Show In Bit Calibration";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_IMAGE_PATH = "Test Image Path";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_MESSAGE = "Test Message";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_ON_DEBUG_MODE = "Show On Debug Mode";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_LOOPS = "Required Loops";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_TIME = "Required Time";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_ON_BETA_VERSION = "Show On Beta Version";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_ON_RELEASE_VERSION = "Show On Release Version";
    public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_ON_DEV_VERSION = "Show On Dev Version";
    #endregion

    #region SQL Test Commands Table Columns Names

    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_TEST_ID = "Test Id";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_ID = "Command Id";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_LOOP_ID = "Loop Id";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_FUNCTION_ID = "Command Function Id";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_NAME = "Command Name";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_ID = "API Message ID";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_TYPE = "Api Message Type";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_SUB_API_MESSAGE_TYPE = "Sub Api Message Type";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_WAIT_FOR_RESULT = "Wait For Result";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PARAMETERS = "Parameters";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_USER_MESSAGE = "User Message";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_IMAGE_PATH = "Image Path";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_NEXT_COMMAND = "Pass Next Command";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_NEXT_COMMAND = "Fail Next Command";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_USER_MESSAGE = "Pass User Message";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_USER_MESSAGE = "Fail User Message";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_IMAGE_PATH = "Pass Image Path";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_IMAGE_PATH = "Fail Image Path";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_OK_BUTTON_TEXT = "Ok Button Text";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_TEXT = "Cancel Button Text";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_COMMAND_ID = "Internal Command ID";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_TEST_ID = "Internal Test ID";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_MAX_COMMUNICATION_RETRY = "Max Communication Retry";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_DELAY = "Delay";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_STOP_TEST = "Is Cancel Button Stop Test";
    public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_DEVICE_ID = "Device Id";
    #endregion

    #region SQL Test Results Table Columns Names

    /// <summary>
    /// The results column constants, like the devices ones, are already bracketed and fit directly
    /// into SQL text.
    /// </summary>
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_TEST_ID = "[Test Id]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_COMMAND_ID = "[Command Id]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_RESULT_INDEX = "[Result Index]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_LOOP_ID = "[Loop Id]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_RESULT_NAME = "[Result Name]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_MIN_EXPECTED_VALUE = "[Min Expected Value]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_MAX_EXPECTED_VALUE = "[Max Expected Value]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_ANALIZE_FUNCTION = "[Analize Function]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_SAMPLING_TIME = "[Sampling Time]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_SAMPLING_NUMBER = "[Sampling Number]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_SAMPLING_DELAY = "[Sampling Delay]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_SAMPLING_TIMEOUT = "[Sampling Timeout]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_REQUIRED_VALUE_MIN = "[Required Value Min]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_REQUIRED_VALUE_MAX = "[Required Value Max]";
    public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_EXPECTED_VALUES = "[Expected Values]";
    #endregion

    #region SQL Test Devices Table Columns Names

    /// <summary>
    /// Bracketed, matching the entries of SqlServerTestDevicesTableColumnNames.
    /// </summary>
    public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_TEST_ID = "[Test Id]";
    public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_DEVICE_ID = "[Device Id]";
    public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_DEVICE_TYPE = "[Device Type]";
    public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_ROBOT_TYPE = "[Robot Type]";
    public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_DEVICE_NAME = "[Device Name]";
    public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_DEFAULT_COM = "[Default Com]";
    #endregion

    #region SMART Tests Parameters
    /// <summary>
    /// Caps of 50 input and 50 output parameters; nothing in this class limits input_params or
    /// output_param_names to them.
    /// </summary>
    public const int SMART_TEST_MAX_INPUT_PARAM = 50;
    public const int SMART_TEST_MAX_OUTPUT_PARAM = 50;
    #endregion

    /// <summary>
    /// These BIT tables are null until assigned.
    /// </summary>
    public static List<BitTestInputParam> Bit_input_params_table;
    public static List<BitTestOutputParam> Bit_output_params_table;
    public static List<BitTestErrorMessage> Bit_error_messages_table;

    /// <summary>
    /// Null until assigned, as are the error and warning message lists below.
    /// </summary>
    public static List<int> Bit_test_errors_bit;

    public static List<string> Bit_errors_messages;
    public static List<string> Bit_warnings_messages;

    /// <summary>
    /// Null until assigned.
    /// </summary>
    public static List<RobotModel> Robot_models_table;
    public static List<SoftwareVerions> Software_version_table;

    /// <summary>
    /// Null until assigned. Each TestType added carries its own command list, tree and devices.
    /// </summary>
    public static List<TestType> Tests_type_table;

    /// <summary>
    /// Values 0 to 10 in declaration order, from Start to Finish.
    /// </summary>
    public enum BackgroundThreadState
    {
      Start,
      Search_robot_configuration,
      Get_settings,
      Renew_network_connection,
      Insert_new_traslations,
      Download_files,
      Download_files_tamlates,
      Download_loacl_db,
      Download_stm_files,
      Save_debug_param,
      Finish
    }

    /// <summary>
    /// 255 and 254, the two largest byte values.
    /// </summary>
    public enum EepromStringIdType
    {
      eeprom_string_index = 255,
      fixed_eeprom_string_id = 254,
    }

    /// <summary>
    /// Each member carries a DescriptionAttribute from System.ComponentModel. Showing the text
    /// requires reading that attribute through reflection, because ToString returns the member
    /// name, for example "Next", not "Go To Next Command".
    /// </summary>
    public enum NextCommandType
    {
      [Description("Go To Next Command")]
      Next,
      [Description("Finish Test")]
      End,
      [Description("Select Next Command By Id")]
      Custom,
    }

    /// <summary>
    /// M384KB is 0, M512KB 1 and NONE 2. The constructors of SoftwareVerions and
    /// RobotConfigurationInfo default to M512KB, not the 0 member.
    /// </summary>
    public enum RobotCpuMemorySize { M384KB, M512KB, NONE }

    /// <summary>
    /// Default wait, in milliseconds, for a robot's acknowledge or answer.
    /// </summary>
    public const int MaxWaitingTime500 = 500;

    /// <summary>
    /// Single-member enums; each member is value 0, so an unset field of these types already holds
    /// it.
    /// </summary>
    public enum RobotA2dActionType { Get_all_channels }

    public enum RobotMiscellaneousParameterType { External_communication_alive }

    public enum TranslationRequestType { All_languges }

    /// <summary>
    /// The application's id in the Translations table.
    /// </summary>
    public static int Application_id;

    /// <summary>
    /// A table of the local database: a sheet of its database's xlsx file (see AccessOleDbAPI).
    /// </summary>
    public class XlsxTablesType
    {
      /// <summary>
      /// Pairs a database name with a table name within it.
      /// </summary>
      public string Db_name;
      public string Table_name;

      public XlsxTablesType(string db_name, string table_name)
      {
        Db_name = db_name;
        Table_name = table_name;
      }
    }

    /// <summary>
    /// The default tables that Sync_software_version_default_tables refreshes.
    /// </summary>
    public static List<XlsxTablesType> Xlsx_default_tables_file = new List<XlsxTablesType>
    {
      new XlsxTablesType(SQL_SERVER_ROBOTOOLS, SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS)
    };

    /// <summary>
    /// User_message is 0 and is the default that RobotUserMessageType's constructor also sets.
    /// </summary>
    public enum RobotMessageType { User_message, System_failure, Stop_reason }

    /// <summary>
    /// None is 0. The robot-related constructors here start with it, and from 5 on the values
    /// differ from AllDevices.
    /// </summary>
    public enum RobotType { None, RS_robot, RC_robot, RX_robot, RK_robot, RMP_robot, Handling_2_0_robot }

    public enum SearchRobotComPortMode { none, singel_port, all_ports }

    public enum TestResultFunctions { Between_Thresholds, Wait_for_value, Equal_to_value }

    /// <summary>
    /// Unknown is 0, the value of an unset TestState. TestType starts at Unknown, while
    /// TestCommandType and TestResultType set Init, value 1.
    /// </summary>
    public enum TestState
    {
      Unknown,
      Init,
      InProgress,
      Pass,
      Fail,
      Finish_Success,
      Finish_Fail,
      Canceled,
      TimeOut
    }
  }
}
