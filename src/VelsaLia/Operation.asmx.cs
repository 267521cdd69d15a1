/*
 * Exposes SOAP web methods that check incoming order, inventory, store, driver and
 * shipment-confirmation requests, log them, and pass them to SQL Server stored procedures through
 * a direct SqlCommand, a generated table adapter or the SQLHelper dataset helper. Each web method
 * sets g_CompanyUno from Common.CompanyUno, reads the inbound RequestHeader, fills its outbound
 * header field and checks required values in a fixed order, returning the first failure as a
 * Status, ErrorCode and ErrorDescription trio. List inputs are flattened into a single escaped
 * Root XML string that goes in one parameter. Adapter and SqlCommand calls run in a new
 * TransactionScope that completes only when a procedure output number is positive. Outputs travel
 * through the per-instance fields g_OutParameter64 and g_ErrorMessage, and several methods end by
 * writing an audit row through OrderTransferData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Newtonsoft.Json;
using ElraRen.DataClasses;
using System.Reflection;
using System.Xml.Serialization;
using DTProductASMXService.GeneralClasses;
using ElraRen.GeneralClasses;
using VelsaLia.DataClasses;
using VelsaLia;

namespace VelsaLia
{
    /// <summary>
    /// The public header fields below only reach a caller when a method names them in a SoapHeader
    /// attribute with an Out direction. A header object a method fills but does not name is not
    /// sent, and a named header it never fills goes out as the default instance created in its
    /// field initializer.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Operation : System.Web.Services.WebService
    {
        /// <summary>
        /// Read once when the instance is built. Every direct SqlConnection in this class and every
        /// SQLHelper.ExecuteDataset call uses this same string, so changing the source of the
        /// connection here changes both paths together.
        /// </summary>
        string g_CnnString = SqlUtil.GetConnectionString;
        /// <summary>
        /// The fallback of 150 applies only when the setting is missing or empty. Any other value
        /// is converted by GConvert.ToInt32.
        /// </summary>
        int ListMaximumCount = string.IsNullOrEmpty(Common.getAppSettingValue("ListMaximumCount")) ? 150 : GConvert.ToInt32(Common.getAppSettingValue("ListMaximumCount"));
        /// <summary>
        /// The acting user number sent to the item-master and transfer procedures. No shown code
        /// reassigns it, so both calls always send 1.
        /// </summary>
        int g_UserUno = 1;

        /// <summary>
        /// Assigned from Common.CompanyUno inside each web method before any procedure call, then
        /// passed to those procedures. It is an instance field only so that helper calls in the
        /// same request see the same value.
        /// </summary>
        int g_CompanyUno;
        /// <summary>
        /// Bound from the inbound RequestHeader SOAP header. Methods read RequestedSystem,
        /// TransactionID, RetryLimit and RequestedDate from it, and several read it before or
        /// outside their null checks, so when it is null those reads throw into the surrounding
        /// catch, or out of the method where no catch surrounds them.
        /// </summary>
        public RequestHeader RequestHeader;
        /// <summary>
        /// Created eagerly, like every response header below, so a method can set single properties
        /// without a null check. Several methods name this header in their attributes without
        /// filling it, and those calls send back this empty instance.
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
        /// <summary>
        /// Instance helper for logging, for turning raw error text into the text returned to
        /// callers through GetUserException, and for the driver-eligibility steps. It is separate
        /// from the static Common class, which supplies CompanyUno and application settings.
        /// </summary>
        ElraRen.GeneralClasses.Common g_Common = new ElraRen.GeneralClasses.Common();

        /// <summary>
        /// These fields carry procedure outputs between steps of one call. ASMX creates a new
        /// service instance for each request, so they are not shared across requests.
        /// </summary>
        private long? g_OutParameter64 = 0;
        /// <summary>
        /// Serves both as the starting value for error-message output parameters and as the place
        /// their results land. After any procedure call it holds that procedure's message, and a
        /// later call such as OrderTransferData overwrites it within the same request.
        /// </summary>
        private string g_ErrorMessage = string.Empty;
        /// <summary>
        /// The three words written into Status fields and compared against input. CONST_strCancel
        /// is matched only against an upper-cased OrderType in ShipmentOrder, so "Cancel", "cancel"
        /// and "CANCEL" all choose the cancel path.
        /// </summary>
        private string CONST_strSuccess = "SUCCESS";
        private string CONST_strFailed = "FAILURE";
        private string CONST_strCancel = "CANCEL";
        /// <summary>
        /// Filled from the required SOAP authentication header before the web method runs.
        /// </summary>
        public AuthHeader authHeader;

        /// <summary>
        /// Checks a shipment order and builds one XML string from its line items, additional infos
        /// and source system. It then either cancels the order or sends everything to the order
        /// procedure. On success it returns SUCCESS and an LPRefNumber in
        /// ShipmentOrderResponseHeader. Otherwise it returns the procedure's error code and
        /// message, or a fixed ERRB code when a local check fails.
        /// </summary>
        [WebMethod(Description = "To Insert Orders for Delivery")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("ShipmentOrderResponseHeader", Direction = SoapHeaderDirection.Out)]
        public ShipmentOrderResponseData ShipmentOrder(ShipmentOrderRequestData shipmentOrderRequestData)
        {
            ShipmentOrderResponseData response = new ShipmentOrderResponseData();
            // Both nullable counters start at 0 and exist only to seed output parameters. Their
            // values matter only after ExecuteNonQuery writes them back, and on the insert path
            // outOrderUno alone decides whether the transaction commits.
            long? outOrderUno = 0;
            long? OutParmeterOrderTrnUno = 0;
            g_CompanyUno = Common.CompanyUno;
            string errorcode = string.Empty;
            // The zone, region and area strings default to empty, so when DeliveryZone,
            // DeliveryRegion or DeliveryArea is absent the procedure receives empty strings for
            // those six parameters rather than nulls.
            string ZoneCode = string.Empty;
            string ZoneName = string.Empty;
            string RegionCode = string.Empty;
            string RegionName = string.Empty;
            string AreaCode = string.Empty;
            string AreaName = string.Empty;
            // Stays null unless PreferredDeliveryDateTime is non-empty and parses. In that case
            // the parsed DateTime, not the raw text, is what goes to the procedure's
            // @PreferredDeliveryDateTime parameter.
            DateTime? PreferredDeliveryDateTime = null;

            try
            {
                // This runs before any header or field check, so it relies on LineItems and
                // AdditionalInfos being present in the request.
                SetOrderCodeOnShipmentOrder(shipmentOrderRequestData);
                // These header reads come before any validation. When RequestHeader is null the
                // first one throws, and the catch below returns FAILURE with an empty error code
                // and the exception text passed through GetUserException.
                g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
                g_Common.LogData("RequestHeader.RequestedDate : " + RequestHeader.RequestedDate);
                // Convert.ToString turns null fields into empty strings, so this log line can be
                // built even when optional fields are missing. The zone, region and area parts are
                // appended further down, and only for the objects that are present.
                string SLogDetails = "OrderNumber : " + Convert.ToString(shipmentOrderRequestData.OrderNumber) + ", DemandSequenceID : " + Convert.ToString(shipmentOrderRequestData.DemandSequenceID) +
                    ",ClientReferenceID : " + Convert.ToString(shipmentOrderRequestData.ClientReferenceID) + ",LPID : " + Convert.ToString(shipmentOrderRequestData.LPID) + ",CustomerName : " + Convert.ToString(shipmentOrderRequestData.CustomerName) +
                    ",Address : " + Convert.ToString(shipmentOrderRequestData.Address) + ",Country : " + Convert.ToString(shipmentOrderRequestData.Country) + ",City : " + Convert.ToString(shipmentOrderRequestData.City) +
                    ",Phone1 : " + Convert.ToString(shipmentOrderRequestData.Phone1) + ",Phone2 : " + Convert.ToString(shipmentOrderRequestData.Phone2) + ",OrderType : " + Convert.ToString(shipmentOrderRequestData.OrderType) +
                    ",Mode : " + Convert.ToString(shipmentOrderRequestData.Mode) + ",Currency : " + Convert.ToString(shipmentOrderRequestData.Currency) + ",CTSService : " + Convert.ToString(shipmentOrderRequestData.CTSService) +
                    ",CTSValue : " + Convert.ToString(shipmentOrderRequestData.CTSValue) + ",PreferredDeliveryDateTime : " + Convert.ToString(shipmentOrderRequestData.PreferredDeliveryDateTime) +
                    ",SourceSystem : " + Convert.ToString(shipmentOrderRequestData.SourceSystem) + ",WebRefNumber : " + Convert.ToString(shipmentOrderRequestData.WebRefNumber) +
                    ",AgentName : " + Convert.ToString(shipmentOrderRequestData.AgentName) + ",BasketID : " + Convert.ToString(shipmentOrderRequestData.BasketID);

                // The header checks run before any body check, and each branch returns at once. A
                // request missing both RequestedSystem and City therefore reports only ERRB0001,
                // never the city error.
                if (String.IsNullOrEmpty(RequestHeader.RequestedSystem))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0001";
                    response.ErrorDescription = "RequestedSystem Name is Required";
                    return response;
                }
                else if (string.IsNullOrEmpty(RequestHeader.TransactionID))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0002";
                    response.ErrorDescription = "TransactionID is Required";
                    return response;
                }
                else if (string.IsNullOrEmpty(shipmentOrderRequestData.City))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "City is Required";
                    return response;
                }
                else if (!string.IsNullOrEmpty(shipmentOrderRequestData.City))
                {
                    // The city must be one of seven fixed codes, compared case-insensitively
                    // through ToUpper. Example: "dxb" passes.
                    if (!(shipmentOrderRequestData.City.ToUpper() == EmirateStateCode.Dubai || shipmentOrderRequestData.City.ToUpper() == EmirateStateCode.AbuDhabi || shipmentOrderRequestData.City.ToUpper() == EmirateStateCode.Sharjah || shipmentOrderRequestData.City.ToUpper() == EmirateStateCode.Ajman
                          || shipmentOrderRequestData.City.ToUpper() == EmirateStateCode.Fujairah || shipmentOrderRequestData.City.ToUpper() == EmirateStateCode.RasAlKhaimah || shipmentOrderRequestData.City.ToUpper() == EmirateStateCode.UmmAlQuwain))
                    {

                        response.Status = CONST_strFailed;
                        response.ErrorCode = "ERRB0101";
                        response.ErrorDescription = "City is value is not matching with DXB,AUH,SHJ,AJM,FUJ,RAK,UAQ";
                        return response;
                    }

                }
                // The zone, region and area blocks are independent of each other, so any
                // combination of the three objects may be present. Each one both extends the log
                // line and fills the matching local strings sent to the procedure.
                if (shipmentOrderRequestData.DeliveryZone != null)
                {
                    SLogDetails = SLogDetails + ",DeliveryZoneCpde : " + shipmentOrderRequestData.DeliveryZone.ZoneCode + ",DeliveryZoneName : " + shipmentOrderRequestData.DeliveryZone.ZoneName;
                    ZoneCode = shipmentOrderRequestData.DeliveryZone.ZoneCode;
                    ZoneName = shipmentOrderRequestData.DeliveryZone.ZoneName;
                }
                if (shipmentOrderRequestData.DeliveryRegion != null)
                {
                    SLogDetails = SLogDetails + ",DeliveryRegionCode : " + shipmentOrderRequestData.DeliveryRegion.RegionCode + ",DeliveryRegionName : " + shipmentOrderRequestData.DeliveryRegion.RegionName;
                    RegionCode = shipmentOrderRequestData.DeliveryRegion.RegionCode;
                    RegionName = shipmentOrderRequestData.DeliveryRegion.RegionName;
                }

                if (shipmentOrderRequestData.DeliveryArea != null)
                {
                    SLogDetails = SLogDetails + ",DeliveryAreaCode : " + shipmentOrderRequestData.DeliveryArea.AreaCode + ",DeliveryAreaName : " + shipmentOrderRequestData.DeliveryArea.AreaName;
                    AreaCode = shipmentOrderRequestData.DeliveryArea.AreaCode;
                    AreaName = shipmentOrderRequestData.DeliveryArea.AreaName;
                }

                g_Common.LogData(SLogDetails);
                // The out header is given TransactionID and OrderNumber before the order-number
                // check. Every later failure therefore still echoes both values, including the
                // failure for a missing order number, which echoes the null or empty number as
                // received.
                ShipmentOrderResponseHeader.TransactionID = RequestHeader.TransactionID;
                ShipmentOrderResponseHeader.OrderNumber = shipmentOrderRequestData.OrderNumber;
                // This check and the preferred-date check share one if/else chain, so the date is
                // examined only after an order number is present. A request missing both reports
                // only ERRB0112.
                if (string.IsNullOrEmpty(shipmentOrderRequestData.OrderNumber))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0112";
                    response.ErrorDescription = "Order Number is Required";
                    return response;
                }
                else if (!String.IsNullOrEmpty(shipmentOrderRequestData.PreferredDeliveryDateTime))
                {
                    DateTime valPreferredDeliveryDateTime;
                    // DateTime.TryParse without a format provider uses the server's current
                    // culture. Which day-and-month orders are accepted therefore follows that
                    // culture, and text that parses under one culture may fail with ERRB0120 under
                    // another.
                    if (!DateTime.TryParse(shipmentOrderRequestData.PreferredDeliveryDateTime, out valPreferredDeliveryDateTime))
                    {
                        response.Status = CONST_strFailed;
                        response.ErrorCode = "ERRB0120";
                        response.ErrorDescription = "In-Valid Preferred Delivery Time";
                        return response;

                    }
                    else
                    {
                        PreferredDeliveryDateTime = valPreferredDeliveryDateTime;

                    }

                }
                if (String.IsNullOrEmpty(shipmentOrderRequestData.CustomerName))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0113";
                    response.ErrorDescription = "Customer Name is Required";
                    return response;
                }
                // Values go into XML attributes through SecurityElement.Escape, so quotes,
                // ampersands and angle brackets cannot break the markup. Numeric attributes are
                // produced by GConvert in the invariant culture and are not escaped.
                StringBuilder xmlOrderDetails = new StringBuilder();
                xmlOrderDetails.Append("<Root>");
                // An empty LineItems list adds no OrderItemDetails elements and is not rejected,
                // so the XML can hold only AdditionalInfos and OrderInformation. A null list would
                // already have thrown inside SetOrderCodeOnShipmentOrder.
                foreach (var row in shipmentOrderRequestData.LineItems)
                {
                    if (!string.IsNullOrEmpty(row.PreOrderLaunchDatetime))
                    {
                        DateTime tmpReturnDatetime;
                        // A parsed date is written back in the current culture's text form.
                        if (!DateTime.TryParse(row.PreOrderLaunchDatetime, out tmpReturnDatetime))
                        {
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0120";
                            response.ErrorDescription = "In-Valid Pre Order Launch Datetime";
                            return response;
                        }
                        row.PreOrderLaunchDatetime = Convert.ToString(tmpReturnDatetime);
                    }
                    // LineNumber is required only when TONumber is not exactly the empty string.
                    if (row.TONumber != "" && string.IsNullOrEmpty(row.LineNumber))
                    {
                        response.Status = CONST_strFailed;
                        response.ErrorCode = "ERRB0120";
                        response.ErrorDescription = "Line Number is Required";
                        return response;
                    }
                    // SecurityElement.Escape returns null for a null input, and string
                    // concatenation treats that null as empty. A line with no LineNumber, allowed
                    // when TONumber is empty, therefore produces LineNumber='' rather than
                    // failing.
                    xmlOrderDetails.Append("<OrderItemDetails LineNumber='" + SecurityElement.Escape(row.LineNumber) + "'");
                    xmlOrderDetails.Append(" QuantityOrdered='" + GConvert.ToInt32(row.QuantityOrdered) + "'");
                    xmlOrderDetails.Append(" SIC='" + SecurityElement.Escape(row.SIC) + "'");
                    xmlOrderDetails.Append(" UnitCost='" + GConvert.ToDecimal(row.UnitCost).ToString(CultureInfo.InvariantCulture) + "'");
                    xmlOrderDetails.Append(" SourceStoreCode='" + SecurityElement.Escape(row.SourceStoreCode) + "'");
                    xmlOrderDetails.Append(" DestinationStoreCode='" + SecurityElement.Escape(row.DestinationStoreCode) + "'");
                    xmlOrderDetails.Append(" TONumber='" + SecurityElement.Escape(row.TONumber) + "'");
                    xmlOrderDetails.Append(" Description='" + SecurityElement.Escape(row.Description) + "'");
                    xmlOrderDetails.Append(" OrderCode='" + SecurityElement.Escape(row.OrderCode) + "'");
                    xmlOrderDetails.Append(" WincashTOReference='" + SecurityElement.Escape(row.WincashTOReference) + "'");
                    xmlOrderDetails.Append(" BasketItemID='" + SecurityElement.Escape(row.BasketItemID) + "'");
                    xmlOrderDetails.Append(" MSISDN='" + SecurityElement.Escape(Convert.ToString(row.MSISDN)) + "'");
                    xmlOrderDetails.Append(" PreOrderLaunchDatetime='" + SecurityElement.Escape(Convert.ToString(row.PreOrderLaunchDatetime)) + "'");

                    xmlOrderDetails.Append(" />");
                }
                // Every AdditionalInfo needs a Name. The first one without a Name fails the whole
                // request before any database call.
                foreach (var row in shipmentOrderRequestData.AdditionalInfos)
                {
                    if (string.IsNullOrEmpty(row.Name))
                    {
                        response.Status = CONST_strFailed;
                        response.ErrorCode = "ERRB0111";
                        response.ErrorDescription = "Names details is required";
                        return response;
                    }
                    xmlOrderDetails.Append("<AdditionalInfos Name='" + SecurityElement.Escape(row.Name) + "'");
                    xmlOrderDetails.Append(" Value='" + SecurityElement.Escape(Convert.ToString(row.Value)) + "'");
                    xmlOrderDetails.Append(" />");
                }
                // The OrderInformation element is written only when SourceSystem is given.
                if (!string.IsNullOrEmpty(shipmentOrderRequestData.SourceSystem))
                {
                    xmlOrderDetails.Append("<OrderInformation SourceSystem='" + SecurityElement.Escape(shipmentOrderRequestData.SourceSystem) + "'");
                    xmlOrderDetails.Append(" />");
                }
                xmlOrderDetails.Append("</Root>");
                // The XML is logged before the cancel-or-save branch, so it also appears in the
                // log for cancel requests, even though that path never sends it.
                g_Common.LogData("Order Details XML : " + Convert.ToString(xmlOrderDetails));
                // An OrderType of "CANCEL", compared case-insensitively, sends the request to the
                // cancel procedure instead of insert or update. The line-item XML is still built
                // but not used on that path. OrderType must be non-null here or the catch below
                // handles the failure.
                if (shipmentOrderRequestData.OrderType.ToUpper() == CONST_strCancel)
                {
                    // RequiresNew opens a transaction apart from any ambient one, and
                    // TimeSpan.MaxValue removes the scope's own time limit. Complete is called
                    // only on success. If the scope is disposed without Complete, the procedure's
                    // work rolls back.
                    using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                    {
                        // The connection is opened inside the RequiresNew scope, so with default
                        // connection settings it enlists in that transaction, and the procedure's
                        // work commits or rolls back with the scope.
                        using (SqlConnection cnn = new SqlConnection(g_CnnString))
                        {
                            cnn.Open();
                            using (SqlCommand cmd = cnn.CreateCommand())
                            {
                                cmd.CommandText = "SpCancelLTMSOrderForAlridor";
                                cmd.CommandType = CommandType.StoredProcedure;
                                // A CommandTimeout of 0 means ADO.NET waits for the procedure
                                // without limit.
                                cmd.CommandTimeout = 0;
                                cmd.Parameters.AddWithValue("@OrderNumber", shipmentOrderRequestData.OrderNumber);
                                cmd.Parameters.AddWithValue("@CompanyUno", g_CompanyUno);
                                // Output parameters are added with their current values only so
                                // AddWithValue can infer a type. A boxed long gives a bigint
                                // parameter, and an empty string seeds the two text outputs, whose
                                // sizes are then set explicitly.
                                cmd.Parameters.AddWithValue("@OutParameter", g_OutParameter64).Direction = ParameterDirection.Output;
                                cmd.Parameters.AddWithValue("@OutParmeterOrderTrnUno", OutParmeterOrderTrnUno).Direction = ParameterDirection.Output;
                                SqlParameter pOutErrorMessage = cmd.Parameters.AddWithValue("@OutErrorMessage", g_ErrorMessage);
                                pOutErrorMessage.Direction = ParameterDirection.Output;
                                // Size -1 makes the output parameter nvarchar(max). Without it,
                                // the size would be inferred from the empty input value and the
                                // returned message could be truncated.
                                pOutErrorMessage.Size = -1;
                                SqlParameter pOutErrorCode = cmd.Parameters.AddWithValue("@OutErrorCode", errorcode);
                                pOutErrorCode.Direction = ParameterDirection.Output;
                                pOutErrorCode.Size = -1;
                                cmd.ExecuteNonQuery();
                                // Convert.ToInt64 on DBNull throws InvalidCastException. If the
                                // procedure leaves @OutParameter unset, the method ends in the
                                // catch with whatever errorcode was already read, which is still
                                // empty at this point, rather than in the failure branch below.
                                g_OutParameter64 = Convert.ToInt64(cmd.Parameters["@OutParameter"].Value);
                                OutParmeterOrderTrnUno = Convert.ToInt64(cmd.Parameters["@OutParmeterOrderTrnUno"].Value);
                                // Convert.ToString on DBNull returns an empty string, so a
                                // procedure that sets no message gives an empty g_ErrorMessage.
                                // That empty text is what GetUserException receives on the failure
                                // branch.
                                g_ErrorMessage = Convert.ToString(cmd.Parameters["@OutErrorMessage"].Value);
                                errorcode = Convert.ToString(cmd.Parameters["@OutErrorCode"].Value);
                                g_Common.LogData("Result OrderID: " + g_OutParameter64 + ",OrderUno:" + Convert.ToString(outOrderUno));
                                // For a cancel, success is judged only by a positive
                                // @OutParameter. LPRefNumber then echoes the order number, because
                                // the cancel path has no new reference to return.
                                if (g_OutParameter64 > 0 && g_OutParameter64 != null)
                                {
                                    // Complete only marks the scope. The actual commit happens
                                    // when the using block disposes the scope after the response
                                    // fields are set, so an exception thrown after this call and
                                    // before disposal would still roll the work back.
                                    updatedetail.Complete();
                                    if (g_OutParameter64 > 0 && g_OutParameter64 != null)
                                    {
                                        response.Status = CONST_strSuccess;
                                        ShipmentOrderResponseHeader.LPRefNumber = Convert.ToString(shipmentOrderRequestData.OrderNumber);
                                    }
                                    else
                                    {
                                        g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                                        response.Status = CONST_strFailed;
                                        response.ErrorCode = errorcode;
                                        response.ErrorDescription = g_ErrorMessage;
                                        return response;
                                    }
                                }
                                else
                                {
                                    // The procedure's message is passed through GetUserException
                                    // before it is returned, while the error code is returned
                                    // exactly as the procedure wrote it. The same pairing is used
                                    // in every procedure-failure branch of this class.
                                    g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                                    response.Status = CONST_strFailed;
                                    response.ErrorCode = errorcode;
                                    response.ErrorDescription = g_ErrorMessage;
                                    return response;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Same transaction rules as the cancel branch: commit only on success,
                    // otherwise roll back on dispose.
                    using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                    {
                        using (SqlConnection cnn = new SqlConnection(g_CnnString))
                        {
                            cnn.Open();
                            using (SqlCommand cmd = cnn.CreateCommand())
                            {
                                // This single procedure call receives every order field, the zone,
                                // region and area strings, the parsed preferred time, the basket
                                // id and the whole line-item XML. What it does with them is
                                // decided inside the procedure, not here.
                                cmd.CommandText = "SpInsUpdLTMSOrderForAlridor";
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandTimeout = 0;
                                cmd.Parameters.AddWithValue("@OrderNumber", shipmentOrderRequestData.OrderNumber);
                                cmd.Parameters.AddWithValue("@WebRefNumber", shipmentOrderRequestData.WebRefNumber);
                                cmd.Parameters.AddWithValue("@RequestedSystem", RequestHeader.RequestedSystem);
                                cmd.Parameters.AddWithValue("@DemandSequenceID", shipmentOrderRequestData.DemandSequenceID);
                                cmd.Parameters.AddWithValue("@ClientReferenceID", shipmentOrderRequestData.ClientReferenceID);
                                cmd.Parameters.AddWithValue("@CustomerName", shipmentOrderRequestData.CustomerName);
                                cmd.Parameters.AddWithValue("@Address", shipmentOrderRequestData.Address);
                                cmd.Parameters.AddWithValue("@Country", shipmentOrderRequestData.Country);
                                cmd.Parameters.AddWithValue("@City", shipmentOrderRequestData.City);
                                cmd.Parameters.AddWithValue("@Phone1", shipmentOrderRequestData.Phone1);
                                cmd.Parameters.AddWithValue("@Phone2", shipmentOrderRequestData.Phone2);
                                cmd.Parameters.AddWithValue("@Mode", shipmentOrderRequestData.Mode);
                                cmd.Parameters.AddWithValue("@AgentName", shipmentOrderRequestData.AgentName);
                                cmd.Parameters.AddWithValue("@CTSService", shipmentOrderRequestData.CTSService);
                                cmd.Parameters.AddWithValue("@CTSValue", GConvert.ToDecimal(shipmentOrderRequestData.CTSValue));
                                cmd.Parameters.AddWithValue("@Currency", shipmentOrderRequestData.Currency);
                                cmd.Parameters.AddWithValue("@OrderType", shipmentOrderRequestData.OrderType);
                                cmd.Parameters.AddWithValue("@ZoneCode", ZoneCode);
                                cmd.Parameters.AddWithValue("@ZoneName", ZoneName);
                                cmd.Parameters.AddWithValue("@RegionCode", RegionCode);
                                cmd.Parameters.AddWithValue("@RegionName", RegionName);
                                // Latitude and longitude go to the procedure as the request
                                // carries them. No zero or range check is applied on this path,
                                // unlike the coordinate checks in DriverEligibility.
                                cmd.Parameters.AddWithValue("@Latitude", shipmentOrderRequestData.DeliveryLocationLatitude);
                                cmd.Parameters.AddWithValue("@Longitude", shipmentOrderRequestData.DeliveryLocationLongitude);
                                cmd.Parameters.AddWithValue("@AccountNumber", shipmentOrderRequestData.AccountNumber);
                                cmd.Parameters.AddWithValue("@CompanyUno", g_CompanyUno);
                                // Convert.ToString on the StringBuilder yields its full text, so
                                // the complete Root document, line items, additional infos and the
                                // optional OrderInformation element, travels in this one
                                // parameter.
                                cmd.Parameters.AddWithValue("@XMLData", Convert.ToString(xmlOrderDetails));
                                cmd.Parameters.AddWithValue("@AreaCode", AreaCode);
                                cmd.Parameters.AddWithValue("@AreaName", AreaName);
                                cmd.Parameters.AddWithValue("@PreferredDeliveryDateTime", PreferredDeliveryDateTime);
                                cmd.Parameters.AddWithValue("@BasketID", shipmentOrderRequestData.BasketID);
                                cmd.Parameters.AddWithValue("@OutOrderUno", outOrderUno).Direction = ParameterDirection.Output;
                                cmd.Parameters.AddWithValue("@OutParameter", g_OutParameter64).Direction = ParameterDirection.Output;
                                cmd.Parameters.AddWithValue("@OutParmeterOrderTrnUno", OutParmeterOrderTrnUno).Direction = ParameterDirection.Output;
                                SqlParameter pOutErrorMessage = cmd.Parameters.AddWithValue("@OutErrorMessage", g_ErrorMessage);
                                pOutErrorMessage.Direction = ParameterDirection.Output;
                                pOutErrorMessage.Size = -1;
                                SqlParameter pOutErrorCode = cmd.Parameters.AddWithValue("@OutErrorCode", errorcode);
                                pOutErrorCode.Direction = ParameterDirection.Output;
                                pOutErrorCode.Size = -1;
                                cmd.ExecuteNonQuery();
                                outOrderUno = Convert.ToInt64(cmd.Parameters["@OutOrderUno"].Value);
                                g_OutParameter64 = Convert.ToInt64(cmd.Parameters["@OutParameter"].Value);
                                OutParmeterOrderTrnUno = Convert.ToInt64(cmd.Parameters["@OutParmeterOrderTrnUno"].Value);
                                g_ErrorMessage = Convert.ToString(cmd.Parameters["@OutErrorMessage"].Value);
                                errorcode = Convert.ToString(cmd.Parameters["@OutErrorCode"].Value);
                                g_Common.LogData("Result OrderID: " + g_OutParameter64 + ",OrderUno:" + Convert.ToString(outOrderUno));
                                // For an insert or update, success is judged by a positive
                                // @OutOrderUno. The LPRefNumber returned is @OutParameter, not the
                                // order number.
                                if (outOrderUno > 0 && outOrderUno != null)
                                {
                                    updatedetail.Complete();
                                    if (outOrderUno > 0 && outOrderUno != null)
                                    {
                                        response.Status = CONST_strSuccess;
                                        ShipmentOrderResponseHeader.LPRefNumber = Convert.ToString(g_OutParameter64);
                                    }
                                    else
                                    {
                                        g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                                        response.Status = CONST_strFailed;
                                        response.ErrorCode = errorcode;
                                        response.ErrorDescription = g_ErrorMessage;
                                        return response;
                                    }
                                }
                                else
                                {
                                    // Reached when @OutOrderUno is zero or negative. The scope is
                                    // disposed without Complete, so anything the procedure wrote
                                    // is rolled back, and the procedure's own code and message are
                                    // returned to the caller.
                                    g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                                    response.ErrorCode = errorcode;
                                    response.ErrorDescription = g_ErrorMessage;
                                    response.Status = CONST_strFailed;
                                    return response;
                                }

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures thrown by the procedure end here. ErrorCode keeps whatever the
                // procedure had returned so far, which is empty if the call itself threw.
                response.Status = CONST_strFailed;
                response.ErrorCode = errorcode;
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                response.ErrorCode = errorcode;
                response.ErrorDescription = g_ErrorMessage;
            }
            // Reached after a committed save or cancel, and after the catch. Every validation and
            // procedure failure above has already returned its response before this line.
            return response;
        }

        /// <summary>
        /// Cancels one order by its number through the table adapter and echoes that number in
        /// OrderCancelResponseHeader. Two output numbers decide the result: one controls the commit
        /// and the other controls the SUCCESS status, as the comment at the check explains.
        /// </summary>
        [WebMethod(Description = "To Cancel the Orders")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("OrderCancelResponseHeader", Direction = SoapHeaderDirection.Out)]

        public OrderCancelResponseData CancelOrder(OrderCancelRequestData OrderCancelRequestData)
        {
            OrderCancelResponseData response = new OrderCancelResponseData();
            long? outOrderUno = 0;
            long? OutParmeterOrderTrnUno = 0;
            string errorcode = string.Empty;
            g_CompanyUno = Common.CompanyUno;

            try
            {
                // The request is read here before any null check, so a null OrderCancelRequestData
                // throws on this line and the catch returns FAILURE with an empty error code.
                g_Common.LogData("OrderNumber : " + OrderCancelRequestData.OrderNumber +
                 ",ClientReferenceID : " + Convert.ToString(OrderCancelRequestData.ClientReferenceID) + ",Reason : " + Convert.ToString(OrderCancelRequestData.Reason)
                + ",Remarks : " + Convert.ToString(OrderCancelRequestData.Remarks));
                g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);

                // The header fields are copied before validation, so a failed request still echoes
                // its TransactionID and whatever order number it sent.
                OrderCancelResponseHeader.TransactionID = RequestHeader.TransactionID;
                OrderCancelResponseHeader.OrderNumber = OrderCancelRequestData.OrderNumber;

                if (string.IsNullOrEmpty(OrderCancelRequestData.OrderNumber))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "Order Number is Required";
                    return response;
                }

                // The table adapter wraps the same cancel procedure that ShipmentOrder calls
                // directly when OrderType is CANCEL.
                var adapter = new VelsaLia.ProceduresDsTableAdapters.ProceduresTa();

                using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                {
                    // The four outputs are passed by ref so the adapter can write the procedure's
                    // results back into them. The checks below read OutParmeterOrderTrnUno,
                    // g_OutParameter64, g_ErrorMessage and errorcode only after this call returns.
                    adapter.CancelLTMSOrderForAlridor(OrderCancelRequestData.OrderNumber, g_CompanyUno, ref g_OutParameter64, ref OutParmeterOrderTrnUno, ref g_ErrorMessage, ref errorcode);
                    g_Common.LogData("Result OrderID: " + g_OutParameter64 + "OrderUno:" + Convert.ToString(outOrderUno));

                    // The transaction commits when the order transaction number is positive.
                    // SUCCESS is reported only if @OutParameter is also positive. When it is not,
                    // the commit has already been made and FAILURE is still returned.
                    if (OutParmeterOrderTrnUno > 0)
                    {
                        updatedetail.Complete();
                        if (g_OutParameter64 > 0 && g_OutParameter64 != null)
                        {
                            response.Status = CONST_strSuccess;
                            OrderCancelResponseHeader.OrderNumber = OrderCancelRequestData.OrderNumber;
                        }
                        else
                        {
                            g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                            response.Status = CONST_strFailed;
                            response.ErrorCode = errorcode;
                            response.ErrorDescription = g_ErrorMessage;
                            return response;
                        }
                    }
                    else
                    {
                        g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                        response.Status = CONST_strFailed;
                        response.ErrorCode = errorcode;
                        response.ErrorDescription = g_ErrorMessage;
                        return response;
                    }
                }
            }
            catch (Exception ex)
            {
                response.Status = CONST_strFailed;
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                response.ErrorCode = errorcode;
                response.ErrorDescription = g_ErrorMessage;
            }
            return response;
        }
        /// <summary>
        /// Looks up the shipment status of one order and reports it in
        /// ShipmentStatusResponseHeader.Status, together with an IsUpdateAllowed value taken from
        /// the result row. No transaction scope is opened around this query.
        /// </summary>
        [WebMethod(Description = "To retrieve shipment status")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("ShipmentStatusResponseHeader", Direction = SoapHeaderDirection.Out)]
        public ShipmentStatusResponseData RetrieveShipmentStatus(ShipmentStatusRequestData shipmentStatusRequestData)
        {
            ShipmentStatusResponseData response = new ShipmentStatusResponseData();
            // These log calls run before the try block. A null RequestHeader or a null request
            // object therefore throws out of the method, and ASMX returns it as a SOAP fault
            // rather than as a FAILURE response.
            g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
            g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
            g_Common.LogData("shipmentStatusRequestData.OrderNumber : " + shipmentStatusRequestData.OrderNumber);
            g_Common.LogData("shipmentStatusRequestData.ClientReferenceID : " + shipmentStatusRequestData.ClientReferenceID);
            g_Common.LogData("shipmentStatusRequestData.LPID : " + shipmentStatusRequestData.LPID);
            g_Common.LogData("shipmentStatusRequestData.LPRefNumber : " + shipmentStatusRequestData.LPRefNumber);

            // LPRefNumber is echoed from the request, not looked up. The status lookup below uses
            // only the order number and the company.
            ShipmentStatusResponseHeader.TransactionID = RequestHeader.TransactionID;
            ShipmentStatusResponseHeader.OrderNumber = shipmentStatusRequestData.OrderNumber;
            ShipmentStatusResponseHeader.LPRefNumber = shipmentStatusRequestData.LPRefNumber;
            g_CompanyUno = Common.CompanyUno;
            try
            {
                if (string.IsNullOrEmpty(shipmentStatusRequestData.OrderNumber))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "Order Number is Required";
                    return response;
                }
                // The values are passed without parameter names, so they bind to the procedure's
                // parameters by position. Adding or reordering a procedure parameter requires the
                // same change here.
                var orderDetailsResult = ElraRen.GeneralClasses.SQLHelper.ExecuteDataset(g_CnnString, "SpGetLTMSOrderStatusForAlridor",
                    shipmentStatusRequestData.OrderNumber, g_CompanyUno);
                // When the procedure returns several rows, each one overwrites the header and
                // status, so the last row wins. When it returns no rows, Status is left unset.
                if (orderDetailsResult.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in orderDetailsResult.Tables[0].Rows)
                    {
                        // The Result column decides the outcome. ResultMessage is passed through
                        // as IsUpdateAllowed only on success; on failure IsUpdateAllowed is "N".
                        if (GConvert.ToBoolean(row["Result"]))
                        {
                            ShipmentStatusResponseHeader.IsUpdateAllowed = Convert.ToString(row["ResultMessage"]);
                            ShipmentStatusResponseHeader.Status = Convert.ToString(row["ShipmentStatus"]);
                            response.Status = CONST_strSuccess;
                        }
                        else
                        {
                            ShipmentStatusResponseHeader.IsUpdateAllowed = "N";
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0103";
                            response.ErrorDescription = "Order not Available";
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as a missing table, a missing column or a failed conversion,
                // is reported as Order not Available with IsUpdateAllowed set to N and an empty
                // status. The exception text is discarded.
                ShipmentStatusResponseHeader.IsUpdateAllowed = "N";
                response.Status = CONST_strFailed;
                response.ErrorCode = "ERRB0103";
                response.ErrorDescription = "Order not Available";
                ShipmentStatusResponseHeader.Status = string.Empty;
            }
            return response;
        }

        /// <summary>
        /// Checks a batch of item masters with optional serial-number rows and writes them through
        /// the inventory-items procedure in one transaction. Either the whole batch is accepted, or
        /// the first invalid item or the procedure's failure is reported.
        /// </summary>
        [WebMethod(Description = "To Insert Item Master")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("MaterialMasterOrderResponseHeader", Direction = SoapHeaderDirection.Out)]
        public MaterialMasterOrderResponseData MaterialMasterOrder(MaterialMasterOrderRequestData materialMasterOrderRequestData)
        {
            MaterialMasterOrderResponseData response = new MaterialMasterOrderResponseData();
            try
            {
                g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
                MaterialMasterOrderResponseHeader.TransactionID = RequestHeader.TransactionID;
                g_CompanyUno = Common.CompanyUno;

                // Each item becomes a MaterialMasterItemDetails element followed at once by its
                // own serial elements, so the XML keeps the request's order: item A, A's serials,
                // item B, B's serials.
                System.Text.StringBuilder xmlItemMasterDetails = new System.Text.StringBuilder();
                xmlItemMasterDetails.Append("<Root>");

                // Each item master must have both a SKU and a Description. The first invalid item
                // fails the whole batch before anything is written.
                foreach (var row in materialMasterOrderRequestData.ItemMasters)
                {
                    // The case where both values are missing is tested before either one alone, so
                    // it gets its own code, ERRB0108. The single-field cases then use ERRB0109 for
                    // SKU and ERRB0110 for Description.
                    if (string.IsNullOrEmpty(row.SKU) && string.IsNullOrEmpty(row.Description))
                    {
                        response.Status = CONST_strFailed;
                        response.ErrorCode = "ERRB0108";
                        response.ErrorDescription = "SKU and Description details are required";
                        return response;
                    }
                    else if (string.IsNullOrEmpty(row.SKU))
                    {
                        response.Status = CONST_strFailed;
                        response.ErrorCode = "ERRB0109";
                        response.ErrorDescription = "SKU details is required";
                        return response;
                    }
                    else if (string.IsNullOrEmpty(row.Description))
                    {
                        response.Status = CONST_strFailed;
                        response.ErrorCode = "ERRB0110";
                        response.ErrorDescription = "Description details is required";
                        return response;
                    }
                    else if (row.ItemMasterDataDetails != null && row.ItemMasterDataDetails.Count > ListMaximumCount)
                    {
                        // The limit is applied to each item separately, not to the batch. With the
                        // default of 150, an item carrying 151 serial rows fails, while two items
                        // with 150 rows each pass and send 300 serial elements in total.
                        response.Status = CONST_strFailed;
                        response.ErrorCode = "ERRB0111";
                        response.ErrorDescription = "ItemMasterDataDetails list count " + Convert.ToString(ListMaximumCount) + " Exceeed";
                        return response;
                    }

                    xmlItemMasterDetails.Append("<MaterialMasterItemDetails SKU='" + SecurityElement.Escape(row.SKU) + "'");
                    xmlItemMasterDetails.Append(" Description='" + SecurityElement.Escape(row.Description) + "'");
                    xmlItemMasterDetails.Append(" HSCode='" + SecurityElement.Escape(row.HSCode) + "'");
                    xmlItemMasterDetails.Append(" UPC='" + SecurityElement.Escape(row.UPC) + "'");
                    // SerialCount and SerialLength are passed through as escaped text. No numeric
                    // check is made here, so any conversion is left to the procedure.
                    xmlItemMasterDetails.Append(" SerialCount='" + SecurityElement.Escape(row.SerialCount) + "'");
                    xmlItemMasterDetails.Append(" SerialLength='" + SecurityElement.Escape(row.SerialLength) + "'");
                    xmlItemMasterDetails.Append(" Group='" + SecurityElement.Escape(row.Group) + "'");
                    xmlItemMasterDetails.Append(" SubGroup='" + SecurityElement.Escape(row.SubGroup) + "'");
                    xmlItemMasterDetails.Append(" />");

                    if (row.ItemMasterDataDetails != null)
                    {
                        foreach (var itemMasterDataRows in row.ItemMasterDataDetails)
                        {
                            // Each serial row repeats the parent SKU, so the procedure can link it
                            // to its item master.
                            xmlItemMasterDetails.Append("<MaterialMasterSerialNumberDetails SerialNumber='" + SecurityElement.Escape(itemMasterDataRows.SerialNumber) + "'");
                            xmlItemMasterDetails.Append(" SKU='" + SecurityElement.Escape(row.SKU) + "'");
                            xmlItemMasterDetails.Append(" ItemDetails='" + SecurityElement.Escape(itemMasterDataRows.ItemDetails) + "'");
                            xmlItemMasterDetails.Append(" ToStoreID='" + SecurityElement.Escape(itemMasterDataRows.ToStoreID) + "'");
                            xmlItemMasterDetails.Append(" />");
                        }
                    }
                }
                xmlItemMasterDetails.Append("</Root>");
                g_Common.LogData("Material Master Item Details XML : " + Convert.ToString(xmlItemMasterDetails));
                var adapter = new VelsaLia.ProceduresDsTableAdapters.ProceduresTa();

                using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                {
                    // The acting user is the fixed g_UserUno. This procedure returns only a number
                    // and a message through ref, with no error-code output, which is why the
                    // failure branch below uses a fixed code.
                    adapter.InfInsUpdMstInventoryItems(g_UserUno, g_CompanyUno, Convert.ToString(xmlItemMasterDetails),
                                                        ref g_OutParameter64, ref g_ErrorMessage);
                    g_Common.LogData("Result LogItemUno: " + g_OutParameter64);

                    // A positive @OutParameter, the log item number, is the only success test.
                    // That number is returned in the header's TransactionID field in place of the
                    // caller's TransactionID.
                    if (g_OutParameter64 > 0)
                    {
                        updatedetail.Complete();
                        response.Status = CONST_strSuccess;
                        MaterialMasterOrderResponseHeader.TransactionID = Convert.ToString(g_OutParameter64);
                    }
                    else
                    {
                        // Every non-positive result reports ERRB0110 with the procedure's message,
                        // because this call has no error-code output. The same code is used in the
                        // catch, so callers cannot tell a procedure failure from an exception by
                        // code alone.
                        g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                        response.Status = CONST_strFailed;
                        response.ErrorCode = "ERRB0110";
                        response.ErrorDescription = g_ErrorMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                response.Status = CONST_strFailed;
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                response.ErrorCode = "ERRB0110";
                response.ErrorDescription = g_ErrorMessage;
            }
            return response;
        }
        /// <summary>
        /// Returns one list element per result row. Each element describes either a delivered
        /// serial line or the reason the order cannot be acknowledged, so callers read the outcome
        /// from each element rather than from a single status.
        /// </summary>
        [WebMethod(Description = "To retrieve Order Delivery Acknowledgement status")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("ShipmentOrderResponseHeader", Direction = SoapHeaderDirection.Out)]
        public List<OrderDeliveryAcknowledgmentResponseData> GetOrderDeliveryAcknowledgement(ShipmentAcknowledgementStatusRequestData shipmentStatusRequestData)
        {
            g_CompanyUno = Common.CompanyUno;
            List<OrderDeliveryAcknowledgmentResponseData> response = new List<OrderDeliveryAcknowledgmentResponseData>();
            // As in RetrieveShipmentStatus, these reads run before the try block, so a null header
            // or request leaves the method as a SOAP fault instead of a failure element.
            g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
            g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
            g_Common.LogData("ShipmentAcknowledgementStatusRequestData.OrderNumber : " + shipmentStatusRequestData.OrderNumber);

            try
            {
                if (string.IsNullOrEmpty(shipmentStatusRequestData.OrderNumber))
                {
                    OrderDeliveryAcknowledgmentResponseData responseItems = new OrderDeliveryAcknowledgmentResponseData();
                    // The order number is copied even though it is null or empty here, so the
                    // failure element echoes exactly what was sent.
                    responseItems.OrderNumber = shipmentStatusRequestData.OrderNumber;
                    responseItems.Status = CONST_strFailed;
                    responseItems.ErrorCode = "ERRB0101";
                    responseItems.ErrorDescription = "Order Number is Required";
                    response.Add(responseItems);

                    // Validation failures come back as a one-element list, so callers must check
                    // each element's Status.
                    return response;
                }
                var orderDetailsResult = SQLHelper.ExecuteDataset(g_CnnString, "SpGetLTMSOrderDeliveryAcknowledgementForAlridor"
                                             , shipmentStatusRequestData.OrderNumber, g_CompanyUno);
                // When the procedure returns no rows, nothing is added and the caller receives an
                // empty list, not a failure element.
                if (orderDetailsResult.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in orderDetailsResult.Tables[0].Rows)
                    {
                        // A row with a positive InventoryItemDetailUno is a delivered serial line.
                        // A row without one is a status row. For a status row, an existing order
                        // whose OrderStatusUno is not 4 is reported as "not in Delivery Completed
                        // Status", and anything else as "Order not Available".
                        if (Convert.ToInt64(row["InventoryItemDetailUno"]) > 0)
                        {
                            // Serial-line elements leave Status, ErrorCode and ErrorDescription
                            // unset. Only the status-row and failure elements fill those fields.
                            OrderDeliveryAcknowledgmentResponseData tmpresponseItems = new OrderDeliveryAcknowledgmentResponseData();
                            tmpresponseItems.OrderNumber = shipmentStatusRequestData.OrderNumber;
                            tmpresponseItems.SerialNumber = Convert.ToString(row["SerialNumber"]);
                            tmpresponseItems.ItemDetails = Convert.ToString(row["Description"]);
                            tmpresponseItems.OrderItemStatusName = Convert.ToString(row["OrderItemStatusName"]);
                            response.Add(tmpresponseItems);
                        }
                        else
                        {
                            OrderDeliveryAcknowledgmentResponseData tmpresponseItems = new OrderDeliveryAcknowledgmentResponseData();
                            tmpresponseItems.OrderNumber = shipmentStatusRequestData.OrderNumber;
                            // Convert.ToInt64 on a DBNull OrderUno or OrderStatusUno throws, so a
                            // status row missing either column ends in the catch, which appends
                            // one more failure element after any elements already added.
                            if (Convert.ToInt64(row["OrderUno"]) > 0 && Convert.ToInt64(row["OrderStatusUno"]) != 4)
                            {
                                tmpresponseItems.Status = CONST_strFailed;
                                tmpresponseItems.ErrorCode = "ERRB0104";
                                tmpresponseItems.ErrorDescription = "Order not in Delivery Completed Status";
                                response.Add(tmpresponseItems);
                            }
                            else
                            {
                                tmpresponseItems.Status = CONST_strFailed;
                                tmpresponseItems.ErrorCode = "ERRB0103";
                                tmpresponseItems.ErrorDescription = "Order not Available";
                                response.Add(tmpresponseItems);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is passed through GetUserException into g_ErrorMessage but
                // is not returned. The element carries only fixed text and no OrderNumber, and it
                // is appended after any elements built before the failure.
                OrderDeliveryAcknowledgmentResponseData tmpresponseItems = new OrderDeliveryAcknowledgmentResponseData();
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                tmpresponseItems.Status = CONST_strFailed;
                tmpresponseItems.ErrorCode = "ERRB0103";
                tmpresponseItems.ErrorDescription = "Order not Available";
                response.Add(tmpresponseItems);
            }
            return response;
        }
        /// <summary>
        /// Flattens a list of transfer requests, each holding its own item list, into one XML
        /// string. All items are recorded through one procedure call in a single transaction, and
        /// the procedure's number comes back as TransactionID.
        /// </summary>
        [WebMethod(Description = "To Transferred Inventory Item")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("TransferInventoryItemsResponseHeader", Direction = SoapHeaderDirection.Out)]

        public TransferredInventoryItemResponseData TransferInventoryItem(List<TransferredInventoryItemRequestData> LstTransferredInventoryItemRequestData)
        {
            TransferredInventoryItemResponseData response = new TransferredInventoryItemResponseData();
            string errorcode = string.Empty;
            try
            {
                g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);


                // Set to the caller's TransactionID first. It is replaced with the procedure's
                // number only on success, so a failure still echoes the caller's value.
                TransferInventoryItemsResponseHeader.TransactionID = RequestHeader.TransactionID;
                g_CompanyUno = Common.CompanyUno;



                System.Text.StringBuilder xmlTransferInventoryItemDetails = new System.Text.StringBuilder();
                xmlTransferInventoryItemDetails.Append("<Root>");
                // A null outer list, or a null TransferredInventoryItems in any row, throws here
                // or in the inner loop, and the catch reports FAILURE with an empty error code.
                foreach (var row in LstTransferredInventoryItemRequestData)
                {
                    // Every item of every row is checked before the procedure is called. The first
                    // item missing a SKU, serial number or TO number stops the whole batch, so
                    // nothing is sent for valid items either.
                    for (int i = 0; i < row.TransferredInventoryItems.Count; i++)
                    {
                        if (string.IsNullOrEmpty(row.TransferredInventoryItems[i].SKU))
                        {
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0109";
                            response.ErrorDescription = "SKU details is required";
                            return response;
                        }
                        else if (string.IsNullOrEmpty(row.TransferredInventoryItems[i].SerialNumber))
                        {
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0116";
                            response.ErrorDescription = "Serial Number details are required";
                            return response;
                        }
                        else if (string.IsNullOrEmpty(row.TransferredInventoryItems[i].TONumber))
                        {
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0117";
                            response.ErrorDescription = "Transfer of Order Number details are required";
                            return response;
                        }

                        // OrderNumber and ClientReferenceID come from the outer request row; the
                        // item fields come from the inner list.
                        xmlTransferInventoryItemDetails.Append("<TransferInventoryItemDetails OrderNumber='" + SecurityElement.Escape(row.OrderNumber) + "'");
                        xmlTransferInventoryItemDetails.Append(" ClientReferenceID='" + SecurityElement.Escape(row.ClientReferenceID) + "'");
                        xmlTransferInventoryItemDetails.Append(" SKU='" + SecurityElement.Escape(row.TransferredInventoryItems[i].SKU) + "'");
                        xmlTransferInventoryItemDetails.Append(" Description='" + SecurityElement.Escape(row.TransferredInventoryItems[i].Description) + "'");
                        xmlTransferInventoryItemDetails.Append(" SerialNumber='" + SecurityElement.Escape(row.TransferredInventoryItems[i].SerialNumber) + "'");
                        xmlTransferInventoryItemDetails.Append(" TONumber='" + SecurityElement.Escape(row.TransferredInventoryItems[i].TONumber) + "'");
                        // bool.ToString gives "True" or "False" with a capital letter, which is
                        // the exact text the procedure receives. It is not escaped because neither
                        // word contains characters that need escaping.
                        xmlTransferInventoryItemDetails.Append(" CancelSerialAssignment='" + GConvert.ToBoolean(row.TransferredInventoryItems[i].CancelSerialAssignement).ToString() + "'");
                        xmlTransferInventoryItemDetails.Append(" ItemReferenceNumber1='" + SecurityElement.Escape(row.TransferredInventoryItems[i].ItemReferenceNumber1) + "'");
                        xmlTransferInventoryItemDetails.Append(" ItemReferenceNumber2='" + SecurityElement.Escape(row.TransferredInventoryItems[i].ItemReferenceNumber2) + "'");
                        xmlTransferInventoryItemDetails.Append(" />");
                    }
                }

                xmlTransferInventoryItemDetails.Append("</Root>");

                g_Common.LogData("Transfer Inventory Item Details XML : " + Convert.ToString(xmlTransferInventoryItemDetails));
                var adapter = new VelsaLia.ProceduresDsTableAdapters.ProceduresTa();

                using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                {
                    // Unlike the item-master call, this procedure also returns an error code
                    // through ref, and that code is what the failure branch reports.
                    adapter.InfInsMstTransferredInventoryItems(g_UserUno, g_CompanyUno, Convert.ToString(xmlTransferInventoryItemDetails),
                                                        ref g_OutParameter64, ref g_ErrorMessage, ref errorcode);
                    g_Common.LogData("Result TransferredInventoryItemUno: " + g_OutParameter64);

                    // As with the item master, only a positive @OutParameter commits, and that
                    // number goes into the header's TransactionID.
                    if (g_OutParameter64 > 0)
                    {
                        updatedetail.Complete();
                        response.Status = CONST_strSuccess;
                        TransferInventoryItemsResponseHeader.TransactionID = Convert.ToString(g_OutParameter64);
                    }
                    else
                    {
                        g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                        response.Status = CONST_strFailed;
                        response.ErrorCode = errorcode;
                        response.ErrorDescription = g_ErrorMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                response.Status = CONST_strFailed;
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                response.ErrorCode = errorcode;
                response.ErrorDescription = g_ErrorMessage;
            }
            return response;
        }
        /// <summary>
        /// Returns the orders assigned to one driver for one delivery date, with one element per
        /// result row. It always returns at least one element, because every failure path adds a
        /// failure element.
        /// </summary>
        [WebMethod(Description = "To Get Driver Delivery Order List")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("ShipmentOrderResponseHeader", Direction = SoapHeaderDirection.Out)]

        public List<DriverDeliveryOrderListResponseData> DriverDeliveryOrderList(DriverDeliveryOrderListRequestData driverDeliveryRequest)
        {
            List<DriverDeliveryOrderListResponseData> responseData = new List<DriverDeliveryOrderListResponseData>();
            // This one variable serves as the failure element and as the last element built in the
            // loop. The audit text at the end reads its fields, so after several rows the audit
            // describes only the last row's outcome.
            DriverDeliveryOrderListResponseData response = new DriverDeliveryOrderListResponseData();
            string tagName = string.Empty;
            string requestData = string.Empty;
            string MethodName = string.Empty;
            g_CompanyUno = Common.CompanyUno;

            try
            {
                // A null request is reported with the order-number message and the same ERRB0101
                // code used for a missing DeliveredBy, so the two cases differ only in their
                // description.
                if (driverDeliveryRequest == null)
                {
                    response.OrderNumber = string.Empty;
                    response.OrderStatus = string.Empty;
                    response.ResponseStatus = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "Order Number is Required";
                    responseData.Add(response);
                }
                else if (string.IsNullOrEmpty(driverDeliveryRequest.DeliveredBy))
                {
                    response.OrderNumber = string.Empty;
                    response.OrderStatus = string.Empty;
                    response.ResponseStatus = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "DeliveredBy is Required";
                    responseData.Add(response);
                }
                else
                {
                    g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                    g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
                    requestData = "DriverDeliveryOrderList - DeliveredBy: " + driverDeliveryRequest.DeliveredBy + ",DeliveredDate:" + Convert.ToString(driverDeliveryRequest.DeliveryDate);
                    g_Common.LogData(requestData);
                    MethodName = MethodBase.GetCurrentMethod().Name;
                    // DeliveredBy, the delivery date as received and the company number bind to
                    // the procedure by position, in that order.
                    var orderDetailsResult = SQLHelper.ExecuteDataset(g_CnnString, "SpInfUpdLTMSDriverDeliveryOrderListForDTLS", driverDeliveryRequest.DeliveredBy, driverDeliveryRequest.DeliveryDate, g_CompanyUno);
                    if (orderDetailsResult.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow rowItem in orderDetailsResult.Tables[0].Rows)
                        {
                            // A row with a positive TripUno is an assigned order. Other rows are
                            // reported as "Order Not Found".
                            response = new DriverDeliveryOrderListResponseData();
                            if (Convert.ToInt64(rowItem["TripUno"]) > 0)
                            {
                                response.OrderNumber = Convert.ToString(rowItem["ClientOrderNumber"]);
                                // Convert.ToDateTime throws on DBNull. A row without
                                // DeliveryDateTime therefore sends the method to the catch, which
                                // fills this partly built element with failure text and appends it
                                // after the elements already added.
                                response.DeliveryTime = Convert.ToDateTime(rowItem["DeliveryDateTime"]);
                                response.CustomerName = Convert.ToString(rowItem["CustomerName"]);
                                response.OrderStatus = Convert.ToString(rowItem["OrderStatusName"]);
                                response.ResponseStatus = CONST_strSuccess;
                                response.ErrorCode = string.Empty;
                                response.ErrorDescription = string.Empty;
                                responseData.Add(response);
                            }
                            else
                            {
                                response.OrderNumber = string.Empty;
                                response.OrderStatus = string.Empty;
                                response.ResponseStatus = CONST_strFailed;
                                response.ErrorCode = "ERRB0102";
                                response.ErrorDescription = "Order Not Found";
                                responseData.Add(response);
                            }
                        }
                    }
                    else
                    {
                        // Reached when the procedure returns no rows at all. This is the same
                        // failure code and text as a row without a positive TripUno.
                        response.OrderNumber = string.Empty;
                        response.OrderStatus = string.Empty;
                        response.ResponseStatus = CONST_strFailed;
                        response.ErrorCode = "ERRB0102";
                        response.ErrorDescription = "Order Not Found";
                        responseData.Add(response);
                    }
                }
            }
            catch (Exception)
            {
                // Every exception, from the database or from a conversion, is reported as
                // DeliveredBy Not Found under ERRB0101, and the exception text is discarded.
                response.OrderNumber = string.Empty;
                response.OrderStatus = string.Empty;
                response.ResponseStatus = CONST_strFailed;
                response.ErrorCode = "ERRB0101";
                response.ErrorDescription = "DeliveredBy Not Found";
                responseData.Add(response);
            }
            // The audit runs on every exit path of this method, including validation failures. On
            // those paths requestData and MethodName are still empty strings.
            tagName = " Status:" + response.ResponseStatus + ",ErrorCode: " + response.ErrorCode + ",ErrorDescription:" + response.ErrorDescription;
            g_Common.LogData(tagName);
            OrderTransferData(tagName, requestData, MethodName, g_CompanyUno);
            return responseData;
        }

        /// <summary>
        /// Checks and saves one store record with its optional zone, region and coordinates,
        /// commits only on a positive result, then writes an audit row with the request and
        /// outcome.
        /// </summary>
        [WebMethod(Description = "Store Master Details")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("ShipmentOrderResponseHeader", Direction = SoapHeaderDirection.Out)]
        public StoreMasterResponseData StoreMaster(StoreMasterRequestData storeMasterData)
        {
            StoreMasterResponseData response = new StoreMasterResponseData();
            string errorCode = string.Empty;
            string tagName = string.Empty;
            string requestData = string.Empty;
            string MethodName = string.Empty;
            g_CompanyUno = Common.CompanyUno;

            // The zone and region strings default to empty, so a missing StoreLocationZone or
            // StoreLocationRegion reaches the procedure as empty strings rather than nulls.
            string StoreRegionCode = string.Empty;
            string StoreRegionName = string.Empty;
            string StoreZoneCode = string.Empty;
            string StoreZoneName = string.Empty;
            try
            {
                // The checks run in order and stop at the first failure, so only one error is
                // returned.
                if (storeMasterData == null)
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "StoreCode is Required";
                }
                else if (string.IsNullOrEmpty(storeMasterData.StoreCode))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "StoreCode is Required";
                }
                else if (string.IsNullOrEmpty(storeMasterData.StoreName))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0102";
                    response.ErrorDescription = "StoreName is Required";
                }
                else if (string.IsNullOrEmpty(storeMasterData.StoreStatus))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0103";
                    response.ErrorDescription = "StoreStatus is Required";
                }
                else
                {
                    if (storeMasterData.StoreLocationZone != null)
                    {
                        StoreZoneCode = storeMasterData.StoreLocationZone.ZoneCode;
                        StoreZoneName = storeMasterData.StoreLocationZone.ZoneName;
                    }
                    if (storeMasterData.StoreLocationRegion != null)
                    {
                        StoreRegionCode = storeMasterData.StoreLocationRegion.RegionCode;
                        StoreRegionName = storeMasterData.StoreLocationRegion.RegionName;
                    }
                    g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                    g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
                    requestData = "StoreMaster - StoreID: " + storeMasterData.StoreCode + ",StoreName:" + storeMasterData.StoreName + ",StoreStatus:" + storeMasterData.StoreStatus +
                                  ", RegionCode:" + StoreRegionCode + ", RegionName:" + StoreRegionName + ", ZoneCode:" + StoreZoneCode + ", ZoneName:" + StoreZoneName + ", Latitude:" + storeMasterData.StoreLocationLatitude +
                                  ", Longitude:" + storeMasterData.StoreLocationLongitude;
                    g_Common.LogData(requestData);
                    MethodName = MethodBase.GetCurrentMethod().Name;
                    var adapter = new VelsaLia.ProceduresDsTableAdapters.ProceduresTa();
                    using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                    {
                        adapter.InfUpdLTMSStoreMasterForDTLS(storeMasterData.StoreCode, storeMasterData.StoreName, storeMasterData.StoreStatus, StoreRegionCode,
                                                            StoreRegionName, StoreZoneCode, StoreZoneName, Convert.ToDouble(storeMasterData.StoreLocationLatitude),
                                                            Convert.ToDouble(storeMasterData.StoreLocationLongitude), g_CompanyUno, ref g_OutParameter64, ref errorCode, ref g_ErrorMessage);
                        // The commit happens only when the procedure returns a positive
                        // @OutParameter. Any other value rolls back when the scope is disposed.
                        if (g_OutParameter64 > 0)
                        {
                            updatedetail.Complete();
                            response.Status = CONST_strSuccess;
                            response.ErrorCode = string.Empty;
                            response.ErrorDescription = string.Empty;
                        }
                        else
                        {
                            g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                            response.Status = CONST_strFailed;
                            response.ErrorCode = errorCode;
                            response.ErrorDescription = g_ErrorMessage;
                            // This return leaves the method before the audit lines at the end. A
                            // procedure-reported failure therefore writes no audit row, while
                            // validation failures, exceptions and the success path do.
                            return response;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.Status = CONST_strFailed;
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                response.ErrorCode = errorCode;
                response.ErrorDescription = g_ErrorMessage;
            }
            // storeMasterData may be null here because the null-request branch also reaches this
            // point; the conditional guards the StoreCode read.
            tagName = " Store Code: " + (storeMasterData != null ? storeMasterData.StoreCode : null) + ",Status:" + response.Status + ",ErrorCode: " + response.ErrorCode + ",ErrorDescription:" + response.ErrorDescription;
            g_Common.LogData(tagName);
            OrderTransferData(tagName, requestData, MethodName, g_CompanyUno);
            return response;
        }

        /// <summary>
        /// Closes an order with its delivery time, status, deliverer, remarks, two references and
        /// optional proof-of-delivery documents. It commits on a positive result and then writes an
        /// audit row of the request and outcome.
        /// </summary>
        [WebMethod(Description = "Order Closure Details")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("ShipmentOrderResponseHeader", Direction = SoapHeaderDirection.Out)]
        public OrderClosureResponseData OrderClosure(OrderClosureRequestData orderClosureData)
        {
            OrderClosureResponseData response = new OrderClosureResponseData();
            string errorCode = string.Empty;
            string tagName = string.Empty;
            string requestData = string.Empty;
            string MethodName = string.Empty;
            g_CompanyUno = Common.CompanyUno;
            try
            {
                if (orderClosureData == null)
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "OrderNumber is Required";
                }
                else if (string.IsNullOrEmpty(orderClosureData.OrderNumber))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "OrderNumber is Required";
                }
                else if (string.IsNullOrEmpty(orderClosureData.DeliveredBy))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0102";
                    response.ErrorDescription = "DeliveredBy is Required";
                }
                else if (string.IsNullOrEmpty(orderClosureData.DeliveryStatus))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0103";
                    response.ErrorDescription = "DeliveryStatus is Required";
                }
                else
                {
                    // An unparsable DeliveryTime throws here and is reported through the catch,
                    // before any database call.
                    var DeliveryTime = Convert.ToDateTime(orderClosureData.DeliveryTime);
                    g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                    g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
                    MethodName = MethodBase.GetCurrentMethod().Name;
                    System.Text.StringBuilder xmlDocumentDetails = new System.Text.StringBuilder();
                    xmlDocumentDetails.Append("<Root>");
                    // Proof-of-delivery documents are optional. With none, an empty Root element
                    // is sent.
                    if (orderClosureData.PODDetails != null)
                    {
                        foreach (var row in orderClosureData.PODDetails)
                        {
                            // Each document, including the DocumentFile content string, becomes
                            // escaped XML attributes. Because requestData appends this same XML,
                            // the document content also appears in the log line and the audit text
                            // below.
                            xmlDocumentDetails.Append("<VelrerexDocumentDetails DocumentName='" + SecurityElement.Escape(row.DocumentName) + "'");
                            xmlDocumentDetails.Append(" DocumentNumber='" + SecurityElement.Escape(row.DocumentNumber) + "'");
                            xmlDocumentDetails.Append(" DocumentFile='" + SecurityElement.Escape(row.DocumentFile) + "'");
                            // DocumentType is written as an integer and not escaped. A value that
                            // does not convert throws.
                            xmlDocumentDetails.Append(" DocumentType='" + Convert.ToInt32(row.DocumentType) + "'");
                            xmlDocumentDetails.Append(" DocumentExtension='" + SecurityElement.Escape(row.DocumentFileExtension) + "'");
                            xmlDocumentDetails.Append(" />");
                        }
                    }
                    xmlDocumentDetails.Append("</Root>");
                    // requestData is filled only on this path. The validation-failure paths send
                    // an empty request text to the audit, and so do exceptions thrown before this
                    // line.
                    requestData = "OrderClosure - OrderNumber: " + orderClosureData.OrderNumber + ",DeliveredBy:" + orderClosureData.DeliveredBy + ",DeliveryStatus:" + orderClosureData.DeliveryStatus + ",DeliveryTime:" + Convert.ToString(orderClosureData.DeliveryTime)
                                  + ", Remarks: " + orderClosureData.Remarks + ", Reference1 :" + orderClosureData.Reference1 + " , Reference2 :" + orderClosureData.Reference2 + ", DocumentDetails :" + xmlDocumentDetails;
                    g_Common.LogData(requestData);
                    var adapter = new VelsaLia.ProceduresDsTableAdapters.ProceduresTa();
                    using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                    {
                        // DeliveryTime here is the DateTime converted above, not the raw request
                        // value, so the procedure always receives a typed date.
                        adapter.InfUpdLTMSOrderClosureForDTLS(orderClosureData.OrderNumber, DeliveryTime, orderClosureData.DeliveryStatus, orderClosureData.DeliveredBy, orderClosureData.Remarks, orderClosureData.Reference1, orderClosureData.Reference2,
                                                                g_CompanyUno, Convert.ToString(xmlDocumentDetails), ref g_OutParameter64, ref errorCode, ref g_ErrorMessage);

                        if (g_OutParameter64 > 0)
                        {
                            updatedetail.Complete();
                            response.Status = CONST_strSuccess;
                            response.ErrorCode = string.Empty;
                            response.ErrorDescription = string.Empty;
                        }
                        else
                        {
                            g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                            response.Status = CONST_strFailed;
                            response.ErrorCode = errorCode;
                            response.ErrorDescription = g_ErrorMessage;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text, after GetUserException, becomes the description, while the
                // code stays empty unless the procedure had already returned one.
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                response.Status = CONST_strFailed;
                response.ErrorCode = errorCode;
                response.ErrorDescription = g_ErrorMessage;
            }
            // Guarded for the same reason: the null-request path still reaches the audit.
            tagName = " Order Number: " + (orderClosureData != null ? orderClosureData.OrderNumber : null) + ",Status:" + response.Status + ",ErrorCode: " + response.ErrorCode + ",ErrorDescription:" + response.ErrorDescription;
            g_Common.LogData(tagName);
            OrderTransferData(tagName, requestData, MethodName, g_CompanyUno);
            return response;
        }

        /// <summary>
        /// Returns the line items of an order reference and courier bag, each with its additional
        /// infos and serial numbers, built from three result tables. The SOAP response element is
        /// renamed to ResponseData and the result element to ResponseDataResult.
        /// </summary>
        [WebMethod(Description = "Get the details of the order from DTLS based on the courier bag id")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("OrderDetailsFromCourierResponseHeader", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(ResponseElementName = "ResponseData")]
        [return: XmlElement("ResponseDataResult")]
        public CourierBagDetailsResult GetCourierBagDetails(OrderDetailsRequestData DataHeader)
        {
            CourierBagDetailsResult response = new CourierBagDetailsResult();
            g_CompanyUno = Common.CompanyUno;

            try
            {
                // JsonConvert serializes a null request as "null", so logging is done before the
                // null check below.
                string _request = JsonConvert.SerializeObject(DataHeader);
                // The header is serialized and then dereferenced before any null check, so a
                // missing RequestHeader throws at the TransactionID assignment and the catch
                // returns FAILURE with empty text.
                string _requestHeader = JsonConvert.SerializeObject(RequestHeader);
                g_Common.LogData("RequestHeader : " + _requestHeader);
                g_Common.LogData("Request : " + _request);
                OrderDetailsFromCourierResponseHeader.TransactionID = RequestHeader.TransactionID;
                // Checks run in order and return at the first failure through SetResposeError.
                if (DataHeader == null)
                    return SetResposeError(response, CONST_strFailed, "ERRB0100", "Request details is Required");
                if (String.IsNullOrEmpty(RequestHeader.RequestedSystem))
                    return SetResposeError(response, CONST_strFailed, "ERRB0102", "RequestedSystem Name is Required");
                else if (string.IsNullOrEmpty(RequestHeader.TransactionID))
                    return SetResposeError(response, CONST_strFailed, "ERRB0103", "TransactionID Name is Required");
                else if (string.IsNullOrEmpty(DataHeader.OrderReferenceNumber))
                    return SetResposeError(response, CONST_strFailed, "ERRB0101", "OrderReferenceNumber is Required");
                else if (string.IsNullOrEmpty(DataHeader.CourierBagId))
                    return SetResposeError(response, CONST_strFailed, "ERRB0105 ", "CourierBagId is Required");
                System.Text.StringBuilder xmlOrderDetails = new System.Text.StringBuilder();
                xmlOrderDetails.Append("<Root>");
                // AdditionalInfos is optional here, unlike in ShipmentOrder. A null list sends an
                // empty Root, while a present entry without a Name stops the request with
                // ERRB0111.
                if (DataHeader.AdditionalInfos != null)
                {
                    foreach (var row in DataHeader.AdditionalInfos)
                    {
                        if (string.IsNullOrEmpty(row.Name))
                            return SetResposeError(response, CONST_strFailed, "ERRB0111 ", "Names details is required in AdditionalInfos");
                        xmlOrderDetails.Append("<AdditionalInfos Name='" + SecurityElement.Escape(row.Name) + "'");
                        xmlOrderDetails.Append(" Value='" + SecurityElement.Escape(Convert.ToString(row.Value)) + "'");
                        xmlOrderDetails.Append(" />");
                    }
                }
                xmlOrderDetails.Append("</Root>");
                // RetryLimit, RequestedDate and AgentUsername are not checked above but still go
                // to the procedure. All values bind by position, with the additional-info XML
                // last.
                var orderDetailsResult = SQLHelper.ExecuteDataset(g_CnnString, "SpGetLineItemWithSerialNumbers", RequestHeader.RequestedSystem, RequestHeader.RetryLimit, RequestHeader.RequestedDate, RequestHeader.TransactionID,
                                                    DataHeader.OrderReferenceNumber, DataHeader.AgentUsername, DataHeader.CourierBagId, g_CompanyUno, Convert.ToString(xmlOrderDetails));

                // itemRows and addinfoRow are created here because the fallback branch below
                // reuses these same instances as the placeholder line item and the placeholder
                // info.
                List<BagLineItem> listBagLineItems = new List<BagLineItem>();
                BagLineItem itemRows = new BagLineItem();
                AdditionalInfo addinfoRow = new AdditionalInfo();
                List<AdditionalInfo> listaddinfoItemRows = new List<AdditionalInfo>();
                List<string> listSerialNumberRows = new List<string>();

                // The procedure is expected to return three tables: line items, their additional
                // infos and their serial numbers. Rows in the second and third tables are joined
                // to a line item only when both LineNumber and OrderReferenceNumber match as
                // strings.
                if (orderDetailsResult.Tables.Count > 2)
                {
                    // For each line item, every row of tables 1 and 2 is scanned. The work grows
                    // with line items times rows: 10 line items and 200 serial rows mean 2,000 key
                    // comparisons for the serials alone.
                    foreach (DataRow itemRow in orderDetailsResult.Tables[0].Rows)
                    {
                        itemRows = new BagLineItem();
                        itemRows.LineNumber = Convert.ToString(itemRow["LineNumber"]);
                        itemRows.OrderReferenceNumber = Convert.ToString(itemRow["OrderReferenceNumber"]);
                        itemRows.SIC = Convert.ToString(itemRow["SIC"]);
                        itemRows.QuantityOrdered = Convert.ToString(itemRow["QuantityOrdered"]);
                        // Each line item gets a fresh list here, so no line item shares a list
                        // with another.
                        listaddinfoItemRows = new List<AdditionalInfo>();
                        if (orderDetailsResult.Tables[1].Rows.Count > 0)
                        {
                            foreach (DataRow addItemRow in orderDetailsResult.Tables[1].Rows)
                            {
                                // Both keys pass through Convert.ToString before comparison, so a
                                // DBNull key becomes an empty string and matches a line item whose
                                // key is also empty.
                                if (Convert.ToString(addItemRow["LineNumber"]) == itemRows.LineNumber && Convert.ToString(addItemRow["OrderReferenceNumber"]) == itemRows.OrderReferenceNumber)
                                {
                                    addinfoRow = new AdditionalInfo();
                                    addinfoRow.Name = Convert.ToString(addItemRow["Name"]);
                                    addinfoRow.Value = Convert.ToString(addItemRow["ValueData"]);
                                    listaddinfoItemRows.Add(addinfoRow);
                                }
                            }
                        }
                        // A line item with no matching rows gets an empty list, not null, so
                        // callers can iterate AdditionalInfos and SerialNumbers without a null
                        // check.
                        itemRows.AdditionalInfos = listaddinfoItemRows;
                        // A fresh serial list per line item, for the same reason as the
                        // additional-info list above.
                        listSerialNumberRows = new List<string>();
                        if (orderDetailsResult.Tables[2].Rows.Count > 0)
                        {
                            foreach (DataRow addItemRow in orderDetailsResult.Tables[2].Rows)
                            {
                                if (Convert.ToString(addItemRow["LineNumber"]) == itemRows.LineNumber && Convert.ToString(addItemRow["OrderReferenceNumber"]) == itemRows.OrderReferenceNumber)
                                {
                                    listSerialNumberRows.Add(Convert.ToString(addItemRow["SerialNumber"]));
                                }
                            }

                        }
                        itemRows.SerialNumbers = listSerialNumberRows;
                        listBagLineItems.Add(itemRows);
                    }
                    response.BagLineItems = listBagLineItems;
                    response.Status = CONST_strSuccess;
                }
                else
                {
                    // With fewer than three tables, SUCCESS is still returned. It carries a single
                    // placeholder line item holding one empty AdditionalInfo and one empty serial
                    // number, so callers always receive at least one element.
                    listaddinfoItemRows.Add(addinfoRow);
                    listSerialNumberRows.Add(string.Empty);
                    itemRows.AdditionalInfos = listaddinfoItemRows;
                    itemRows.SerialNumbers = listSerialNumberRows;
                    listBagLineItems.Add(itemRows);
                    response.BagLineItems = listBagLineItems;
                    response.Status = CONST_strSuccess;
                }
            }
            catch (Exception ex)
            {
                // The exception text goes only into g_ErrorMessage. The caller gets FAILURE with
                // an empty code and description and no line items.
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                response.Status = CONST_strFailed;
                response.ErrorCode = string.Empty;
                response.ErrorDescription = string.Empty;
            }
            return response;
        }

        /// <summary>
        /// Updates one order's status by order number and numeric status code, with a reason and
        /// remarks. It commits only on a positive result and then writes an audit row of the
        /// request and outcome.
        /// </summary>
        [WebMethod(Description = "Order Status Update")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("ShipmentOrderResponseHeader", Direction = SoapHeaderDirection.Out)]
        public OrderStatusUpdateResponseData OrderStatusUpdate(OrderStatusUpdateRequestData orderStatusUpdateData)
        {
            OrderStatusUpdateResponseData response = new OrderStatusUpdateResponseData();
            string errorCode = string.Empty;
            string tagName = string.Empty;
            string requestData = string.Empty;
            string MethodName = string.Empty;
            g_CompanyUno = Common.CompanyUno;
            try
            {
                if (orderStatusUpdateData == null)
                {
                    // A null request and an empty order number share code and text, so callers
                    // cannot tell the two cases apart.
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "OrderNumber is Required";
                }
                else if (string.IsNullOrEmpty(orderStatusUpdateData.OrderNumber))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "OrderNumber is Required";
                }
                else
                {
                    g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                    g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
                    // StatusCode is logged through Convert.ToString before it is converted for the
                    // procedure, so a value that later fails conversion still appears in this log
                    // line.
                    requestData = "OrderStatusUpdate - OrderNumber: " + orderStatusUpdateData.OrderNumber + ",Reason:" + orderStatusUpdateData.Reason + ",Remarks:" + orderStatusUpdateData.Remarks + ",StatusCode:" + Convert.ToString(orderStatusUpdateData.StatusCode);
                    g_Common.LogData(requestData);
                    MethodName = MethodBase.GetCurrentMethod().Name;

                    var adapter = new VelsaLia.ProceduresDsTableAdapters.ProceduresTa();

                    using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                    {
                        // StatusCode is converted with Convert.ToInt32. A null converts to 0, and
                        // text that is not a number throws into the catch.
                        adapter.InfUpdLTMSOrderStatusForDTLS(orderStatusUpdateData.OrderNumber, Convert.ToInt32(orderStatusUpdateData.StatusCode), orderStatusUpdateData.Reason, orderStatusUpdateData.Remarks,
                                                            g_CompanyUno, ref g_OutParameter64, ref g_ErrorMessage, ref errorCode);
                        // A non-positive result is not followed by a return, unlike in
                        // StoreMaster, so the procedure-failure path still reaches the audit at
                        // the end.
                        if (g_OutParameter64 > 0)
                        {
                            updatedetail.Complete();
                            response.Status = CONST_strSuccess;
                            response.ErrorCode = string.Empty;
                            response.ErrorDescription = string.Empty;
                        }
                        else
                        {
                            g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                            response.Status = CONST_strFailed;
                            response.ErrorCode = errorCode;
                            response.ErrorDescription = g_ErrorMessage;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.Status = CONST_strFailed;
                g_ErrorMessage = g_Common.GetUserException(ex.Message);
                response.ErrorCode = errorCode;
                response.ErrorDescription = g_ErrorMessage;
            }
            // Same null guard as the other audited methods; the null-request branch falls through
            // to here.
            tagName = "Order Number " + (orderStatusUpdateData != null ? orderStatusUpdateData.OrderNumber : null) + ",Status:" + response.Status + ",ErrorCode: " + response.ErrorCode + ",ErrorDescription:" + response.ErrorDescription;
            g_Common.LogData(tagName);
            OrderTransferData(tagName, requestData, MethodName, g_CompanyUno);
            return response;
        }

        /// <summary>
        /// Returns the status history of one order, one element per row with a positive OrderUno,
        /// each marked SUCCESS with empty error fields.
        /// </summary>
        [WebMethod(Description = "To Get Driver Delivery Order List")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("OrderHistoryResponseHeader", Direction = SoapHeaderDirection.Out)]
        public List<OrderHistoryResponseData> GetOrderHistoryDetails(OrderHistoryRequestData orderHistoryRequestData)
        {
            List<OrderHistoryResponseData> responseData = new List<OrderHistoryResponseData>();
            OrderHistoryResponseData response = new OrderHistoryResponseData();
            string requestData = string.Empty;
            g_CompanyUno = Common.CompanyUno;

            try
            {
                // A null request returns one failed element, so the result list is never empty.
                if (orderHistoryRequestData == null)
                {
                    response.OrderNumber = string.Empty;
                    response.StatusDateTime = null;
                    response.StatusCode = string.Empty;
                    response.Status = string.Empty;
                    response.Reason = string.Empty;
                    response.Remarks = string.Empty;
                    response.ResponseStatus = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "Order Number is Required";

                    responseData.Add(response);
                    return responseData;
                }
                g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
                requestData = "GetOrderHistoryDetails - OrderNumber: " + orderHistoryRequestData.OrderNumber + ",Subrequest_id:" + Convert.ToString(orderHistoryRequestData.Subrequest_Id);
                g_Common.LogData(requestData);
                // Subrequest_Id is logged and sent as given without validation. The order number
                // is not checked for empty here, so an empty number goes to the procedure.
                var orderDetailsResult = SQLHelper.ExecuteDataset(g_CnnString, "SpInfGetLTMSOrderHistoryListForDTLS", orderHistoryRequestData.OrderNumber, orderHistoryRequestData.Subrequest_Id, g_CompanyUno);
                // When rows exist but none has a positive OrderUno, the list comes back empty and
                // no failure element is added, which differs from the no-rows case below.
                if (orderDetailsResult.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow rowItem in orderDetailsResult.Tables[0].Rows)
                    {
                        // Only rows with a positive OrderUno become history entries, each built as
                        // a new object. Rows without one are skipped silently.
                        if (Convert.ToInt64(rowItem["OrderUno"]) > 0)
                        {
                            // A new object is created per kept row, so the elements already added
                            // are not changed by later iterations.
                            response = new OrderHistoryResponseData();
                            response.OrderNumber = orderHistoryRequestData.OrderNumber;
                            // Convert.ToDateTime throws on DBNull, so a row without StatusDateTime
                            // ends in the catch, which appends a failure element after the entries
                            // already added.
                            response.StatusDateTime = Convert.ToDateTime(rowItem["StatusDateTime"]);
                            response.Reason = Convert.ToString(rowItem["Reason"]);
                            response.StatusCode = Convert.ToString(rowItem["OrderStatusCode"]);
                            response.Status = Convert.ToString(rowItem["OrderStatusName"]);
                            response.Remarks = Convert.ToString(rowItem["Remarks"]);
                            response.ResponseStatus = CONST_strSuccess;
                            response.ErrorCode = string.Empty;
                            response.ErrorDescription = string.Empty;
                            responseData.Add(response);
                        }
                    }
                }
                else
                {
                    response.OrderNumber = orderHistoryRequestData.OrderNumber;
                    response.StatusDateTime = null;
                    response.StatusCode = string.Empty;
                    response.Status = string.Empty;
                    response.Reason = string.Empty;
                    response.Remarks = string.Empty;
                    response.ResponseStatus = CONST_strFailed;
                    response.ErrorCode = "ERRB0102";
                    response.ErrorDescription = "Order Data Not Found";
                    responseData.Add(response);
                }
            }
            catch (Exception)
            {
                // The request is non-null here, because the null case returned before any
                // statement that could throw, so reading OrderNumber in this catch is not guarded.
                response.OrderNumber = orderHistoryRequestData.OrderNumber;
                response.StatusDateTime = null;
                response.StatusCode = string.Empty;
                response.Status = string.Empty;
                response.Reason = string.Empty;
                response.Remarks = string.Empty;
                response.ResponseStatus = CONST_strFailed;
                response.ErrorCode = "ERRB0101";
                response.ErrorDescription = "Order Data Not Found";
                responseData.Add(response);
            }
            return responseData;
        }

        /// <summary>
        /// Decides, for each line item of a basket, which driver if any can carry it from its
        /// pickup point to the delivery point. It updates driver records and returns one
        /// eligibility row per line item plus an overall status.
        /// </summary>
        [WebMethod(Description = "Driver Eligibility Details")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("DriverEligibilityResponseHeader", Direction = SoapHeaderDirection.Out)]
        public DriverEligibilityStatusResponse DriverEligibility(DriverEligibilityRequestData driverEligibilityData)
        {
            DriverEligibilityStatusResponse response = new DriverEligibilityStatusResponse();
            List<DriverEligibilityStatusResult> listDriverEligibilitySatus = new List<DriverEligibilityStatusResult>();
            g_CompanyUno = Common.CompanyUno;
            g_Common.LogData("Express Eligibility-Start", "");
            // authHeader is read before the try block. Only InterfaceUniqueId and
            // InterfaceUserName go into the log, through an anonymous object.
            string _requestLogData = g_Common.GetJsonFromObject(new { authHeader.InterfaceUniqueId, authHeader.InterfaceUserName });
            g_Common.LogData("Express Eligibility-Request Header", _requestLogData);
            _requestLogData = g_Common.GetJsonFromObject(RequestHeader);
            g_Common.LogData("Express Eligibility-Request Header", _requestLogData);
            _requestLogData = g_Common.GetJsonFromObject(driverEligibilityData);
            g_Common.LogData("Express Eligibility-Request", _requestLogData);

            try
            {
                // The body is checked before the header here, the reverse of ShipmentOrder, so a
                // null body reports ERRB0101 even when the header is also incomplete.
                if (driverEligibilityData == null)
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "Driver Eligibility is Required";
                    return response;
                }
                // A coordinate of exactly 0 counts the same as a missing one, so a point on the
                // equator or the prime meridian is rejected.
                if ((driverEligibilityData.DeliveryLocationLatitude ?? 0) == 0)
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0102";
                    response.ErrorDescription = "DeliveryLocationLatitude is Required";
                    return response;
                }
                if ((driverEligibilityData.DeliveryLocationLongitude ?? 0) == 0)
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0102";
                    response.ErrorDescription = "DeliveryLocationLongitude is Required";
                    return response;
                }
                if (String.IsNullOrEmpty(driverEligibilityData.ChannelName))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0105";
                    response.ErrorDescription = "ChannelName is Required";
                    return response;
                }
                else if (string.IsNullOrEmpty(RequestHeader.RequestedSystem))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0109";
                    response.ErrorDescription = "RequestedSystem is Required";
                    return response;
                }
                else if (string.IsNullOrEmpty(RequestHeader.TransactionID))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0110";
                    response.ErrorDescription = "TransactionID is Required";
                    return response;

                }
                else if (string.IsNullOrEmpty(RequestHeader.RequestedDate))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0111";
                    response.ErrorDescription = "RequestedDate is Required";
                    return response;
                }
                System.Text.StringBuilder xmlOrderDetails = new System.Text.StringBuilder();
                xmlOrderDetails.Append("<Root>");
                // An empty but non-null list passes this check. It builds an empty Root and later
                // produces no result rows, so the outcome then depends only on RequestStatus.
                if (driverEligibilityData.DriverEligibiltyLineItems != null)
                {
                    foreach (var lineItemRowsRow in driverEligibilityData.DriverEligibiltyLineItems)
                    {
                        if (String.IsNullOrEmpty(lineItemRowsRow.ItemSKU))
                        {
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0106";
                            response.ErrorDescription = "ItemSKU is Required";
                            return response;
                        }
                        if ((lineItemRowsRow.PickupLocationLatitude ?? 0) == 0)
                        {
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0107";
                            response.ErrorDescription = "PickupLocationLatitude is Required";
                            return response;
                        }
                        if ((lineItemRowsRow.PickupLocationLongitude ?? 0) == 0)
                        {
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0108";
                            response.ErrorDescription = "PickupLocationLongitude is Required";
                            return response;
                        }
                        //Reverse GeoCoding For Pick Location
                        string[] pickuplocation = g_Common.GetLocationFromLatLongs(Convert.ToDouble(lineItemRowsRow.PickupLocationLatitude), Convert.ToDouble(lineItemRowsRow.PickupLocationLongitude));
                        // The pickup point is resolved once per line item, and its result is read
                        // at index 0 as location name and index 1 as emirate name. The coordinates
                        // go in as invariant text, for example 25.2 rather than 25,2.
                        xmlOrderDetails.Append("<LineItemDetails LineNumber='" + SecurityElement.Escape(lineItemRowsRow.LineNumber) + "'");
                        xmlOrderDetails.Append(" ItemType='" + SecurityElement.Escape(lineItemRowsRow.ItemType) + "'");
                        xmlOrderDetails.Append(" BasketItemID='" + SecurityElement.Escape(lineItemRowsRow.BasketItemID) + "'");
                        xmlOrderDetails.Append(" ItemSKU='" + SecurityElement.Escape(lineItemRowsRow.ItemSKU) + "'");
                        xmlOrderDetails.Append(" PickupLocationLatitude='" + Convert.ToDouble(lineItemRowsRow.PickupLocationLatitude).ToString(CultureInfo.InvariantCulture) + "'");
                        xmlOrderDetails.Append(" PickupLocationLongitude='" + Convert.ToDouble(lineItemRowsRow.PickupLocationLongitude).ToString(CultureInfo.InvariantCulture) + "'");
                        xmlOrderDetails.Append(" PickupLocationName='" + SecurityElement.Escape(Convert.ToString(pickuplocation[0])) + "'");
                        xmlOrderDetails.Append(" PickupEmirateName='" + SecurityElement.Escape(Convert.ToString(pickuplocation[1])) + "'");
                        xmlOrderDetails.Append(" />");
                    }
                }
                else
                {
                    // Reached only when DriverEligibiltyLineItems is null. No XML is sent and no
                    // lookup is made.
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0103";
                    response.ErrorDescription = "DriverEligibiltyLineItems is Required";
                    return response;
                }
                xmlOrderDetails.Append("</Root>");
                //Assign Common Header to DriverEligibilityResponseHeader
                DriverEligibilityResponseHeader.TransactionID = RequestHeader.TransactionID;
                //Reverse GeoCoding For Delivery Location
                string[] deliveryLocationName = g_Common.GetLocationFromLatLongs(Convert.ToDouble(driverEligibilityData.DeliveryLocationLatitude), Convert.ToDouble(driverEligibilityData.DeliveryLocationLongitude));
                // The delivery point is resolved once for the whole request, after all line items
                // are checked, and its two names become the last two procedure values.
                g_Common.LogData("Express Delivery-Get Delivery locations name", deliveryLocationName);
                // The coordinates are known to be non-zero at this point because of the checks
                // above. RetryLimit and RequestedDate go to the procedure as strings from the
                // header.
                var orderDetailsResult = SQLHelper.ExecuteDataset(g_CnnString, "SpInfGetDriverEligibilityForDTLS", RequestHeader.RequestedSystem,
                                    RequestHeader.TransactionID, RequestHeader.RetryLimit, RequestHeader.RequestedDate, g_CompanyUno,
                                    Convert.ToDouble(driverEligibilityData.DeliveryLocationLatitude), Convert.ToDouble(driverEligibilityData.DeliveryLocationLongitude),
                                    driverEligibilityData.ChannelName, driverEligibilityData.BasketID, Convert.ToString(xmlOrderDetails), Convert.ToString(deliveryLocationName[0]),
                                    Convert.ToString(deliveryLocationName[1]));

                // The two-table shape is only logged here. The second table's first row holds the
                // time and distance limits. Nothing in this method stops on a mismatch; the result
                // set is still passed on to GetListOfEligibleDriverInResponse.
                if (orderDetailsResult.Tables.Count == 2)
                {
                    g_Common.LogData("Express Delivery:Eligibile Driver from DB:", orderDetailsResult.Tables[0].Rows.Count.ToString());
                    g_Common.LogData("Express Delivery:", string.Format("Shift Time:{0},Distance Limit:{1}", orderDetailsResult.Tables[1].Rows[0]["DeliveryTimeLimit"].ToString(), orderDetailsResult.Tables[1].Rows[0]["DeliveryDistanceLimit"].ToString()));
                }
                else
                {
                    g_Common.LogData("Express Delivery:Table Mismatch", orderDetailsResult.Tables.Count.ToString());
                }
                // The whole DataSet and the request go to the helper, and the list it returns is
                // used twice: to pick a driver per line and to update driver records.
                var _finalEligibleDriverList = g_Common.GetListOfEligibleDriverInResponse(orderDetailsResult, driverEligibilityData);
                if (driverEligibilityData.DriverEligibiltyLineItems.Count > 0)
                {
                    foreach (var lineItemRowsRow in driverEligibilityData.DriverEligibiltyLineItems)
                    {
                        DriverEligibilityStatusResult row = new DriverEligibilityStatusResult();
                        row.ItemSKU = Convert.ToString(lineItemRowsRow.ItemSKU);
                        // Each line item is matched on its own, so the same driver can be chosen
                        // for several line items of one basket.
                        row.AgentName = GetAgentName(_finalEligibleDriverList, lineItemRowsRow);
                        row.Eligibility = g_Common.EligibilityText(row.AgentName);
                        row.BasketItemID = Convert.ToString(lineItemRowsRow.BasketItemID);
                        listDriverEligibilitySatus.Add(row);
                    }
                }
                // The final list is logged as JSON before the driver update, so the log shows what
                // was computed even if the update fails.
                g_Common.LogData("Express Delivery:Final Elibility Data", g_Common.GetJsonFromObject(listDriverEligibilitySatus));
                // Driver records are updated from the computed eligibility list before the
                // response status is derived.
                bool result = g_Common.UpdateDriverRecord(_finalEligibleDriverList, g_CnnString, listDriverEligibilitySatus);
                g_Common.LogData("Express Delivery:Db Update", result.ToString());
                // RequestStatus returns five values by position: 0 is status, 1 is error code, 2
                // is error type, 3 is description and 4 is basket id. It is called once for each
                // field with the same arguments.
                response.Status = g_Common.RequestStatus(listDriverEligibilitySatus, driverEligibilityData, CONST_strFailed, CONST_strSuccess)[0];
                response.ErrorCode = g_Common.RequestStatus(listDriverEligibilitySatus, driverEligibilityData, CONST_strFailed, CONST_strSuccess)[1];
                response.ErrorType = g_Common.RequestStatus(listDriverEligibilitySatus, driverEligibilityData, CONST_strFailed, CONST_strSuccess)[2];
                response.ErrorDescription = g_Common.RequestStatus(listDriverEligibilitySatus, driverEligibilityData, CONST_strFailed, CONST_strSuccess)[3];
                response.BasketId = g_Common.RequestStatus(listDriverEligibilitySatus, driverEligibilityData, CONST_strFailed, CONST_strSuccess)[4];
                response.DriverEligibilityStatusResult = listDriverEligibilitySatus;
                g_Common.LogData("Express Delivery:Completed", "");
            }
            catch (Exception ex)
            {
                // Any exception here returns FAILURE with an empty code and description; the
                // detail goes only to LogException.
                g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                response.Status = CONST_strFailed;
                response.ErrorCode = string.Empty;
                response.ErrorDescription = string.Empty;
                g_Common.LogException("Express Delivery", ex);

            }
            return response;
        }
        /// <summary>
        /// Picks the driver with the shortest total distance among those that match the line's SKU
        /// and line number and pass both the time and the distance checks. Returns null when no
        /// driver qualifies, and that null is what gets passed on to EligibilityText.
        /// </summary>
        private string GetAgentName(List<GeneralClasses.DriverTimeDistanceMatrix> _finalEligibleDriverList, LineItems lineItemRowsRow)
        {
            // LINQ OrderBy is a stable sort, so ties in DriverTotalDistanceToTravel keep the
            // list's order. With drivers A and B both at 4.0, A first, A is returned.
            return _finalEligibleDriverList.Where(driver => driver.ItemSKU == lineItemRowsRow.ItemSKU && driver.ItemLineNo == lineItemRowsRow.LineNumber
          && driver.IsEstimatedDeliveryTimeEligible && driver.IsEstimatedDistanceEligible).OrderBy(driver => driver.DriverTotalDistanceToTravel).Select(driver => driver.DriverName).FirstOrDefault();
        }

        /// <summary>
        /// Reports whether a shipment ID exists and, when it does, returns the CallingFlag from the
        /// procedure's row. No transaction scope is opened.
        /// </summary>
        [WebMethod(Description = "Shipment Order Status Check")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("IVRDeliveryConfirmationCheckResponseHeader", Direction = SoapHeaderDirection.Out)]
        public IVRDeliveryConfirmationCheckStatusResponse IVRDeliveryConfirmationCheck(IVRDeliveryConfirmationCheckRequestData IVRDeliveryConfirmationCheckRequestData)
        {
            IVRDeliveryConfirmationCheckStatusResponse response = new IVRDeliveryConfirmationCheckStatusResponse();
            string requestData = string.Empty;
            g_CompanyUno = Common.CompanyUno;
            try
            {
                // The null-body check runs first, then ShipmentID, then the three header fields.
                // Each failure returns with its own code from ERRB0101 to ERRB0105.
                if (IVRDeliveryConfirmationCheckRequestData == null)
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "Delivery Confirmation Check Details is Required";
                    return response;
                }
                // LastMileCheckDetails is assumed to be present. If it is null, the access throws
                // and the catch returns FAILURE with empty text.
                if (String.IsNullOrEmpty(IVRDeliveryConfirmationCheckRequestData.LastMileCheckDetails.ShipmentID))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0102";
                    response.ErrorDescription = "ShipmentID is Required";
                    return response;
                }
                else if (string.IsNullOrEmpty(RequestHeader.RequestedSystem))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0103";
                    response.ErrorDescription = "RequestedSystem is Required";
                    return response;
                }
                else if (string.IsNullOrEmpty(RequestHeader.TransactionID))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0104";
                    response.ErrorDescription = "TransactionID is Required";
                    return response;

                }
                else if (string.IsNullOrEmpty(RequestHeader.RequestedDate))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0105";
                    response.ErrorDescription = "RequestedDate is Required";
                    return response;
                }
                // Logging starts only after validation, so rejected requests leave no header log
                // lines here, unlike ShipmentOrder.
                g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
                g_Common.LogData("RequestHeader.RetryLimit : " + RequestHeader.RetryLimit);
                g_Common.LogData("RequestHeader.RequestedDate  : " + RequestHeader.RequestedDate);
                requestData = "IVRDeliveryConfirmationCheckRequestData - ShipmentID: " + Convert.ToString(IVRDeliveryConfirmationCheckRequestData.LastMileCheckDetails.ShipmentID);
                g_Common.LogData(requestData);
                // The out header is filled only after validation passes, so a rejected request
                // returns no TransactionID or ShipmentID in it.
                IVRDeliveryConfirmationCheckResponseHeader.TransactionID = RequestHeader.TransactionID;
                IVRDeliveryConfirmationCheckResponseHeader.ShipmentID = IVRDeliveryConfirmationCheckRequestData.LastMileCheckDetails.ShipmentID;

                // Header values, the company number and the shipment ID bind to the procedure by
                // position.
                var orderDetailsResult = SQLHelper.ExecuteDataset(g_CnnString, "SpInfGetIVRDeliveryConfirmationCheckForDTLS", RequestHeader.RequestedSystem,
                    RequestHeader.TransactionID, RequestHeader.RetryLimit, RequestHeader.RequestedDate, g_CompanyUno,
                    Convert.ToString(IVRDeliveryConfirmationCheckRequestData.LastMileCheckDetails.ShipmentID));
                // When several rows come back, the last row decides CallingFlag and the status.
                // When no rows come back, Status is left unset.
                if (orderDetailsResult.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in orderDetailsResult.Tables[0].Rows)
                    {
                        // Convert.ToInt64 on a DBNull OrderUno throws into the catch, which
                        // returns FAILURE with empty code and description.
                        if (Convert.ToInt64(row["OrderUno"]) > 0)
                        {
                            response.CallingFlag = Convert.ToString(row["CallingFlag"]);
                            response.Status = CONST_strSuccess;
                            response.ErrorCode = string.Empty;
                            response.ErrorDescription = string.Empty;
                        }
                        else
                        {
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0106";
                            response.ErrorDescription = "ShipmentID does not exist";
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The message reshaped here is not returned. Whatever the exception was, the
                // caller sees FAILURE with an empty code and description.
                g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                response.Status = CONST_strFailed;
                response.ErrorCode = string.Empty;
                response.ErrorDescription = string.Empty;
            }
            return response;
        }


        /// <summary>
        /// Records a new shipment status for a shipment ID through a dataset call with no
        /// TransactionScope, and reports SUCCESS when the returned row carries a positive OrderUno.
        /// </summary>
        [WebMethod(Description = "Shipment Order Status Check")]
        [DTAuthenticate()]
        [SoapHeader("authHeader", Required = true)]
        [SoapHeader("RequestHeader", Direction = SoapHeaderDirection.In)]
        [SoapHeader("IVRDeliveryConfirmationUpdateResponseHeader", Direction = SoapHeaderDirection.Out)]
        public IVRDeliveryConfirmationUpdateResponse IVRDeliveryConfirmationUpdate(IVRDeliveryConfirmationUpdateRequestData IVRDeliveryConfirmationUpdateRequestData)
        {
            IVRDeliveryConfirmationUpdateResponse response = new IVRDeliveryConfirmationUpdateResponse();
            string requestData = string.Empty;
            g_CompanyUno = Common.CompanyUno;
            try
            {
                // Checks run in order (body, ShipmentID, ShipmentStatus, then the three header
                // fields) with codes ERRB0101 to ERRB0106, and the first failure returns.
                if (IVRDeliveryConfirmationUpdateRequestData == null)
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0101";
                    response.ErrorDescription = "Delivery Confirmation Update Details is Required";
                    return response;
                }
                // IVRUpdate is assumed to be present. If it is null, the access throws and the
                // catch returns FAILURE with empty text.
                if (String.IsNullOrEmpty(IVRDeliveryConfirmationUpdateRequestData.IVRUpdate.ShipmentID))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0102";
                    response.ErrorDescription = "ShipmentID is Required";
                    return response;
                }
                else if (string.IsNullOrEmpty(IVRDeliveryConfirmationUpdateRequestData.IVRUpdate.ShipmentStatus))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0103";
                    response.ErrorDescription = "ShipmentStatus is Required";
                    return response;
                }
                else if (string.IsNullOrEmpty(RequestHeader.RequestedSystem))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0104";
                    response.ErrorDescription = "RequestedSystem is Required";
                    return response;
                }
                else if (string.IsNullOrEmpty(RequestHeader.TransactionID))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0105";
                    response.ErrorDescription = "TransactionID is Required";
                    return response;

                }
                else if (string.IsNullOrEmpty(RequestHeader.RequestedDate))
                {
                    response.Status = CONST_strFailed;
                    response.ErrorCode = "ERRB0106";
                    response.ErrorDescription = "RequestedDate is Required";
                    return response;
                }

                // Logging and header filling happen only after every check passes, the same order
                // as IVRDeliveryConfirmationCheck.
                g_Common.LogData("RequestHeader.RequestedSystem : " + RequestHeader.RequestedSystem);
                g_Common.LogData("RequestHeader.TransactionID : " + RequestHeader.TransactionID);
                g_Common.LogData("RequestHeader.RetryLimit : " + RequestHeader.RetryLimit);
                g_Common.LogData("RequestHeader.RequestedDate  : " + RequestHeader.RequestedDate);
                requestData = "IVRDeliveryConfirmationUpdateRequestData - ShipmentID: " + Convert.ToString(IVRDeliveryConfirmationUpdateRequestData.IVRUpdate.ShipmentID)
                    + "Shipment Status" + Convert.ToString(IVRDeliveryConfirmationUpdateRequestData.IVRUpdate.ShipmentStatus);
                g_Common.LogData(requestData);
                IVRDeliveryConfirmationUpdateResponseHeader.TransactionID = RequestHeader.TransactionID;
                IVRDeliveryConfirmationUpdateResponseHeader.ShipmentID = IVRDeliveryConfirmationUpdateRequestData.IVRUpdate.ShipmentID;

                // The status is sent as text without validation against any list, and all values
                // bind to the procedure by position.
                var orderDetailsResult = SQLHelper.ExecuteDataset(g_CnnString, "SpInfUpdIVRDeliveryConfirmationUpdateForDTLS", RequestHeader.RequestedSystem,
                    RequestHeader.TransactionID, RequestHeader.RetryLimit, RequestHeader.RequestedDate, g_CompanyUno,
                    Convert.ToString(IVRDeliveryConfirmationUpdateRequestData.IVRUpdate.ShipmentID),
                    Convert.ToString(IVRDeliveryConfirmationUpdateRequestData.IVRUpdate.ShipmentStatus));

                // The last row decides the result. When no rows come back, Status is left unset.
                if (orderDetailsResult.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in orderDetailsResult.Tables[0].Rows)
                    {
                        // A DBNull OrderUno throws into the catch. A zero or negative one reports
                        // ERRB0107, so the caller can tell an unknown ID from an exception by
                        // code.
                        if (Convert.ToInt64(row["OrderUno"]) > 0)
                        {
                            response.Status = CONST_strSuccess;
                            response.ErrorCode = string.Empty;
                            response.ErrorDescription = string.Empty;
                        }
                        else
                        {
                            response.Status = CONST_strFailed;
                            response.ErrorCode = "ERRB0107";
                            response.ErrorDescription = "ShipmentID doesnot exist";
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception returns FAILURE with an empty code and description. The reshaped
                // message stays in g_ErrorMessage and is not returned.
                g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                response.Status = CONST_strFailed;
                response.ErrorCode = string.Empty;
                response.ErrorDescription = string.Empty;

            }
            return response;
        }


        /// <summary>
        /// Order Tranfer Update 
        /// </summary>
        public void OrderTransferData(string ResponseData, string RequestData, string MethodName, int companyUno)
        {
            // The company number passed in is replaced with Common.CompanyUno, so callers cannot
            // choose the company for the audit row.
            companyUno = Common.CompanyUno;
            // tagName here is a local status word for the log line, not the audit text the caller
            // passed in as ResponseData.
            string tagName = string.Empty;
            try
            {
                // The audit write uses the table adapter in its own RequiresNew scope. Callers
                // reach this method after their own scopes are disposed, so the audit commits or
                // rolls back on its own.
                var adapter = new VelsaLia.ProceduresDsTableAdapters.ProceduresTa();
                using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                {
                    // This call reuses g_OutParameter64 and g_ErrorMessage. Callers have already
                    // built their response, so overwriting them here does not affect what is
                    // returned.
                    adapter.InfUpdLTMSOrderTransferDataForDTLS(RequestData, ResponseData, MethodName,
                                                               companyUno, ref g_OutParameter64, ref g_ErrorMessage);

                    // A failed audit write is only logged. Nothing is thrown back and the caller's
                    // response is unchanged, so a caller cannot tell from its return value whether
                    // the audit row was saved.
                    if (g_OutParameter64 > 0)
                    {
                        updatedetail.Complete();
                        tagName = CONST_strSuccess;
                    }
                    else
                    {
                        tagName = CONST_strFailed;
                        g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
                    }
                }
            }
            catch (Exception)
            {
                tagName = CONST_strFailed;
                g_ErrorMessage = g_Common.GetUserException(g_ErrorMessage);
            }
            // On success this logs whatever message the procedure wrote. On failure it logs the
            // text after GetUserException, and in the catch that is the previous g_ErrorMessage,
            // not the exception's own message.
            g_Common.LogData("Order Tranfer Update : " + MethodName + ", Status : " + tagName + ", ErrorMsg :" + g_ErrorMessage);
        }

        #region CommonUpdationMethods

        /// <summary>
        /// Fills each line item's OrderCode before validation, so the XML built later always
        /// carries one. A line's own OrderCode wins. Otherwise the i-th AdditionalInfo named
        /// "OrderCode" goes to the i-th line item, by position only. Example: with 3 line items, 2
        /// "OrderCode" entries and no codes on the lines, lines 1 and 2 get the two values and line
        /// 3 gets an empty string. The name match is case-sensitive.
        /// </summary>
        private void SetOrderCodeOnShipmentOrder(ShipmentOrderRequestData request)
        {
            // FindAll keeps the original order of AdditionalInfos, which is what lets the loop
            // pair the i-th "OrderCode" entry with the i-th line item.
            List<AdditionalInfo> orderCodeFromAdditionalInfos = request.AdditionalInfos.FindAll(x => x.Name == "OrderCode");
            for (int i = 0; i < request.LineItems.Count; i++)
            {
                // An entry with an empty Value does not shift later entries. With codes "A", ""
                // and "C" and three lines carrying none, the lines get "A", empty and "C".
                var lineItem = request.LineItems[i];
                // FindAll returns an empty list rather than null, so the bounds check "i < Count"
                // is what stops an index past the end of the AdditionalInfos codes.
                var orderCode = !string.IsNullOrEmpty(lineItem.OrderCode) ? lineItem.OrderCode
                               : (orderCodeFromAdditionalInfos != null && i < orderCodeFromAdditionalInfos.Count && !string.IsNullOrEmpty(orderCodeFromAdditionalInfos[i].Value))
                               ? orderCodeFromAdditionalInfos[i].Value : string.Empty;

                // The line item is changed in place, so the request object itself carries the
                // chosen codes when ShipmentOrder later writes OrderCode into the XML.
                lineItem.OrderCode = orderCode;
            }
        }

        /// <summary>
        /// Returns the same instance it was given, so validation checks can end in a single return
        /// statement.
        /// </summary>
        private CourierBagDetailsResult SetResposeError(CourierBagDetailsResult response, string status, string errorCode, string errorDescription)
        {
            response.Status = status;
            response.ErrorCode = errorCode;
            response.ErrorDescription = errorDescription;
            return response;
        }

        private void UpdateLineItemWithSerialNumbersDetails(long infUno, string xmlData, ref string status, ref string errorCode, ref string errorMessage)
        {
            // Resets the shared output value, so a result left over from an earlier call in the
            // same instance cannot be mistaken for success.
            g_OutParameter64 = 0;
            using (TransactionScope updatedetail = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
            {
                using (SqlConnection cnn = new SqlConnection(g_CnnString))
                {
                    cnn.Open();
                    using (SqlCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "SpInsUpdLineItemWithSerialNumbers";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = 0;
                        // The record number and XML are the only inputs. The three outputs are
                        // seeded the same way as in ShipmentOrder, with error texts sized as max.
                        cmd.Parameters.AddWithValue("@InfUno", infUno);
                        cmd.Parameters.AddWithValue("@XMLData", xmlData);
                        cmd.Parameters.AddWithValue("@OutParameter", g_OutParameter64).Direction = ParameterDirection.Output;
                        SqlParameter pOutErrorMessage = cmd.Parameters.AddWithValue("@OutErrorMessage", g_ErrorMessage);
                        pOutErrorMessage.Direction = ParameterDirection.Output;
                        pOutErrorMessage.Size = -1;
                        // errorCode seeds the parameter and also receives the procedure's code, so
                        // the caller sees the returned code through ref on both outcomes.
                        SqlParameter pOutErrorCode = cmd.Parameters.AddWithValue("@OutErrorCode", errorCode);
                        pOutErrorCode.Direction = ParameterDirection.Output;
                        pOutErrorCode.Size = -1;
                        cmd.ExecuteNonQuery();
                        g_OutParameter64 = Convert.ToInt64(cmd.Parameters["@OutParameter"].Value);
                        g_ErrorMessage = Convert.ToString(cmd.Parameters["@OutErrorMessage"].Value);
                        errorCode = Convert.ToString(cmd.Parameters["@OutErrorCode"].Value);
                        if (g_OutParameter64 > 0)
                        {
                            // The transaction commits whenever @OutParameter is positive, even
                            // when an error code came back. In that case status is FAILURE
                            // although the procedure's work is kept.
                            updatedetail.Complete();
                            if (string.IsNullOrEmpty(errorCode))
                            {
                                infUno = g_OutParameter64.Value;
                                status = CONST_strSuccess;
                                errorMessage = string.Empty;
                            }
                            else
                            {
                                // errorMessage gets the procedure's message after
                                // GetUserException. The raw text stays in g_ErrorMessage for any
                                // later reader in the same request.
                                status = CONST_strFailed;
                                errorMessage = g_Common.GetUserException(g_ErrorMessage);
                            }
                        }
                        else
                        {
                            status = CONST_strFailed;
                            errorMessage = g_Common.GetUserException(g_ErrorMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the three failure fields in place on the given response. FoodShipmentValidate uses
        /// it to mark the response instead of returning a value.
        /// </summary>
        private void SetResposeData(FoodShipmentResponseData response, string status, string errorCode, string errorDescription)
        {
            response.Status = status;
            response.ErrorCode = errorCode;
            response.ErrorDescription = errorDescription;
        }

        /// <summary>
        /// Adds one name and value pair to AdditionalInfos, which must already be a list. Each call
        /// adds a new entry, so a repeated name produces duplicates.
        /// </summary>
        private void SetResposeAdditionalInfo(FoodShipmentResponseData response, string name, string value)
        {
            response.AdditionalInfos.Add(new AdditionalInfo { Name = name, Value = value });
        }

        /// <summary>
        /// Records only the first failure in the chain and leaves the response untouched when
        /// everything passes. Callers must read response.Status afterwards.
        /// </summary>
        private void FoodShipmentValidate(FoodShipmentOrderRequestData foodShipmentOrderRequestData, FoodShipmentResponseData response)
        {
            // Used only as the out target of TryParse. The parsed value is discarded, because this
            // check only confirms that the text parses.
            DateTime valPreferredDeliveryDateTime;
            // The checks and codes follow ShipmentOrder's order: header, city, order number, date,
            // customer and names. Unlike ShipmentOrder, RestaurantCity is only required here, not
            // matched against the seven emirate codes.
            if (String.IsNullOrEmpty(RequestHeader.RequestedSystem))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0001", "RequestedSystem Name is Required");
            }
            else if (string.IsNullOrEmpty(RequestHeader.TransactionID))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0002", "TransactionID is Required");
            }
            else if (string.IsNullOrEmpty(foodShipmentOrderRequestData.RestaurantCity))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0101", "Restaurant City is Required");
            }
            else if (string.IsNullOrEmpty(foodShipmentOrderRequestData.OrderNumber))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0112", "Order Number is Required");
            }
            else if (!String.IsNullOrEmpty(foodShipmentOrderRequestData.PreferredDeliveryDateTime)
                     && !DateTime.TryParse(foodShipmentOrderRequestData.PreferredDeliveryDateTime, out valPreferredDeliveryDateTime))
            {
                // Reached only when the text is non-empty and fails to parse. An empty value skips
                // TryParse through && and falls through to the customer-name check.
                SetResposeData(response, CONST_strFailed, "ERRB0120", "In-Valid Preferred Delivery Time");
            }
            else if (String.IsNullOrEmpty(foodShipmentOrderRequestData.CustomerName))
            {
                SetResposeData(response, CONST_strFailed, "ERRB0113", "Customer Name is Required");
            }
            else if (foodShipmentOrderRequestData.AdditionalInfos != null && foodShipmentOrderRequestData.AdditionalInfos.Count > 0)
            {
                // Any AdditionalInfo without a Name fails the validation; an empty or null list is
                // accepted.
                if (foodShipmentOrderRequestData.AdditionalInfos.Where(x => String.IsNullOrEmpty(x.Name)).Count() > 0)
                {
                    // Only this one failure is recorded even when several entries lack a Name. An
                    // empty or null AdditionalInfos list leaves the response untouched.
                    SetResposeData(response, CONST_strFailed, "ERRB0111", "Names details is required");
                }
            }
        }
        #endregion
    }
}
