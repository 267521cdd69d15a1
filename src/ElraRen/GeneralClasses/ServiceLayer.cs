/*
 * Writes request/response pairs to the database through the SpInsUpdRequestResponseData stored
 * procedure, each call inside its own new transaction scope. Both SaveServiceLogs overloads send
 * the payloads with Common.CompanyUno and a condition number (0, or the caller's logType), read
 * back an Int64 and an error-message output, and commit only when that Int64 is positive. The
 * instance fields g_OutParameter64 and g_ErrorMessage are overwritten by every call, so one
 * instance should not serve concurrent calls. The connection string is read from SqlUtil once,
 * when the instance is constructed.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Transactions;
using ElraRen.GeneralClasses;

namespace ElraRen.GeneralClasses
{
    public class ServiceLayer
    {
        /// <summary>
        /// Used by the two-argument overload for LogData and GetUserException.
        /// </summary>
        private Common g_Common = new Common();
        /// <summary>
        /// Holds the procedure's last output id; its current value is also passed as the starting
        /// value of the output parameter.
        /// </summary>
        private Int64? g_OutParameter64 = 0;
        /// <summary>
        /// Last status text, overwritten on every call and never returned to callers.
        /// </summary>
        private string g_ErrorMessage = string.Empty;
        /// <summary>
        /// Field initializer runs at construction, so configuration changes made later are not seen
        /// by this instance.
        /// </summary>
        private string g_CnnString = SqlUtil.GetConnectionString;


        /// <summary>
        /// Returns true only when the procedure reports a positive output id; zero or a negative id
        /// rolls back and returns false. Connection, SQL and conversion errors are rethrown to the
        /// caller.
        /// </summary>
        public bool SaveServiceLogs(string request, string response)
        {
            bool Success = false;
            try
            {
                // RequiresNew keeps this log write apart from any ambient transaction, so a
                // caller's rollback does not undo it. TimeSpan.MaxValue asks for no timeout,
                // though the machine-wide maximum may still cap it.
                using (TransactionScope Txn = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                {
                    using (SqlConnection myConnection = new SqlConnection(g_CnnString))
                    {
                        // Opening inside the scope enlists the connection in the new transaction.
                        myConnection.Open();

                        using (SqlCommand myCommand = myConnection.CreateCommand())
                        {
                            myCommand.CommandText = "SpInsUpdRequestResponseData";
                            myCommand.CommandType = CommandType.StoredProcedure;
                            // Zero means no command timeout, so a slow procedure holds this call
                            // indefinitely.
                            myCommand.CommandTimeout = 0;
                            myCommand.Parameters.AddWithValue("@RequestData", request);
                            myCommand.Parameters.AddWithValue("@ResponseData", response);
                            myCommand.Parameters.AddWithValue("@CompanyUno", Common.CompanyUno);
                            myCommand.Parameters.AddWithValue("@ConditionUno", 0);
                            myCommand.Parameters.AddWithValue("@OutParameter", g_OutParameter64).Direction = ParameterDirection.Output;
                            // Size -1 allows an output string of unlimited length; a
                            // variable-length output parameter with size 0, as an empty string
                            // would infer, is rejected by SqlClient.
                            myCommand.Parameters.AddWithValue("@OutErrorMessage", g_ErrorMessage).Direction = ParameterDirection.Output; myCommand.Parameters["@OutErrorMessage"].Size = -1;
                            myCommand.ExecuteNonQuery();
                            // A DBNull output makes Convert.ToInt64 throw, and that exception
                            // reaches the caller.
                            g_OutParameter64 = Convert.ToInt64(myCommand.Parameters["@OutParameter"].Value);
                            g_ErrorMessage = Convert.ToString(myCommand.Parameters["@OutErrorMessage"].Value);
                            // Logs the raw procedure result before the message is replaced below.
                            g_Common.LogData("Result Outparameter: " + g_OutParameter64 + ",ErrorMessage:" + Convert.ToString(g_ErrorMessage));


                            // Example: output 42 commits, while 0 or -1 leaves Complete uncalled,
                            // so disposing the scope rolls the insert back.
                            if (g_OutParameter64 > 0)
                            {
                                // Complete only marks the scope; the commit happens when the using
                                // block disposes it, which returning here still does.
                                Txn.Complete();
                                Success = true;
                                // The success text replaces the procedure's message before going
                                // through GetUserException.
                                g_ErrorMessage = "Request/Response Logged to DB Successfully.";
                                g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                                return Success;
                            }
                            // On failure the procedure's own message is kept and passed through
                            // GetUserException.
                            g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                            return Success;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same flow as the two-argument overload, but the caller chooses the condition number,
        /// nothing is logged through Common, and on failure the procedure's message is replaced by
        /// fixed text.
        /// </summary>
        public bool SaveServiceLogs(string request, string response, int logType)
        {
            bool Success = false;
            try
            {
                using (TransactionScope Txn = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                {
                    using (SqlConnection myConnection = new SqlConnection(g_CnnString))
                    {
                        myConnection.Open();

                        using (SqlCommand myCommand = myConnection.CreateCommand())
                        {
                            myCommand.CommandText = "SpInsUpdRequestResponseData";
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.CommandTimeout = 0;
                            myCommand.Parameters.AddWithValue("@RequestData", request);
                            myCommand.Parameters.AddWithValue("@ResponseData", response);
                            myCommand.Parameters.AddWithValue("@CompanyUno", Common.CompanyUno);
                            // logType goes where the other overload always sends 0.
                            myCommand.Parameters.AddWithValue("@ConditionUno", logType);
                            myCommand.Parameters.AddWithValue("@OutParameter", g_OutParameter64).Direction = ParameterDirection.Output;
                            myCommand.Parameters.AddWithValue("@OutErrorMessage", g_ErrorMessage).Direction = ParameterDirection.Output; myCommand.Parameters["@OutErrorMessage"].Size = -1;
                            myCommand.ExecuteNonQuery();
                            g_OutParameter64 = Convert.ToInt64(myCommand.Parameters["@OutParameter"].Value);
                            g_ErrorMessage = Convert.ToString(myCommand.Parameters["@OutErrorMessage"].Value);

                            if (g_OutParameter64 > 0)
                            {
                                Txn.Complete();
                                Success = true;
                                g_ErrorMessage = "Request/Response Logged to DB Successfully.";
                                return Success;
                            }
                            // Discards the message the procedure returned.
                            g_ErrorMessage = "Failed : Something went wrong in DB call.";
                            return Success;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
