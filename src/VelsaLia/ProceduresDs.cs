/*
 * Wraps eight stored procedures. Each public method first builds its output parameters, then hands
 * them with the named inputs to Execute. Execute opens a fresh connection from
 * SqlUtil.GetConnectionString, runs the procedure with no timeout and disposes the connection. The
 * outputs are then read back by array index, so each assignment's index must match the position of
 * that parameter in the outputs array. Parameters are bound by name, so the order in which inputs
 * and outputs are added does not matter to the procedure, unlike SQLHelper's positional
 * parameters. If the procedure throws, the SqlException propagates before any ref argument is
 * assigned, and the caller's values stay as they were.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ElraRen.GeneralClasses;

namespace VelsaLia.ProceduresDsTableAdapters
{
    /// <summary>
    /// Each method X runs stored procedure SpX with named parameters inside the ambient
    /// transaction, and hands the procedure's output parameters back through its ref arguments.
    /// </summary>
    public class ProceduresTa
    {
        #region Procedures

        public void CancelLTMSOrderForAlridor(string OrderNumber, int? CompanyUno, ref long? OutParameter, ref long? OutParmeterOrderTrnUno, ref string OutErrorMessage, ref string OutErrorCode)
        {
            // Index 0 is read as OutParameter, 1 as OutParmeterOrderTrnUno, 2 as the message and 3
            // as the code; reordering this array without the reads below swaps the results.
            SqlParameter[] outputs = { Output("@OutParameter", SqlDbType.BigInt), Output("@OutParmeterOrderTrnUno", SqlDbType.BigInt), Output("@OutErrorMessage", SqlDbType.NVarChar), Output("@OutErrorCode", SqlDbType.NVarChar) };
            Execute("SpCancelLTMSOrderForAlridor", outputs, Input("@OrderNumber", OrderNumber), Input("@CompanyUno", CompanyUno));
            // A DBNull output becomes null, and a returned 42 becomes 42L.
            OutParameter = ToInt64(outputs[0]);
            OutParmeterOrderTrnUno = ToInt64(outputs[1]);
            // Convert.ToString turns a DBNull output into an empty string, not null, so an absent
            // message reads as "".
            OutErrorMessage = Convert.ToString(outputs[2].Value);
            OutErrorCode = Convert.ToString(outputs[3].Value);
        }

        public void InfInsUpdMstInventoryItems(int? UserUno, int? CompanyUno, string XMLData, ref long? OutParameter, ref string OutErrorMessage)
        {
            SqlParameter[] outputs = { Output("@OutParameter", SqlDbType.BigInt), Output("@OutErrorMessage", SqlDbType.NVarChar) };
            Execute("SpInfInsUpdMstInventoryItems", outputs, Input("@UserUno", UserUno), Input("@CompanyUno", CompanyUno), Input("@XMLData", XMLData));
            OutParameter = ToInt64(outputs[0]);
            OutErrorMessage = Convert.ToString(outputs[1].Value);
        }

        public void InfInsMstTransferredInventoryItems(int? UserUno, int? CompanyUno, string XMLData, ref long? OutParameter, ref string OutErrorMessage, ref string OutErrorCode)
        {
            SqlParameter[] outputs = { Output("@OutParameter", SqlDbType.BigInt), Output("@OutErrorMessage", SqlDbType.NVarChar), Output("@OutErrorCode", SqlDbType.NVarChar) };
            Execute("SpInfInsMstTransferredInventoryItems", outputs, Input("@UserUno", UserUno), Input("@CompanyUno", CompanyUno), Input("@XMLData", XMLData));
            OutParameter = ToInt64(outputs[0]);
            OutErrorMessage = Convert.ToString(outputs[1].Value);
            OutErrorCode = Convert.ToString(outputs[2].Value);
        }

        public void InfUpdLTMSStoreMasterForDTLS(string StoreCode, string StoreName, string StoreStatus, string RegionCode, string RegionName, string ZoneCode, string ZoneName,
                                                 double? Latitude, double? Longitude, int? CompanyUno, ref long? OutParameter, ref string OutErrorCode, ref string OutErrorMessage)
        {
            SqlParameter[] outputs = { Output("@OutParameter", SqlDbType.BigInt), Output("@OutErrorCode", SqlDbType.NVarChar), Output("@OutErrorMessage", SqlDbType.NVarChar) };
            Execute("SpInfUpdLTMSStoreMasterForDTLS", outputs, Input("@StoreCode", StoreCode), Input("@StoreName", StoreName), Input("@StoreStatus", StoreStatus),
                    Input("@RegionCode", RegionCode), Input("@RegionName", RegionName), Input("@ZoneCode", ZoneCode), Input("@ZoneName", ZoneName),
                    Input("@Latitude", Latitude), Input("@Longitude", Longitude), Input("@CompanyUno", CompanyUno));
            OutParameter = ToInt64(outputs[0]);
            OutErrorCode = Convert.ToString(outputs[1].Value);
            OutErrorMessage = Convert.ToString(outputs[2].Value);
        }

        public void InfUpdLTMSOrderClosureForDTLS(string OrderNumber, DateTime? DeliveryTime, string DeliveryStatus, string DeliveredBy, string Remarks, string Reference1, string Reference2,
                                                  int? CompanyUno, string XMLData, ref long? OutParameter, ref string OutErrorCode, ref string OutErrorMessage)
        {
            SqlParameter[] outputs = { Output("@OutParameter", SqlDbType.BigInt), Output("@OutErrorCode", SqlDbType.NVarChar), Output("@OutErrorMessage", SqlDbType.NVarChar) };
            // DeliveryTime is passed as a DateTime? and XMLData as a string; a null for either
            // reaches the procedure as a database NULL through Input.
            Execute("SpInfUpdLTMSOrderClosureForDTLS", outputs, Input("@OrderNumber", OrderNumber), Input("@DeliveryTime", DeliveryTime), Input("@DeliveryStatus", DeliveryStatus),
                    Input("@DeliveredBy", DeliveredBy), Input("@Remarks", Remarks), Input("@Reference1", Reference1), Input("@Reference2", Reference2),
                    Input("@CompanyUno", CompanyUno), Input("@XMLData", XMLData));
            OutParameter = ToInt64(outputs[0]);
            OutErrorCode = Convert.ToString(outputs[1].Value);
            OutErrorMessage = Convert.ToString(outputs[2].Value);
        }

        public void InfUpdLTMSOrderStatusForDTLS(string OrderNumber, int? StatusCode, string Reason, string Remarks, int? CompanyUno, ref long? OutParameter, ref string OutErrorMessage, ref string OutErrorCode)
        {
            SqlParameter[] outputs = { Output("@OutParameter", SqlDbType.BigInt), Output("@OutErrorMessage", SqlDbType.NVarChar), Output("@OutErrorCode", SqlDbType.NVarChar) };
            Execute("SpInfUpdLTMSOrderStatusForDTLS", outputs, Input("@OrderNumber", OrderNumber), Input("@StatusCode", StatusCode), Input("@Reason", Reason),
                    Input("@Remarks", Remarks), Input("@CompanyUno", CompanyUno));
            OutParameter = ToInt64(outputs[0]);
            OutErrorMessage = Convert.ToString(outputs[1].Value);
            OutErrorCode = Convert.ToString(outputs[2].Value);
        }

        public void InfUpdLTMSOrderTransferDataForDTLS(string RequestData, string ResponseData, string MethodName, int? CompanyUno, ref long? OutParameter, ref string OutErrorMessage)
        {
            SqlParameter[] outputs = { Output("@OutParameter", SqlDbType.BigInt), Output("@OutErrorMessage", SqlDbType.NVarChar) };
            Execute("SpInfUpdLTMSOrderTransferDataForDTLS", outputs, Input("@RequestData", RequestData), Input("@ResponseData", ResponseData), Input("@MethodName", MethodName),
                    Input("@CompanyUno", CompanyUno));
            OutParameter = ToInt64(outputs[0]);
            OutErrorMessage = Convert.ToString(outputs[1].Value);
        }

        public void UpdLTMSOrderForAlridorShipmentConfirmation(long? OrderUno, string Status, string ErrorDescription, ref int? OutParameter, ref string OutErrorMessage)
        {
            SqlParameter[] outputs = { Output("@OutParameter", SqlDbType.Int), Output("@OutErrorMessage", SqlDbType.NVarChar) };
            Execute("SpUpdLTMSOrderForAlridorShipmentConfirmation", outputs, Input("@OrderUno", OrderUno), Input("@Status", Status), Input("@ErrorDescription", ErrorDescription));
            // This procedure's OutParameter is Int, not BigInt, so it is converted here rather
            // than through ToInt64, with DBNull again giving null.
            OutParameter = outputs[0].Value == DBNull.Value ? (int?)null : Convert.ToInt32(outputs[0].Value);
            OutErrorMessage = Convert.ToString(outputs[1].Value);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A null value, including an empty nullable such as a null CompanyUno, is sent as DBNull.
        /// SqlParameter(string, object) infers the database type from the value, so a string goes
        /// as NVarChar and a double as Float.
        /// </summary>
        private static SqlParameter Input(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        private static SqlParameter Output(string name, SqlDbType type)
        {
            // Size -1 makes the NVarChar outputs nvarchar(max), so returned messages are not cut
            // off. SqlClient rejects a variable-length output parameter with size 0. For BigInt
            // and Int the size has no effect.
            return new SqlParameter(name, type) { Direction = ParameterDirection.Output, Size = -1 };
        }

        private static long? ToInt64(SqlParameter parameter)
        {
            // Maps a database NULL to null and anything else through Convert.ToInt64, so an Int
            // output would widen without loss.
            return parameter.Value == DBNull.Value ? (long?)null : Convert.ToInt64(parameter.Value);
        }

        /// <summary>
        /// Inputs are added before outputs, although only the names matter. Output values are
        /// readable from the same SqlParameter objects after ExecuteNonQuery returns, which is why
        /// the caller keeps its outputs array.
        /// </summary>
        private static void Execute(string procedureName, SqlParameter[] outputs, params SqlParameter[] inputs)
        {
            using (SqlConnection connection = new SqlConnection(SqlUtil.GetConnectionString))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = procedureName;
                command.CommandType = CommandType.StoredProcedure;
                // A timeout of 0 means the call waits as long as the procedure runs.
                command.CommandTimeout = 0;
                command.Parameters.AddRange(inputs);
                command.Parameters.AddRange(outputs);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
