using System;
using System.Data;
using System.Data.SqlClient;

namespace ElraRen.GeneralClasses
{
    /// <summary>
    /// Runs a stored procedure with its values given in the procedure's parameter order.
    /// </summary>
    public static class SQLHelper
    {
        /// <summary>
        /// Returns one table for each result set of the procedure.
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, string spName, params object[] parameterValues)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = CreateCommand(connection, spName, parameterValues))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        public static int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = CreateCommand(connection, spName, parameterValues))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The parameters carry no names, so the procedure takes them by position; a null value
        /// goes as a database NULL.
        /// </summary>
        private static SqlCommand CreateCommand(SqlConnection connection, string spName, object[] parameterValues)
        {
            SqlCommand command = connection.CreateCommand();
            command.CommandText = spName;
            command.CommandType = CommandType.StoredProcedure;
            command.CommandTimeout = 0;
            if (parameterValues != null)
            {
                foreach (object value in parameterValues)
                {
                    command.Parameters.Add(new SqlParameter { Value = value ?? DBNull.Value });
                }
            }
            return command;
        }
    }
}
