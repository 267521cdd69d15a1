/*
 * Exposes three SOAP operations: creating a food delivery order, recording a rating for the driver
 * of an order, and returning a rider's current location for an order. Each web method logs its
 * request and SOAP header as JSON and runs a matching validator. The validator marks the response
 * FAILURE with a code on the first missing or malformed field, and the method then returns at
 * once. Otherwise the two write operations call a stored procedure inside their own transaction
 * scope and commit only when the procedure reports a positive id, while the location lookup reads
 * a dataset. Any exception becomes a FAILURE response, and a finally block saves the request and
 * response to the service log on every path.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Net.Mail;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.ServiceModel;
using System.Text;
using System.Security;
using System.Transactions;
using ElraRen.DataClasses;
using VelsaLia.DataClasses;
using DTProductASMXService.GeneralClasses;
using ElraRen.GeneralClasses;

namespace VelsaLia
{
    /// <summary>
    /// The public header fields below are bound by name through the SoapHeader attributes on each
    /// web method, so renaming one of those fields breaks the header binding for the methods that
    /// name it.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class FoodService : System.Web.Services.WebService
    {
        /// <summary>
        /// Read once when the service instance is created and used for every SqlConnection the
        /// methods open.
        /// </summary>
        string g_CnnString = SqlUtil.GetConnectionString;
        /// <summary>
        /// Filled from the incoming SOAP header; the validators require RequestedSystem and
        /// TransactionID from it, and FoodShipment also passes RequestedSystem to its procedure.
        /// </summary>
        public RequestHeader RequestHeader;
        public AuthHeader authHeader;
        /// <summary>
        /// Taken from the ListMaximumCount app setting, or 150 when that setting is missing or
        /// empty; a non-empty setting is converted by GConvert.ToInt32.
        /// </summary>
        int ListMaximumCount = string.IsNullOrEmpty(Common.getAppSettingValue("ListMaximumCount")) ? 150 : GConvert.ToInt32(Common.getAppSettingValue("ListMaximumCount"));
        /// <summary>
        /// Reset from Common.CompanyUno at the start of each web method before it is passed to a
        /// procedure or data call.
        /// </summary>
        int g_CompanyUno;
        int g_UserUno = 1;
        /// <summary>
        /// Output SOAP headers; each method here copies TransactionID and OrderNumber into its own
        /// header, and a header is only sent back by methods that declare it with Direction Out.
        /// </summary>
        public ShipmentOrderResponseHeader ShipmentOrderResponseHeader = new ShipmentOrderResponseHeader();
        public OrderDetailsFromCourierResponseHeader OrderDetailsFromCourierResponseHeader = new OrderDetailsFromCourierResponseHeader();
        public OrderCancelResponseHeader OrderCancelResponseHeader = new OrderCancelResponseHeader();
        public ShipmentStatusResponseHeader ShipmentStatusResponseHeader = new ShipmentStatusResponseHeader();
        public DriverEligibilityResponseHeader DriverEligibilityResponseHeader = new DriverEligibilityResponseHeader();
        public IVRDeliveryConfirmationCheckResponseHeader IVRDeliveryConfirmationCheckResponseHeader = new IVRDeliveryConfirmationCheckResponseHeader();
        public IVRDeliveryConfirmationUpdateResponseHeader IVRDeliveryConfirmationUpdateResponseHeader = new IVRDeliveryConfirmationUpdateResponseHeader();
        public FoodShipmentOrderResponseHeader FoodShipmentOrderResponseHeader = new FoodShipmentOrderResponseHeader();
        public DriverRatingResponseHeader DriverRatingResponseHeader = new DriverRatingResponseHeader();
        public RiderCoordinatesResponseHeader RiderCoordinatesResponseHeader = new RiderCoordinatesResponseHeader();
        public MaterialMasterOrderResponseHeader MaterialMasterOrderResponseHeader = new MaterialMasterOrderResponseHeader();
        public TransferInventoryItemsResponseHeader TransferInventoryItemsResponseHeader = new TransferInventoryItemsResponseHeader();
        public OrderHistoryResponseHeader OrderHistoryResponseHeader = new OrderHistoryResponseHeader();
        public LastMileCheckResponseHeader LastMileCheckResponseHeader = new LastMileCheckResponseHeader();
        public IVRUpdateResponseHeader IVRUpdateResponseHeader = new IVRUpdateResponseHeader();
        Common g_Common = new Common();
        ServiceLayer g_serviceLayer = new ServiceLayer();
        long? g_OutParameter64 = 0;
        string g_ErrorMessage = string.Empty;
        /// <summary>
        /// Status strings written into responses; each web method detects a failed validation by
        /// comparing response.Status with CONST_strFailed.
        /// </summary>
        string CONST_strSuccess = "SUCCESS";
        string CONST_strFailed = "FAILURE";
        string CONST_strCancel = "CANCEL";

        /// <summary>
        /// Food shipment is used to create a food delivery order
        /// </summary> 
        /// <param name="foodShipmentOrderRequestData"></param>
        /// <returns></returns> 
        /// 
        [DTAuthenticateAttribute]
        [SoapHeader("authHeader")]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("FoodShipmentOrderResponseHeader", Direction = SoapHeaderDirection.Out)]
        [WebMethod(Description = "To Insert Orders for Delivery")]
        public FoodShipmentResponseData FoodShipment(FoodShipmentOrderRequestData foodShipmentOrderRequestData)
        {
            // The same response object is filled by the validator, the procedure outcome or the
            // catch block, and it is returned on every path, including the early return after
            // validation.
            var response = new FoodShipmentResponseData();
            // Both start at 0 and are supplied as the initial values of their output parameters,
            // then replaced by what the procedure returns.
            long? clientOrderUno = 0, driverOrderTrnUno = 0;
            g_CompanyUno = Common.CompanyUno;
            // ErrorCode stays empty unless the procedure sets @OutErrorCode; the catch block
            // reuses whatever value it holds at that moment.
            string ErrorCode = string.Empty; double? destinationLatitude = 0; double? destinationLongitude = 0;
            // Zone, region and area default to empty strings, so the procedure receives "" rather
            // than null when those sections are absent from the request.
            String ZoneCode = string.Empty, RegionCode = string.Empty, ZoneName = string.Empty, RegionName = string.Empty;
            String AreaCode = string.Empty, AreaName = string.Empty;
            DateTime? preferredDeliveryTime = null;
            try
            {
                // Logging happens before validation, so rejected requests are recorded as well.
                var requestInJsonString = JsonConvert.SerializeObject(foodShipmentOrderRequestData);
                var requestHeaderInJsonString = JsonConvert.SerializeObject(RequestHeader);
                g_Common.LogData("RequestHeader : " + requestHeaderInJsonString); g_Common.LogData("Request : " + requestInJsonString);
                #region shipmentorderrequestdata validate
                // The validator leaves Status untouched when every check passes, so only an
                // explicit FAILURE stops processing here.
                FoodShipmentValidate(foodShipmentOrderRequestData, response);
                if (response.Status == CONST_strFailed)
                    return response;
                #endregion
                // Each location section is optional; its code and name are copied together only
                // when the object is present.
                if (foodShipmentOrderRequestData.DeliveryZone != null)
                { ZoneCode = foodShipmentOrderRequestData.DeliveryZone.ZoneCode; ZoneName = foodShipmentOrderRequestData.DeliveryZone.ZoneName; }
                if (foodShipmentOrderRequestData.DeliveryRegion != null)
                { RegionCode = foodShipmentOrderRequestData.DeliveryRegion.RegionCode; RegionName = foodShipmentOrderRequestData.DeliveryRegion.RegionName; }
                if (foodShipmentOrderRequestData.DeliveryArea != null)
                { AreaCode = foodShipmentOrderRequestData.DeliveryArea.AreaCode; AreaName = foodShipmentOrderRequestData.DeliveryArea.AreaName; }
                // The echoed TransactionID and OrderNumber are set only after validation passes,
                // so an early return sends this header back without them.
                FoodShipmentOrderResponseHeader.TransactionID = RequestHeader.TransactionID;
                FoodShipmentOrderResponseHeader.OrderNumber = foodShipmentOrderRequestData.OrderNumber;
                #region xmlString
                // Builds a small XML document for @XMLData; for example, one info with Name
                // "Floor" and Value 3 plus SourceSystem "App" gives <Root><AdditionalInfos
                // Name='Floor' Value='3' /><OrderInformation SourceSystem='App' /></Root>.
                StringBuilder strBuilderResult = new StringBuilder();
                strBuilderResult.Append("<Root>");
                if (foodShipmentOrderRequestData.AdditionalInfos != null)
                {
                    foreach (var info in foodShipmentOrderRequestData.AdditionalInfos)
                    {
                        // SecurityElement.Escape also turns apostrophes into &apos;, so a name
                        // such as O'Brien cannot close the single-quoted attribute early.
                        strBuilderResult.Append("<AdditionalInfos Name='" + SecurityElement.Escape(info.Name) + "'");
                        // Convert.ToString turns a null Value into an empty string before
                        // escaping, so the attribute is written as Value=''.
                        strBuilderResult.Append(" Value='" + SecurityElement.Escape(Convert.ToString(info.Value)) + "'");
                        strBuilderResult.Append(" />");
                    }
                }
                // The OrderInformation element is written only when SourceSystem is non-empty;
                // otherwise the root holds only the additional infos, or nothing.
                if (!String.IsNullOrEmpty(foodShipmentOrderRequestData.SourceSystem))
                {
                    strBuilderResult.Append("<OrderInformation SourceSystem='" + SecurityElement.Escape(foodShipmentOrderRequestData.SourceSystem) + "'");
                    strBuilderResult.Append(" />");
                }
                strBuilderResult.Append("</Root>");
                destinationLatitude = foodShipmentOrderRequestData.CustomerLocationLatitude; destinationLongitude = foodShipmentOrderRequestData.CustomerLocationLongitude;
                DateTime oDate;
                // The validator has already rejected a non-empty value that cannot be parsed, so
                // preferredDeliveryTime stays null here only when no preferred time was sent.
                if (DateTime.TryParse(foodShipmentOrderRequestData.PreferredDeliveryDateTime, out oDate))
                    preferredDeliveryTime = oDate;
                #endregion xmlString
                //driverOrder DbTransaction Start
                using (TransactionScope driverOrderTransaction = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                {
                    // Because the connection opens inside the RequiresNew scope, it enlists in
                    // that new transaction, and the insert is rolled back when the scope is
                    // disposed without Complete being called.
                    using (SqlConnection connectionDb = new SqlConnection(g_CnnString))
                    {
                        connectionDb.Open();
                        using (SqlCommand cmdDb = connectionDb.CreateCommand())
                        {
                            cmdDb.CommandText = "SpInsUpdLTMSFoodOrderForAlridor";
                            cmdDb.CommandType = CommandType.StoredProcedure;
                            // A timeout of 0 lets the procedure run without a client-side time
                            // limit.
                            cmdDb.CommandTimeout = 0;
                            cmdDb.Parameters.AddWithValue("@OrderNumber", foodShipmentOrderRequestData.OrderNumber);
                            cmdDb.Parameters.AddWithValue("@WebRefNumber", foodShipmentOrderRequestData.WebRefNumber);
                            cmdDb.Parameters.AddWithValue("@RequestedSystem", RequestHeader.RequestedSystem);
                            // These procedure inputs are always sent as database NULL from this
                            // operation.
                            cmdDb.Parameters.AddWithValue("@DemandSequenceID", DBNull.Value);
                            cmdDb.Parameters.AddWithValue("@ClientReferenceID", DBNull.Value);
                            cmdDb.Parameters.AddWithValue("@RestaurantCode", foodShipmentOrderRequestData.RestaurantCode);
                            cmdDb.Parameters.AddWithValue("@RestaurantName", foodShipmentOrderRequestData.RestaurantName);
                            cmdDb.Parameters.AddWithValue("@RestaurantAddress", foodShipmentOrderRequestData.RestaurantAddress);
                            cmdDb.Parameters.AddWithValue("@RestaurantLocationLatitude", foodShipmentOrderRequestData.RestaurantLocationLatitude);
                            cmdDb.Parameters.AddWithValue("@RestaurantLocationLongitude", foodShipmentOrderRequestData.RestaurantLocationLongitude);
                            cmdDb.Parameters.AddWithValue("@RestaurantCity", foodShipmentOrderRequestData.RestaurantCity);
                            cmdDb.Parameters.AddWithValue("@RestaurentContactNumber", foodShipmentOrderRequestData.RestaurentContactNumber);
                            cmdDb.Parameters.AddWithValue("@CustomerName", foodShipmentOrderRequestData.CustomerName);
                            cmdDb.Parameters.AddWithValue("@Address", foodShipmentOrderRequestData.CustomerAddress);
                            cmdDb.Parameters.AddWithValue("@Country", foodShipmentOrderRequestData.CustomerCountry);
                            cmdDb.Parameters.AddWithValue("@City", foodShipmentOrderRequestData.CustomerCity);
                            cmdDb.Parameters.AddWithValue("@Phone1", foodShipmentOrderRequestData.CustomerPhone1);
                            cmdDb.Parameters.AddWithValue("@Phone2", foodShipmentOrderRequestData.CustomerPhone2);
                            cmdDb.Parameters.AddWithValue("@Mode", foodShipmentOrderRequestData.Mode);
                            cmdDb.Parameters.AddWithValue("@AgentName", DBNull.Value);
                            cmdDb.Parameters.AddWithValue("@CTSService", foodShipmentOrderRequestData.CTSService);
                            // CTSValue is converted by GConvert.ToDecimal before being sent.
                            cmdDb.Parameters.AddWithValue("@CTSValue", GConvert.ToDecimal(foodShipmentOrderRequestData.CTSValue));
                            cmdDb.Parameters.AddWithValue("@Currency", foodShipmentOrderRequestData.Currency);
                            cmdDb.Parameters.AddWithValue("@OrderType", foodShipmentOrderRequestData.OrderType);
                            cmdDb.Parameters.AddWithValue("@ZoneCode", ZoneCode);
                            cmdDb.Parameters.AddWithValue("@ZoneName", ZoneName);
                            cmdDb.Parameters.AddWithValue("@RegionCode", RegionCode);
                            cmdDb.Parameters.AddWithValue("@RegionName", RegionName);
                            cmdDb.Parameters.AddWithValue("@Latitude", destinationLatitude);
                            cmdDb.Parameters.AddWithValue("@Longitude", destinationLongitude);
                            cmdDb.Parameters.AddWithValue("@AccountNumber", foodShipmentOrderRequestData.AccountNumber);
                            cmdDb.Parameters.AddWithValue("@CompanyUno", g_CompanyUno);
                            cmdDb.Parameters.AddWithValue("@XMLData", Convert.ToString(strBuilderResult));
                            cmdDb.Parameters.AddWithValue("@AreaCode", AreaCode);
                            cmdDb.Parameters.AddWithValue("@AreaName", AreaName);
                            cmdDb.Parameters.AddWithValue("@PreferredDeliveryDateTime", preferredDeliveryTime);
                            cmdDb.Parameters.AddWithValue("@BasketID", DBNull.Value);
                            cmdDb.Parameters.AddWithValue("@PickupInstruction", Convert.ToString(foodShipmentOrderRequestData.PickupInstruction));
                            // PickupDateTime is passed through as the raw request string, or as an
                            // empty string when it is missing; unlike the preferred delivery time,
                            // it is not parsed here.
                            cmdDb.Parameters.AddWithValue("@PickupDatetime", !string.IsNullOrEmpty(foodShipmentOrderRequestData.PickupDateTime) ? Convert.ToString(foodShipmentOrderRequestData.PickupDateTime) : "");
                            // AddWithValue infers each output parameter's type from the initial
                            // value supplied, here a long? holding 0.
                            cmdDb.Parameters.AddWithValue("@OutOrderUno", clientOrderUno).Direction = ParameterDirection.Output;
                            cmdDb.Parameters.AddWithValue("@OutParameter", g_OutParameter64).Direction = ParameterDirection.Output;
                            cmdDb.Parameters.AddWithValue("@OutParmeterOrderTrnUno", driverOrderTrnUno).Direction = ParameterDirection.Output;
                            var outErrorMessageParameter = cmdDb.Parameters.AddWithValue("@OutErrorMessage", g_ErrorMessage);
                            outErrorMessageParameter.Direction = ParameterDirection.Output;
                            // A size of -1 lets the string output come back at any length instead
                            // of being cut to the size of the initial empty value.
                            outErrorMessageParameter.Size = -1;
                            var outErrorCodeParameter = cmdDb.Parameters.AddWithValue("@OutErrorCode", ErrorCode);
                            outErrorCodeParameter.Direction = ParameterDirection.Output;
                            outErrorCodeParameter.Size = -1;
                            cmdDb.ExecuteNonQuery();
                            // Convert.ToInt64 throws on a DBNull output, which sends control to
                            // the catch block, where the uncompleted scope rolls back.
                            clientOrderUno = Convert.ToInt64(cmdDb.Parameters["@OutOrderUno"].Value);
                            g_OutParameter64 = Convert.ToInt64(cmdDb.Parameters["@OutParameter"].Value);
                            driverOrderTrnUno = Convert.ToInt64(cmdDb.Parameters["@OutParmeterOrderTrnUno"].Value);
                            g_ErrorMessage = Convert.ToString(cmdDb.Parameters["@OutErrorMessage"].Value);
                            ErrorCode = Convert.ToString(cmdDb.Parameters["@OutErrorCode"].Value);
                            g_Common.LogData("Result OrderID: " + g_OutParameter64 + ",OrderUno:" + Convert.ToString(clientOrderUno));

                            // A positive order id is the only success test. For example, if the
                            // procedure returns 0 with a message in @OutErrorMessage, the response
                            // becomes FAILURE with that code and the converted message, and the
                            // insert is rolled back.
                            if (clientOrderUno != null && clientOrderUno > 0)
                            {
                                // Complete is called before the response is set; the commit itself
                                // happens when the using block disposes the scope.
                                driverOrderTransaction.Complete();
                                if (clientOrderUno != null && clientOrderUno > 0)
                                {
                                    SetResposeData(response, CONST_strSuccess, string.Empty, string.Empty);
                                }
                                else
                                {
                                    g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                                    SetResposeData(response, CONST_strFailed, ErrorCode, g_ErrorMessage);
                                }
                            }
                            else
                            {
                                // The procedure's own message is converted through
                                // GetUserException before it reaches the caller, together with the
                                // procedure's error code.
                                g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                                SetResposeData(response, CONST_strFailed, ErrorCode, g_ErrorMessage);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from validation, database access or output conversion all end here;
                // the error code is whatever was set before the failure, and is empty if the
                // procedure never ran.
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                SetResposeData(response, CONST_strFailed, ErrorCode, g_ErrorMessage);
            }
            finally
            {
                // The finally block also runs after the early validation return, so rejected
                // requests are saved to the service log too; this call passes 2 as a third
                // argument, while the other two operations omit it.
                g_serviceLayer.SaveServiceLogs(g_Common.GetJsonFromObject(foodShipmentOrderRequestData), g_Common.GetJsonFromObject(response), 2);
            }
            return response;
        }

        /// <summary>
        /// Driver Rating is used to rate the order delivered by the driver.
        /// </summary> 
        /// <param name="driverRatingRequestData"></param>
        /// <returns></returns>
        /// 
        [DTAuthenticateAttribute]
        [SoapHeader("authHeader")]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("DriverRatingResponseHeader", Direction = SoapHeaderDirection.Out)]
        [WebMethod(Description = "Get the rating of an order")]
        public DriverRatingResponseData DriverRating(DriverRatingRequestData driverRatingRequestData)
        {
            // returnValue starts at 0 and is supplied as the initial value of the @ReturnValue
            // output.
            var response = new DriverRatingResponseData();
            long? returnValue = 0; g_CompanyUno = Common.CompanyUno;
            string ErrorCode = string.Empty;
            try
            {
                var requestInJsonString = JsonConvert.SerializeObject(driverRatingRequestData);
                var requestHeaderInJsonString = JsonConvert.SerializeObject(RequestHeader);
                g_Common.LogData("RequestHeader : " + requestHeaderInJsonString); g_Common.LogData("Request : " + requestInJsonString);

                // Unlike FoodShipment, the header echo is set before validation, so even a
                // rejected rating returns TransactionID and OrderNumber; a missing RequestHeader
                // throws here and is handled by the catch block.
                DriverRatingResponseHeader.TransactionID = RequestHeader.TransactionID;
                DriverRatingResponseHeader.OrderNumber = driverRatingRequestData.OrderNumber;
                #region ShipmentOrderRequestValidate
                // Returns at once on the first failed check, with Status FAILURE and that check's
                // code already in the response.
                DriverRatingValidate(driverRatingRequestData, response);
                if (response.Status == CONST_strFailed)
                    return response;
                #endregion

                // Uses the same transaction pattern as FoodShipment: the rating write is kept only
                // if Complete runs before the scope is disposed.
                using (TransactionScope driverRatingTransaction = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                {
                    using (SqlConnection connectionDb = new SqlConnection(g_CnnString))
                    {
                        connectionDb.Open();
                        using (SqlCommand cmdDb = connectionDb.CreateCommand())
                        {
                            cmdDb.CommandText = "SpInsUpdDTLSDriverOrderRating";
                            cmdDb.CommandType = CommandType.StoredProcedure;
                            cmdDb.CommandTimeout = 0;
                            cmdDb.Parameters.AddWithValue("@OrderNumber", driverRatingRequestData.OrderNumber);
                            cmdDb.Parameters.AddWithValue("@DriverID", driverRatingRequestData.DriverID);
                            cmdDb.Parameters.AddWithValue("@Rating", driverRatingRequestData.Rating);
                            cmdDb.Parameters.AddWithValue("@Comments", driverRatingRequestData.Comments);
                            // Besides the individual fields, the whole request is sent to the
                            // procedure as a JSON string.
                            cmdDb.Parameters.AddWithValue("@Request", g_Common.GetJsonFromObject(driverRatingRequestData));
                            // The condition value is always 0 from this operation.
                            cmdDb.Parameters.AddWithValue("@ConditionUno", 0);
                            cmdDb.Parameters.AddWithValue("@ReturnValue", returnValue).Direction = ParameterDirection.Output;
                            cmdDb.Parameters.AddWithValue("@OutParameter", g_OutParameter64).Direction = ParameterDirection.Output;
                            var outErrorMessageParameter = cmdDb.Parameters.AddWithValue("@OutErrorMessage", g_ErrorMessage);
                            outErrorMessageParameter.Direction = ParameterDirection.Output;
                            outErrorMessageParameter.Size = -1;
                            var outErrorCodeParameter = cmdDb.Parameters.AddWithValue("@OutErrorCode", ErrorCode);
                            outErrorCodeParameter.Direction = ParameterDirection.Output;
                            outErrorCodeParameter.Size = -1;
                            cmdDb.ExecuteNonQuery();
                            // As in FoodShipment, a DBNull in any of these outputs throws during
                            // conversion and goes to the catch block.
                            returnValue = Convert.ToInt64(cmdDb.Parameters["@ReturnValue"].Value);
                            g_OutParameter64 = Convert.ToInt64(cmdDb.Parameters["@OutParameter"].Value);
                            g_ErrorMessage = Convert.ToString(cmdDb.Parameters["@OutErrorMessage"].Value);
                            ErrorCode = Convert.ToString(cmdDb.Parameters["@OutErrorCode"].Value);
                            g_Common.LogData("Result ReturnValue: " + g_OutParameter64 + ",ReturnValue:" + Convert.ToString(returnValue));

                            // Success means a positive @ReturnValue; otherwise the procedure's
                            // code and converted message are returned, and the rating write is
                            // rolled back when the scope is disposed.
                            if (returnValue != null && returnValue > 0)
                            {
                                driverRatingTransaction.Complete();
                                if (returnValue != null && returnValue > 0)
                                {
                                    SetResposeData(response, CONST_strSuccess, string.Empty, string.Empty);
                                }
                                else
                                {
                                    g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                                    SetResposeData(response, CONST_strFailed, ErrorCode, g_ErrorMessage);
                                }
                            }
                            else
                            {
                                g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                                SetResposeData(response, CONST_strFailed, ErrorCode, g_ErrorMessage);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported with the fixed code ERRB007, replacing whatever the
                // procedure returned.
                ErrorCode = "ERRB007";
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                SetResposeData(response, CONST_strFailed, ErrorCode, g_ErrorMessage);
            }
            finally
            {
                // Runs on every path, including the early validation return, so each rating
                // request and its response are saved to the service log.
                g_serviceLayer.SaveServiceLogs(g_Common.GetJsonFromObject(driverRatingRequestData), g_Common.GetJsonFromObject(response));
            }
            return response;
        }

        /// <summary>
        /// Get rider Coordinates with respective orderNumber.
        /// </summary>
        /// <param name="riderCoordinatesRequestData"></param>
        /// <returns></returns>
        /// 
        [DTAuthenticateAttribute]
        [SoapHeader("authHeader")]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("RiderCoordinatesResponseHeader", Direction = SoapHeaderDirection.Out)]
        [WebMethod(Description = "Get the rating of an order")]
        public RiderCoordinatesResponseData GetRiderCoordinates(RiderCoordinatesRequestData riderCoordinatesRequestData)
        {
            var response = new RiderCoordinatesResponseData();
            // ErrorCode is only set by the no-rows branch and the catch block.
            string ErrorCode = string.Empty; g_CompanyUno = Common.CompanyUno;
            try
            {
                var requestInJsonString = JsonConvert.SerializeObject(riderCoordinatesRequestData);
                var requestHeaderInJsonString = JsonConvert.SerializeObject(RequestHeader);
                g_Common.LogData("RequestHeader : " + requestHeaderInJsonString); g_Common.LogData("Request : " + requestInJsonString);

                RiderCoordinatesResponseHeader.TransactionID = RequestHeader.TransactionID;
                // As in DriverRating, the header echo is filled before validation runs.
                RiderCoordinatesResponseHeader.OrderNumber = riderCoordinatesRequestData.OrderNumber;
                #region driverrequestvalidate
                RiderCoordinatesValidate(riderCoordinatesRequestData, response);
                if (response.Status == CONST_strFailed)
                    return response;
                #endregion
                // This operation only reads data, so no transaction scope is opened.
                DTProductASMXService.DataAccess.DataAccess dataAccess = new DTProductASMXService.DataAccess.DataAccess();
                // Passes the order number as a string, the current company, and 0 to the dataset
                // helper with this procedure name.
                DataSet riderCoordinatesDS = dataAccess.GetDataInDataset("SpGetDriverRidingLocation", Convert.ToString(riderCoordinatesRequestData.OrderNumber),
                    g_CompanyUno, 0);
                // Each condition guards the next, so a null dataset, a dataset with no tables or
                // an empty first table all fall through to the no-result branch.
                if (riderCoordinatesDS != null && riderCoordinatesDS.Tables.Count > 0 && riderCoordinatesDS.Tables[0] != null &&
                    riderCoordinatesDS.Tables[0].Rows.Count > 0)
                {
                    // Parsing with the invariant culture makes "24.71" read as 24.71 whatever the
                    // server's culture; a DBNull column becomes "" and float.Parse throws, which
                    // the catch block reports as FAILURE with ERRB007.
                    response.RiderLatitude = float.Parse(Convert.ToString(riderCoordinatesDS.Tables[0].Rows[0]["RiderLatitude"]), CultureInfo.InvariantCulture.NumberFormat);
                    response.RiderLongitude = float.Parse(Convert.ToString(riderCoordinatesDS.Tables[0].Rows[0]["RiderLongitude"]), CultureInfo.InvariantCulture.NumberFormat);
                    // The EN and OL location texts are copied as they are; a DBNull column becomes
                    // an empty string.
                    response.RiderLocationEN = Convert.ToString(riderCoordinatesDS.Tables[0].Rows[0]["RiderLocationEN"]);
                    response.RiderLocationOL = Convert.ToString(riderCoordinatesDS.Tables[0].Rows[0]["RiderLocationOL"]);
                }
                else
                {
                    // No matching row is reported with status SUCCESS plus code ERRB000128, so
                    // callers must check the code as well as the status to tell an empty result
                    // apart from a found one.
                    g_ErrorMessage = "No Result Found";
                    ErrorCode = "ERRB000128";
                    SetResposeData(response, CONST_strSuccess, ErrorCode, g_ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Covers parse failures of the coordinates as well as data access errors, using
                // the same fixed code as DriverRating.
                ErrorCode = "ERRB007";
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                SetResposeData(response, CONST_strFailed, ErrorCode, g_ErrorMessage);
            }
            finally
            {
                // Runs on every path, including the early validation return, so each lookup and
                // its response are saved to the service log.
                g_serviceLayer.SaveServiceLogs(g_Common.GetJsonFromObject(riderCoordinatesRequestData), g_Common.GetJsonFromObject(response));
            }
            return response;
        }

        /// <summary>
        /// Set FoodShipmentOrderResponseData
        /// </summary>
        /// <param name="response"></param>
        /// <param name="status"></param>
        /// <param name="errorCode"></param>
        /// <param name="errorDescription"></param>
        private void SetResposeData(FoodShipmentResponseData response, string status, string errorCode, string errorDescription)
        {
            // All three fields are overwritten together, so passing empty strings for a success
            // also clears any earlier code and description.
            response.Status = status;
            response.ErrorCode = errorCode;
            response.ErrorDescription = errorDescription;
        }

        /// <summary>
        /// Set DriverRatingResponseData
        /// </summary>
        /// <param name="response"></param>
        /// <param name="status"></param>
        /// <param name="errorCode"></param>
        /// <param name="errorDescription"></param>
        private void SetResposeData(DriverRatingResponseData response, string status, string errorCode, string errorDescription)
        {
            // Same three-field overwrite for the rating response; one overload exists for each
            // response type used in this service.
            response.Status = status;
            response.ErrorCode = errorCode;
            response.ErrorDescription = errorDescription;
        }

        /// <summary>
        /// Set Rider Coordinates Data
        /// </summary>
        /// <param name="response"></param>
        /// <param name="status"></param>
        /// <param name="errorCode"></param>
        /// <param name="errorDescription"></param>
        private void SetResposeData(RiderCoordinatesResponseData response, string status, string errorCode, string errorDescription)
        {
            // Used both for validation failures and for the no-rows result, which pairs SUCCESS
            // with an error code.
            response.Status = status;
            response.ErrorCode = errorCode;
            response.ErrorDescription = errorDescription;
        }

        /// <summary>
        /// Set Additional Info
        /// </summary>
        /// <param name="response"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void SetResposeAdditionalInfo(FoodShipmentResponseData response, string name, string value)
        {
            // Appends to the existing AdditionalInfos list, which must already be non-null;
            // entries with the same name are not merged, so duplicates are kept.
            response.AdditionalInfos.Add(new AdditionalInfo
            {
                Name = name,
                Value = value
            });
        }

        /// <summary>
        /// FoodShipment validate
        /// </summary>
        /// <param name="foodShipmentOrderRequestData"></param>
        /// <param name="response"></param>
        private void FoodShipmentValidate(FoodShipmentOrderRequestData foodShipmentOrderRequestData, FoodShipmentResponseData response)
        {
            // The parsed value is discarded; TryParse is used only to test that each coordinate
            // can be read as a number.
            double result;
            // Checks run in a fixed order and stop at the first failure, so with both
            // RestaurantCode and OrderNumber missing only ERRB0101 is reported.
            if (String.IsNullOrEmpty(RequestHeader.RequestedSystem))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0001", "RequestedSystem Name is Required"); return;
            }
            if (String.IsNullOrEmpty(RequestHeader.RequestedDate))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0007", "Requested Date is Required"); return;
            }
            if (String.IsNullOrEmpty(RequestHeader.TransactionID))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0002", "TransactionID is Required"); return;
            }
            if (String.IsNullOrEmpty(foodShipmentOrderRequestData.RestaurantCode))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0101", "Restaurant Code is Required"); return;
            }
            if (String.IsNullOrEmpty(foodShipmentOrderRequestData.OrderNumber))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0104", "Order Number is Required"); return;
            }
            // A preferred delivery time, when sent, must be a date; the checks after it apply
            // either way.
            if (!String.IsNullOrEmpty(foodShipmentOrderRequestData.PreferredDeliveryDateTime))
            {
                // The parsed date is thrown away; FoodShipment parses the same string again to get
                // the value it sends.
                DateTime result1;
                if (!DateTime.TryParse(foodShipmentOrderRequestData.PreferredDeliveryDateTime, out result1))
                { SetResposeData(response, CONST_strFailed, "ERRB0105", "In-Valid Preferred Delivery Time"); return; }
            }
            if (string.IsNullOrEmpty(foodShipmentOrderRequestData.CustomerName))
            { SetResposeData(response, CONST_strFailed, "ERRB0106", "Customer Name is Required"); return; }
            // A null or empty list passes, but a single info with a null or empty Name rejects the
            // whole order with ERRB0107.
            if (foodShipmentOrderRequestData.AdditionalInfos != null && foodShipmentOrderRequestData.AdditionalInfos.Count > 0)
            {
                if (foodShipmentOrderRequestData.AdditionalInfos.Where(x => string.IsNullOrEmpty(x.Name)).Count() > 0)
                { SetResposeData(response, CONST_strFailed, "ERRB0107", "Names details is required"); return; }
            }
            if (string.IsNullOrEmpty(foodShipmentOrderRequestData.CustomerAddress))
            { SetResposeData(response, CONST_strFailed, "ERRB0114", "Customer Address is required"); return; }
            if (string.IsNullOrEmpty(foodShipmentOrderRequestData.CustomerCity))
            { SetResposeData(response, CONST_strFailed, "ERRB0115", "Customer City is required"); return; }
            if (string.IsNullOrEmpty(foodShipmentOrderRequestData.Mode))
            { SetResposeData(response, CONST_strFailed, "ERRB0116", "Payment Mode is required"); return; }
            // The coordinate is turned into text and parsed again with the same culture; if the
            // value is null, Convert.ToString yields an empty string, the parse fails, and the
            // field is reported as required.
            if (!double.TryParse(Convert.ToString(foodShipmentOrderRequestData.CustomerLocationLatitude), out result))
            { SetResposeData(response, CONST_strFailed, "ERRB0117", "Customer Location Latitude is required"); return; }
            if (!double.TryParse(Convert.ToString(foodShipmentOrderRequestData.CustomerLocationLongitude), out result))
            { SetResposeData(response, CONST_strFailed, "ERRB0118", "Customer Location Longitude is required"); return; }
        }

        /// <summary>
        /// DriverRating validate
        /// </summary>
        /// <param name="driverRatingRequestData"></param>
        /// <param name="response"></param>
        private void DriverRatingValidate(DriverRatingRequestData driverRatingRequestData, DriverRatingResponseData response)
        {
            // The parsed number is discarded; only the success of the parse is used.
            float decimalOutput;
            // The header checks come first, so a missing RequestedSystem is reported before any
            // problem in the rating itself.
            if (String.IsNullOrEmpty(RequestHeader.RequestedSystem))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0001", "RequestedSystem Name is Required."); return;
            }
            if (String.IsNullOrEmpty(RequestHeader.TransactionID))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0002", "TransactionID is Required."); return;
            }
            if (String.IsNullOrEmpty(driverRatingRequestData.OrderNumber))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0003", "OrderNumber is Required."); return;
            }
            // If Rating is null, its string form is empty and this check reports it as missing
            // before the range test.
            if (Convert.ToString(driverRatingRequestData.Rating) == "")
            {
                SetResposeData(response, CONST_strFailed, "ERRB0004", "Rating is Required."); return;
            }
            // The range is inclusive, so 1 and 5 are accepted while 0 or 6 gives ERRB0005.
            if (driverRatingRequestData.Rating < 1 || driverRatingRequestData.Rating > 5)
            {
                SetResposeData(response, CONST_strFailed, "ERRB0005", "Rating must be between (1-5)."); return;
            }
            // Rejects with ERRB0006 when the text form of Rating cannot be parsed as a float under
            // the current culture.
            if (!float.TryParse(Convert.ToString(driverRatingRequestData.Rating), out decimalOutput))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0006", "Rating is not valid format."); return;
            }
        }

        /// <summary>
        /// RiderCoordinates validate
        /// </summary>
        /// <param name="driverRidingRequestData"></param>
        /// <param name="response"></param>
        private void RiderCoordinatesValidate(RiderCoordinatesRequestData driverRidingRequestData, RiderCoordinatesResponseData response)
        {
            // Requires only RequestedSystem, TransactionID and OrderNumber; unlike the food
            // shipment checks, it does not require RequestedDate.
            if (String.IsNullOrEmpty(RequestHeader.RequestedSystem))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0001", "RequestedSystem Name is Required."); return;
            }
            if (String.IsNullOrEmpty(RequestHeader.TransactionID))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0002", "TransactionID is Required."); return;
            }
            if (String.IsNullOrEmpty(driverRidingRequestData.OrderNumber))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0003", "OrderNumber is Required."); return;
            }
        }
    }
}
