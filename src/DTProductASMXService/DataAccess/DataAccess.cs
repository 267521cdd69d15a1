/*
 * Runs stored procedures through SQLHelper against the connection string held in CnnString,
 * returning either a DataSet or nothing. On any exception both methods log the message under a
 * label made of "Common Dataset" joined directly to the procedure name, then rethrow, so callers
 * still receive the failure.
 */
using System;
using System.Data;
using ElraRen.GeneralClasses;


namespace DTProductASMXService.DataAccess
{
    public class DataAccess
    {
        Logger g_Logger = new Logger();
        Common g_Common = new Common();
        private int? g_OutParameter = 0;
        private Int64? g_OutParameter64 = 0;
        private string g_ErrorMessage = string.Empty;
        /// <summary>
        /// Read from SqlUtil once, when each instance is created; a caller can assign another
        /// string before calling either method.
        /// </summary>
        public string CnnString = SqlUtil.GetConnectionString;

        public DataSet GetDataInDataset(string spname, params object[] values)
        {
            DataSet ds = new DataSet();
            try
            {
                ds = SQLHelper.ExecuteDataset(CnnString, spname, values);
            }
            catch (Exception ex)
            {
                string sMethodName = "Common Dataset" + spname;
                string sErrMsg = ex.Message;
                g_Logger.LogException(sMethodName, sErrMsg);
                throw;
            }
            return ds;
        }
        public void ExecuteNonQuery(string spname, params object[] values)
        {
            try
            {
                SQLHelper.ExecuteNonQuery(CnnString, spname, values);
            }
            catch (Exception ex)
            {
                string sMethodName = "Common Dataset" + spname;
                string sErrMsg = ex.Message;
                g_Logger.LogException(sMethodName, sErrMsg);
                throw;
            }
        }
    }
}
