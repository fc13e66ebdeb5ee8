using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Text;

//this is a custom class for manage the sql objects and querys
namespace Server.API
{
    public class SqlAPI : DatabaseAPI
    {// ******************** PUBLIC FUNCTIONS   ************************ 

        //constructor
        public SqlAPI()
        {
            sql_params = new SqlParams();
        }

        //open connection to the database
        public override bool Connect(string timeout = "3")
        {            
            sql_params.Update_command = new SqlCommand();
            sql_params.Data_adapter = new SqlDataAdapter();
            sql_params.Select_command = new SqlCommand();
            sql_params.Connection = new SqlConnection();

            sql_params.Connection.ConnectionString = Sql_connection_string(timeout);
            try
            {
                sql_params.Connection.Open();
                return true;
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, nameof(Connect), 59, "sql connection Failed, Timeout - " + timeout);
                return false;
            }
        }

        //close connection to the database
        public override void Disconnect()
        {
            try
            {
                sql_params.Connection.Close();
                sql_params.Connection.Dispose();
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, nameof(Disconnect), 77, "");
            }
        }

        //update a value in a table, example -> table_name = Software_version, column_name = Tester, row_id = 1
        public override void Update_cell_value(string table_name, string column_name, string cell_value, List<string> column_id_name, List<string> row_id)
        {
            Connect();
            sql_params.Update_command.Connection = sql_params.Connection;

            string where_clause = string.Empty;
            if(column_id_name.Count == row_id.Count)
            {
                for (int i = 0; i < column_id_name.Count; i++)
                {
                    where_clause += "[" + column_id_name[i] + "] = '" + row_id[i]?.Replace("'", "''") + "' AND ";
                }
                where_clause = where_clause.Remove(where_clause.Length - 4);
            }
            else
            {
                return;
            }            

            sql_params.Update_command.CommandText = "UPDATE " + table_name + " SET " + column_name + "=" + cell_value + " WHERE " + where_clause + " ;  ";

            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();
        }

        //example -> table_name = Software_version, column_id_name = ID, row_id = 1
        public override void Update_row(string table_name, string[] columns_names, string[] cells_values, List<string> column_id_name, List<string> row_id)
        {
            string column_to_update = string.Empty;
            string where_clause = string.Empty;

            uint index = 0;//dont change to for loop, its not faster
            foreach (string column_name in columns_names)
            {
                cells_values[index] = cells_values[index].Replace("'", "''");
                column_to_update += "[" + column_name + "] = '" + cells_values[index] + "',";
                index++;
            }
            column_to_update = column_to_update.Remove(column_to_update.Length - 1);

            where_clause = string.Empty;
            if (column_id_name.Count == row_id.Count)
            {
                for (int i = 0; i < column_id_name.Count; i++)
                {
                    row_id[i] = row_id[i].Replace("'", "''");
                    where_clause += "[" + column_id_name[i] + "] = '" + row_id[i] + "' AND ";
                }
                where_clause = where_clause.Remove(where_clause.Length - 4);
            }
            else
            {
                return;
            }

            Connect();
            sql_params.Update_command.Connection = sql_params.Connection;
            sql_params.Update_command.CommandText = "UPDATE " + table_name + " SET " + column_to_update + " WHERE (" + where_clause + " );  ";

            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();
        }

        public override void Remove(string table_name, string column_id_name, string row_id)
        {
            Connect();
            sql_params.Update_command.Connection = sql_params.Connection;

            sql_params.Update_command.CommandText = "DELETE FROM " + table_name + "  WHERE " + column_id_name + " = " + row_id;

            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();
        }

        //add new row to a table(column size must be equal to values size)
        public override void Add_row(string table_name, string[] columns, string[] values, bool convert_empty_to_null = true)
        {
            string columns_names = string.Empty;
            string rows_values = string.Empty;

            table_name = table_name.Replace("[", "").Replace("]", "");
            Connect();

            for (int i = 0; i < columns.Count(); i++)
            {
                columns[i] = columns[i].Replace("'", "''");
                if (!columns[i].Contains('[')) columns_names += "[";
                columns_names += columns[i];
                if (!columns[i].Contains(']')) columns_names += "]";
                columns_names += ",";
            }

            for (int i = 0; i < values.Count(); i++)
            {
                values[i] = values[i]?.Replace("'", "''");
                if (values[i] == null)
                {
                    rows_values += "NULL,";
                }
                else
                if (values[i] == string.Empty)
                {
                    if (convert_empty_to_null)
                        rows_values += "NULL,";
                    else
                        rows_values += "'',";
                }
                else
                {
                    rows_values += "'" + values[i] + "',";
                }
            }

            //remove the last ',' from the 2 row
            columns_names = columns_names.Remove(columns_names.Length - 1);
            rows_values = rows_values.Remove(rows_values.Length - 1);

            sql_params.Update_command.Connection = sql_params.Connection;
            sql_params.Update_command.CommandText = "INSERT INTO [" + table_name + "] (" + columns_names + ") VALUES(" + rows_values + ")";

            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();
        }

        //get a value from a table, example -> table_name = Software_version, column_id_name = ID, row_id = 1, column_requested = Barcode
        public override string Get_value(string table_name, string column_id_name, string row_id, string column_requested)
        {
            Connect();

            DataSet dataSet;
            DataTable data_table = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = "SELECT " + column_requested + " FROM " + table_name + " WHERE " + column_id_name + " = " + row_id;

            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;


            dataSet = new DataSet();

            dataSet.BeginInit();

            sql_params.Data_adapter.Fill(dataSet);

            data_table = dataSet.Tables[0];
            //if the BracketReplace command was used to seperate name with white spaces we need to remove aht
            if (column_requested != String.Empty && column_requested.ToCharArray()[0] == '[')
            {
                column_requested = column_requested.Remove(0, 1);
                column_requested = column_requested.Remove(column_requested.IndexOf(("]")));
            }
            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();

            // No row with that id gives an empty value, as a NULL cell does
            if (data_table.Rows.Count == 0 || data_table.Rows[0][column_requested] == DBNull.Value)
            {
                return "";
            }
            else
            {
                return data_table.Rows[0][column_requested].ToString();
            }
        }
       
        //get the ID of the last row added in a table, used when a uploading new test so that we get the id of the new test and 
        //use this id to insert more values for the same test
        public override string Get_identity(string table_name, string column_id_name)
        {
            Connect();

            DataSet dataSet = new DataSet();
            DataTable data_table = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = "SELECT TOP 1 " + column_id_name + " FROM " + table_name + " ORDER BY " + column_id_name + " DESC";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            dataSet.BeginInit();

            sql_params.Data_adapter.Fill(dataSet);

            data_table = dataSet.Tables[0];

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataSet.Dispose();
            Disconnect();

            return data_table.Rows[0].ItemArray[0].ToString();
        }

        //get the table of all the databases names which in the serever
        public override string[] Get_all_databases_names()
        {
            #region open conection to the database
            sql_params.Connection = new SqlConnection();
            sql_params.Connection.ConnectionString = "Password=" + database_password + ";User ID=" + database_username + ";Data Source=" + database_path + ";";

            try
            {
                sql_params.Connection.Open();
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, nameof(Get_all_databases_names), 409, "");
                return null;
            }
            #endregion

            sql_params.Select_command = new SqlCommand();
            sql_params.Data_adapter = new SqlDataAdapter();

            sql_params.Select_command.Connection = sql_params.Connection;

            //get all the databases which are not the system ones
            sql_params.Select_command.CommandText = "SELECT * FROM sys.databases WHERE name NOT IN ('master', 'tempdb', 'model', 'msdb')";

            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            DataSet dataSet = new DataSet();
            dataSet.BeginInit();
            DataTable data_table = new DataTable();
            data_table.Locale = System.Globalization.CultureInfo.InvariantCulture;
            sql_params.Data_adapter.Fill(data_table);

            List<object> all_databases_names = new List<object>();
            DataRowCollection my_rows = data_table.Rows;
            int i = 0;
            foreach (DataRow my_row in my_rows)//'s not a good practic to insert to a data table, this is a slow code but in our app we wont have too many rows
            {
                all_databases_names.Add(my_rows[i][0]);
                i++;
            }

            string[] output = all_databases_names.Select(name => name.ToString()).ToArray();

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();
            return output;
        }

        //get a table from the database
        public override DataTable Get_table(string table_name, List<string> sort_by_columns_name = null)
        {
            if (Connect())
            {
                DataSet dataSet = new DataSet();
                DataTable data_table = new DataTable();

                string order_by_clause = string.Empty;
                if(sort_by_columns_name != null)
                {
                    order_by_clause += " ORDER BY ";
                    foreach (var item in sort_by_columns_name)
                    {
                        order_by_clause += "[" + item + "],";
                    }
                    order_by_clause = order_by_clause.Remove(order_by_clause.Count()-1);
                }

                sql_params.Select_command.Connection = sql_params.Connection;
                sql_params.Select_command.CommandText = "SELECT * FROM " + table_name + order_by_clause;
                sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

                //We need to pass any parameters associated with the select command object being used
                //and also we need to call the BeginInit function of the dataSet. There isn't real need for this when 
                //only filling one dataSet, however it is a good habit as if we were to continue to
                //manipulate the dataSet within the program we'd want to call BeginInit.
                dataSet.BeginInit();

                //Fill the dataSet with the data adapter.
                sql_params.Data_adapter.Fill(dataSet);

                data_table = dataSet.Tables[0];

                //Clean up our objects
                sql_params.Select_command.Dispose();
                sql_params.Data_adapter.Dispose();
                dataSet.Dispose();
                Disconnect();

                return data_table;
            }
            else
                return new DataTable();
        }

        //get all the tables names from the database
        public override string[] Get_all_tables_names()
        {
            Connect();

            DataSet dataset = new DataSet();
            DataTable data_table = new DataTable();

            List<object> all_tables_names = new List<object>();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = "SELECT * FROM sys.Tables WHERE name NOT IN ('sysdiagrams') AND name NOT LIKE 'Temp%' AND name NOT LIKE '%ReturnGrid%'"; //get only names of the tables in the database
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            dataset.BeginInit();

            data_table.Locale = System.Globalization.CultureInfo.InvariantCulture;
            sql_params.Data_adapter.Fill(data_table);

            DataRowCollection my_rows = data_table.Rows;
            int i = 0;
            foreach (DataRow my_row in my_rows)//no best practice to insert to a data table  
            {
                all_tables_names.Add(my_rows[i][0]);
                i++;
            }

            string[] output = all_tables_names.Select(name => name.ToString()).ToArray();

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();

            return output;
        }

        //get the table of all the columns names from the table with the name table_name
        public override DataTable Get_all_column_names(string table_name)
        {
            Connect();

            DataSet dataset = new DataSet();
            DataTable data_table = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            table_name = "'" + table_name?.Replace("'", "''") + "'";
            sql_params.Select_command.CommandText = "select [column_name] from Information_schema.columns WHERE [TABLE_NAME] =" + table_name ?? "";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            dataset.BeginInit();
            sql_params.Data_adapter.Fill(dataset);

            data_table = dataset.Tables[0];

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();

            return data_table;
        }

        //get the data type of one column of a table
        public override string Get_column_type(string table_name, string column_id_name)
        {
            Connect();

            DataSet dataset = new DataSet();
            DataTable data_table = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table_name AND COLUMN_NAME = @column_name";
            sql_params.Select_command.Parameters.AddWithValue("@table_name", table_name);
            sql_params.Select_command.Parameters.AddWithValue("@column_name", column_id_name);
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            dataset.BeginInit();
            sql_params.Data_adapter.Fill(dataset);

            data_table = dataset.Tables[0];

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();

            // A column the table does not have gives an empty type, as a NULL cell does
            if (data_table.Rows.Count == 0 || data_table.Rows[0][0] == DBNull.Value)
            {
                return "";
            }
            else
            {
                return data_table.Rows[0][0].ToString();
            }
        }

        //get a table with all of the descriptions of the one tables' columns.
        //the descriptions are stored in hidden place in the sql server 
        public override string[] Get_columns_description(string table_name)
        {
            Connect();

            DataSet dataset = new DataSet();
            DataTable data_table = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = " select st.name [" + table_name?.Replace("]", "]]") + "], sc.name [Column], sep.value [Description] FROM sys.tables st inner join sys.columns sc on st.object_id = sc.object_id left join sys.extended_properties sep on st.object_id = sep.major_id and sc.column_id = sep.minor_id and sep.name = 'MS_Description' WHERE st.name = '" + table_name?.Replace("'", "''") + "'";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            dataset.BeginInit();

            data_table.Locale = System.Globalization.CultureInfo.InvariantCulture;
            sql_params.Data_adapter.Fill(data_table);

            DataRowCollection my_rows = data_table.Rows;
            int i = 0;
            string[] output = new string[my_rows.Count];
            foreach (DataRow my_row in my_rows)//no best practice to insert to a data table  
            {
                output[i] = my_rows[i][2].ToString();
                i++;
            }

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();

            return output;
        }

        //get the table of all the databases names which has the prefix prefix in them
        public override string[] Get_all_databases_with_prefix(string prefix)
        {
            #region open conection to the database
            sql_params.Connection = new SqlConnection();
            sql_params.Connection.ConnectionString = "Password=" + database_password + ";User ID=" + database_username + ";Data Source=" + database_path + ";";

            try
            {
                sql_params.Connection.Open();
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, nameof(Get_all_databases_with_prefix), 761, "");
                return null;
            }
            #endregion

            sql_params.Select_command = new SqlCommand();
            sql_params.Data_adapter = new SqlDataAdapter();

            sql_params.Select_command.Connection = sql_params.Connection;

            //get all the databases which start with the prefix
            sql_params.Select_command.CommandText = "SELECT * FROM sys.databases WHERE name LIKE '" + prefix?.Replace("'", "''") + "%'";

            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            DataSet dataSet = new DataSet();
            dataSet.BeginInit();
            DataTable data_table = new DataTable();
            data_table.Locale = System.Globalization.CultureInfo.InvariantCulture;
            sql_params.Data_adapter.Fill(data_table);

            List<object> all_databases_names = new List<object>();
            DataRowCollection my_rows = data_table.Rows;
            int i = 0;
            foreach (DataRow my_row in my_rows)//no best practice to insert to a data table  
            {
                all_databases_names.Add(my_rows[i][0]);
                i++;
            }

            string[] output = all_databases_names.Select(name => name.ToString()).ToArray();

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();
            return output;
        }

        //create non existing columns
        public override void SQL_Server_create_column(string table_name, string column, string column_type = "Long Text")
        {
            column = column.Replace("[", "");
            column = column.Replace("]", "");
            table_name = table_name.Replace("[", "");
            table_name = table_name.Replace("]", "");

            if (column != string.Empty)
            {
                Connect();

                sql_params.Update_command.Connection = sql_params.Connection;

                StringBuilder command = new StringBuilder();

                command.Append("IF NOT EXISTS(SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '"); 
                command.Append(table_name.Replace("'", "''")); 
                command.Append("' AND COLUMN_NAME = '"); 
                command.Append(column.Replace("'", "''"));
                command.Append("') BEGIN ALTER TABLE [");
                command.Append(database_initial_catalog);
                command.Append("].[dbo].[");
                command.Append(table_name);
                command.Append("] ADD [");
                command.Append(column);
                command.Append("] varchar(max) ");
                command.Append("END");

                sql_params.Update_command.CommandText = command.ToString();
                sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
                sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();
                sql_params.Update_command.Dispose();
                sql_params.Data_adapter.Dispose();
                Disconnect();
            }
        }

        //Send query to the sql database
        public override void Run_query(string query_string)
        {
            Connect();
            sql_params.Update_command.Connection = sql_params.Connection;
            sql_params.Update_command.CommandTimeout = 240;
            sql_params.Update_command.CommandText = query_string;
            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();
        }

        //send query to the sql and returns the data table
        public override DataTable Send_query(string query_string)
        {
            DataSet dataSet = new DataSet();
            DataTable data_table = new DataTable();

            try
            {

                Connect();

                sql_params.Select_command.Connection = sql_params.Connection;
                sql_params.Select_command.CommandTimeout = 240;
                sql_params.Select_command.CommandText = query_string;
                sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

                //We need to pass any parameters associated with the select command object being used
                //and also we need to call the BeginInit function of the dataSet. There isn't real need for this when 
                //only filling one dataSet, however it is a good habit as if we were to continue to
                //manipulate the dataSet within the program we'd want to call BeginInit.
                dataSet.BeginInit();

                //Fill the dataSet with the data adapter.
                sql_params.Data_adapter.Fill(dataSet);

                data_table = dataSet.Tables[0];

                //Clean up our objects
                sql_params.Select_command.Dispose();
                sql_params.Data_adapter.Dispose();
                dataSet.Dispose();
                Disconnect();
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, nameof(Send_query));
                Disconnect();
            }

            //return empty table or if we led to good connection the data table with the results
            return data_table;
        }

        //cast string into send_query and returns a table of values from the database
        public override DataTable Get_table_top_values(string table_name, string values_to_show, string column_to_order_by)
        {
            Connect();

            DataSet dataSet = new DataSet();
            DataTable data_table = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandTimeout = 240;
            sql_params.Select_command.CommandText = "SELECT TOP " + values_to_show + " * FROM " + table_name + " ORDER BY " + column_to_order_by + " DESC";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            //We need to pass any parameters associated with the select command object being used
            //and also we need to call the BeginInit function of the dataSet. There isn't real need for this when 
            //only filling one dataSet, however it is a good habit as if we were to continue to
            //manipulate the dataSet within the program we'd want to call BeginInit.
            dataSet.BeginInit();

            //Fill the dataSet with the data adapter.
            sql_params.Data_adapter.Fill(dataSet);

            data_table = dataSet.Tables[0];

            //Clean up our objects
            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataSet.Dispose();
            Disconnect();

            return data_table;
        }

        //gets the last column value of a table
        public override int Get_last_column_value(string table_name, string column_name)
        {
            Connect();

            DataSet dataSet = new DataSet();
            DataTable data_table = new DataTable();

            column_name = column_name.Replace("[", "").Replace("]", "");

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = "SELECT TOP 1 [" + column_name + "] From " + table_name + " ORDER BY [" + column_name + "] DESC";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            //We need to pass any parameters associated with the select command object being used
            //and also we need to call the BeginInit function of the dataSet. There isn't real need for this when 
            //only filling one dataSet, however it is a good habit as if we were to continue to
            //manipulate the dataSet within the program we'd want to call BeginInit.
            dataSet.BeginInit();

            //Fill the dataSet with the data adapter.
            sql_params.Data_adapter.Fill(dataSet);

            data_table = dataSet.Tables[0];

            //Clean up our objects
            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataSet.Dispose();
            Disconnect();

            if (data_table.Rows.Count == 0)
                return 0;
            int output;
            int.TryParse(data_table.Rows[0][column_name].ToString(), out output);
            return output;
        }

        //gets the latest updated date and time of the database
        public override DateTime Get_last_updated_date_time(string table_name)
        {
            Connect();
            table_name = table_name.Replace("[", "").Replace("]", "");
            DateTime latest_update = new DateTime();

            //get latest table modify date
            DataSet dataSet = new DataSet();
            DataTable data_table = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandTimeout = 240;
            sql_params.Select_command.CommandText = "select * from sys.objects where (type = 'U' or type = 'P') and name = '" + table_name.Replace("'", "''") + "'";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            //We need to pass any parameters associated with the select command object being used
            //and also we need to call the BeginInit function of the dataSet. There isn't real need for this when 
            //only filling one dataSet, however it is a good habit as if we were to continue to
            //manipulate the dataSet within the program we'd want to call BeginInit.
            dataSet.BeginInit();

            //Fill the dataSet with the data adapter.
            sql_params.Data_adapter.Fill(dataSet);

            data_table = dataSet.Tables[0];

            DateTime modify_date;
            DateTime.TryParse(data_table.Rows[0]["modify_date"].ToString(), out modify_date);

            int objectId;
            int.TryParse(data_table.Rows[0]["object_id"].ToString(), out objectId);

            //get last updated date
            sql_params.Select_command.CommandText = @"SELECT OBJECT_NAME(OBJECT_ID) AS DatabaseName, last_user_update,*FROM sys.dm_db_index_usage_stats WHERE object_id =" + objectId + " Order by[sys].dm_db_index_usage_stats.last_user_update DESC";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            //We need to pass any parameters associated with the select command object being used
            //and also we need to call the BeginInit function of the dataSet. There isn't real need for this when 
            //only filling one dataSet, however it is a good habit as if we were to continue to
            //manipulate the dataSet within the program we'd want to call BeginInit.
            dataSet.BeginInit();

            //Fill the dataSet with the data adapter.
            sql_params.Data_adapter.Fill(dataSet);

            data_table = dataSet.Tables[0];

            // The usage rows follow the sys.objects row in the same table; a table with no usage
            // statistics (none since the server started) has none
            DateTime last_updated_date = new DateTime();
            if (data_table.Rows.Count > 1)
                DateTime.TryParse(data_table.Rows[1]["last_user_update"].ToString(), out last_updated_date);

            //return the latest date and time from the last_updated_date and modify_date
            latest_update = new DateTime[2] { modify_date, last_updated_date}.Max();

            //Clean up our objects
            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataSet.Dispose();
            Disconnect();

            return latest_update;
        }


        // ******************** CLASS PARAMETERS ************************ 


        public class SqlParams
        {
            public SqlCommand Select_command;

            public SqlDataAdapter Data_adapter;

            public SqlCommand Update_command;

            public SqlConnection Connection;

            public SqlDataReader reader;
        }

        private SqlParams sql_params;
    }
}
