/*
 * Exposes two SOAP web methods for order shipment confirmation. GetShipmentConfirmation runs a
 * stored procedure with the company number from app settings and maps each returned row to a
 * response object. ShipmentConfirmation writes one order's status through a table adapter inside a
 * transaction and commits only when the procedure's output value is positive. Both methods write
 * the instance fields g_OutParameter and g_ErrorMessage. The first method reports failure as a
 * SOAP fault, while the second reports it inside its returned object.
 */
using ElraRen.DataClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Configuration;
using System.Transactions;

namespace VelsaLia
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class DTService : System.Web.Services.WebService
    {
        string g_CnnString = ElraRen.GeneralClasses.SqlUtil.GetConnectionString;
        /// <summary>
        /// Read from the "CompanyUno" app setting and passed as the only parameter to the stored
        /// procedure in GetShipmentConfirmation.
        /// </summary>
        int g_CompanyUno = ElraRen.GeneralClasses.GConvert.ToInt32(ConfigurationManager.AppSettings["CompanyUno"]);
        ElraRen.GeneralClasses.Common g_Common = new ElraRen.GeneralClasses.Common();
        /// <summary>
        /// Passed by ref to the update procedure, and a value above zero counts as success; it
        /// starts at 0, so success depends on the call setting it.
        /// </summary>
        int? g_OutParameter = 0;
        string g_ErrorMessage = string.Empty;

        public RequestHeader RequestHeader;
        public ShipmentOrderResponseHeader ShipmentOrderResponseHeader;
        public ShipmentStatusResponseHeader ShipmentStatusResponseHeader;

        string CONST_strSuccess = "SUCCESS";
        string CONST_strFailed = "FAILED";

        /// <summary>
        /// To get all orders for which shipment is completed
        /// </summary>
        [WebMethod(Description = "To get all orders for which shipment is completed")]
        public List<ShipmentConfirmationResponseData> GetShipmentConfirmation()
        {
            // Starts empty, so a query with no rows returns an empty list, not null.
            List<ShipmentConfirmationResponseData> lstShipmentConfirmationResponse = new List<ShipmentConfirmationResponseData>();
            try
            {           
                //to get the orders
                DataSet ds = ElraRen.GeneralClasses.SQLHelper.ExecuteDataset(g_CnnString, "SpGetLTMSOrderForAlridorShipmentConfirmation", new Object[1] { g_CompanyUno });
                // Only the first result table is read.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        ShipmentConfirmationResponseData objShipmentConfirmationResponseData = new ShipmentConfirmationResponseData();
                        // Convert.ToString turns a DBNull column into an empty string, so null
                        // columns come back as "" rather than failing.
                        objShipmentConfirmationResponseData.OrderUno = Convert.ToString(dr["OrderUno"]);
                        objShipmentConfirmationResponseData.RequestedSystem = Convert.ToString(dr["RequestedSystem"]);
                        objShipmentConfirmationResponseData.OrderNumber = Convert.ToString(dr["OrderNumber"]);
                        objShipmentConfirmationResponseData.DemandSequenceID = Convert.ToString(dr["DemandSequenceID"]);
                        objShipmentConfirmationResponseData.ClientReferenceID = Convert.ToString(dr["ClientReferenceID"]);
                        objShipmentConfirmationResponseData.LPRefNumber = Convert.ToString(dr["LPRefNumber"]);
                        objShipmentConfirmationResponseData.LPID = Convert.ToString(dr["LPID"]);
                        objShipmentConfirmationResponseData.Status = Convert.ToString(dr["Status"]);
                        objShipmentConfirmationResponseData.OrderInitiator = Convert.ToString(dr["OrderInitiator"]);

                        lstShipmentConfirmationResponse.Add(objShipmentConfirmationResponseData);
                    }                
                }
            }
            catch (Exception ex)
            {
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                // Any failure replaces the whole result with a SOAP server fault, so callers never
                // get a partial list.
                throw new SoapException(g_ErrorMessage, SoapException.ServerFaultCode);
            }
            return lstShipmentConfirmationResponse;
        }

        /// <summary>
        /// To update the record with status received from Alridor
        /// </summary>
        [WebMethod(Description = "To update the record with status received from Alridor")]
        public ShipmentConfirmationUpdateResponseData ShipmentConfirmation(string OrderUno,string Status, string ErrorDescription)
        {
            ShipmentConfirmationUpdateResponseData OrderStatus = new ShipmentConfirmationUpdateResponseData();
            try
            {           
                VelsaLia.ProceduresDsTableAdapters.ProceduresTa resultDataTa = new VelsaLia.ProceduresDsTableAdapters.ProceduresTa();

                // The adapter call enlists in this ambient transaction, and disposing the scope
                // without Complete rolls the update back.
                using (TransactionScope transaction = new TransactionScope())
                {
                   // The procedure fills the output value and error text through the two ref
                   // arguments.
                   resultDataTa.UpdLTMSOrderForAlridorShipmentConfirmation(ElraRen.GeneralClasses.GConvert.ToInt64(OrderUno), Status, ErrorDescription, ref g_OutParameter, ref g_ErrorMessage);

                    // A null output value compares as false here, so it takes the failure branch
                    // like 0 or a negative value.
                    if (g_OutParameter > 0)
                    {
                        transaction.Complete();
                        OrderStatus.Status = true;                    
                    }
                    else
                    {
                        // The raw procedure message is passed through GetUserException before it
                        // is returned to the caller.
                        g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                        OrderStatus.Status = false;                   
                        OrderStatus.ErrorMessage = g_ErrorMessage;
                    }
                }
            }        
            catch (Exception ex)
            {
                // Unlike GetShipmentConfirmation, exceptions here become a response with Status
                // false instead of a SOAP fault.
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                OrderStatus.Status = false;
                OrderStatus.ErrorMessage = g_ErrorMessage;
            }
            return OrderStatus;
        }
    }
}
