/*
 * Shared helpers for a web service cover configuration lookup, client IP discovery, logging tagged
 * with the calling method's name, JSON conversion and user-facing error text, plus a driver
 * eligibility pipeline. The pipeline takes a DataSet whose first table lists candidate drivers and
 * whose second holds time and distance limits, together with a request whose line items carry
 * pickup coordinates and which carries one delivery coordinate. Drivers are processed in batches
 * of seven, and each batch makes two routing matrix calls, driver to pickup and pickup to
 * delivery. The two results are summed for each item and driver and checked against the limits.
 * UpdateDriverRecord then writes the resulting rows and the per item results as one XML document,
 * keeping the procedure's output values on the instance.
 */
using System;
using System.Net.Http;
using System.ServiceModel.Channels;
using System.Web;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Generic;
using ElraRen.DataClasses;
using VelsaLia.GeneralClasses;
using FENLAVIA.SharedLibraries.HereMap.Constants;
using FENLAVIA.SharedLibraries.HereMap.Models;
using FENLAVIA.SharedLibraries.HereMap.Helpers;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Transactions;
using Newtonsoft.Json;
using System.Linq;
using System.Globalization;

namespace ElraRen.GeneralClasses
{
    public class Common
    {
        #region Common fields

        /// <summary>
        /// Each instance writes through its own Logger, and every logging helper below routes
        /// through it, passing the name that GetFunctionName builds.
        /// </summary>
        private Logger g_Logger = new Logger();
        /// <summary>
        /// Static, so one value is shared by every instance in the process.
        /// </summary>
        public static int CompanyUno = 0;
        /// <summary>
        /// Holds the output value from the last UpdateDriverRecord call on this instance and also
        /// seeds the output parameter of the next call.
        /// </summary>
        private int? g_OutParameter = 0;
        private long? g_OutParameter64 = 0;
        /// <summary>
        /// Receives the procedure's error message text in UpdateDriverRecord and keeps the last
        /// value for this instance.
        /// </summary>
        private string g_ErrorMessage = string.Empty;
        private string g_OutParameterData = string.Empty;
        private string g_ResultTexy = "No";

        #endregion

        #region Commn Functions

        /// <summary>
        /// Returns an empty string, not null, when the key is absent, so callers can test the
        /// result with string.IsNullOrEmpty.
        /// </summary>
        public static string getAppSettingValue(string key)
        {
            string retVal = string.Empty;
            if (ConfigurationManager.AppSettings[key] != null)
            {
                if (ConfigurationManager.AppSettings[key].ToString() != null)
                {
                    retVal = ConfigurationManager.AppSettings[key].ToString();
                }
            }
            return retVal;
        }

        /// <summary>
        /// This function is use to get the clientIp
        /// </summary>
        public string getIpAddress(HttpRequestMessage request = null)
        {
            string ipAddress = string.Empty;
            try
            {
                // An explicit request wins, otherwise the request message stored in
                // HttpContext.Current.Items is used. With neither a request nor a current context
                // this line throws, and the catch below turns that into an empty result.
                request = request ?? (HttpRequestMessage)HttpContext.Current.Items["MS_HttpRequestMessage"];
                // Sources are tried in order: the ASP.NET context stored on the request, then the
                // remote endpoint property used when self-hosting, then the current HttpContext.
                // The first one present decides the address.
                if (request != null && request.Properties.ContainsKey("MS_HttpContext"))
                {
                    ipAddress = ((HttpContextWrapper)request.Properties["MS_HttpContext"]).Request.UserHostAddress;
                }
                else if (request != null && request.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))
                {
                    ipAddress = ((RemoteEndpointMessageProperty)request.Properties[RemoteEndpointMessageProperty.Name]).Address;
                }
                else if (HttpContext.Current != null)
                {
                    ipAddress = HttpContext.Current.Request.UserHostAddress;
                }
            }
            catch (Exception ex)
            {
                // The message goes through GetUserException, which logs it unless it carries one
                // of the known markers. Its returned text is discarded and the empty address is
                // returned.
                GetUserException(ex.Message);
                return ipAddress;
            }
            return ipAddress;
        }

        /// <summary>
        /// This function is use to get the function name
        /// </summary>
        /// <returns></returns>
        public string GetFunctionName()
        {
            string FuncName = string.Empty;

            try
            {
                // Frame 0 is this method and frame 1 is its direct caller, such as LogData, so
                // frame 2 is the method that called the logging helper. With fewer frames GetFrame
                // returns null, the call throws, and the empty catch leaves an empty name.
                var trace = new StackTrace();
                FuncName = trace.GetFrame(2).GetMethod().Name + " - Line Number : " + trace.GetFrame(2).GetFileLineNumber();
            }
            catch (Exception ex)
            { }
            return FuncName;
        }

        /// <summary>
        /// This procedure is used to get the user defined message
        /// </summary>
        /// <returns></returns>
        public string GetUserException(string exception)
        {
            string userMsg = string.Empty;

            try
            {
                // Null or empty input gives an empty string without logging anything.
                if (!string.IsNullOrEmpty(exception))
                {
                    // The user message is the text after the first "$$:" separator. For example,
                    // "proc$$DTPERROR$$:Stock low$$:" splits into "proc$$DTPERROR", "Stock low"
                    // and "", giving "Stock low". With no separator the result stays empty and
                    // nothing is logged.
                    if (exception.Contains("$$DTPERROR$$"))
                    {
                        string[] split = exception.Split(new string[] { "$$:" }, StringSplitOptions.None);
                        if (split.Length > 1)
                            userMsg = split[1];
                    }
                    else if (exception.Contains("msgSomeOrderItemsAlreadyRescheduledCancelled"))
                    {
                        // The message key checks map known keys to fixed user text and skip
                        // logging. Order matters, because a message that also carries the error
                        // marker is handled by the split above and never reaches these checks.
                        userMsg = "Sorry!! Some Order items already rescheduled/cancelled";
                        return userMsg;
                    }
                    else if (exception.Contains("msgAllOrderItemsAlreadyDelivered"))
                    {
                        userMsg = "Sorry!!  The Action has been already taken against this order";
                        return userMsg;
                    }
                    else
                    {
                        // Only unrecognised messages are logged, and the caller gets the generic
                        // "Failed" text. Here GetFunctionName reports the method that called
                        // GetUserException.
                        g_Logger.LogException(GetFunctionName(), exception);
                        userMsg = "Failed";
                    }
                }
            }
            catch (Exception ex)
            { }
            return userMsg;
        }

        /// <summary>
        /// This procedure is used to LOG data
        /// </summary>
        public void LogData(string data)
        {
            try
            {
                // Null or empty data is skipped. Any exception from the logger is swallowed, so
                // logging never interrupts the caller.
                if (!string.IsNullOrEmpty(data))
                {
                    g_Logger.LogData(GetFunctionName(), data);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// This procedure is used to LOG data with title
        /// </summary>
        public void LogData(string title, string data)
        {
            try
            {
                if (!string.IsNullOrEmpty(data))
                {
                    // The title and data are joined as ":title:data", so a title "Req" with data
                    // "{}" is written as ":Req:{}".
                    g_Logger.LogData(GetFunctionName(), string.Format(":{0}:{1}", title, data));
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// This procedure is used to LOG list of string data
        /// </summary>
        public void LogData(string[] data)
        {
            try
            {
                if (data != null)
                {
                    foreach (string item in data)
                    {
                        // Each item goes through the single-item overload, so GetFunctionName
                        // reports this array overload as the caller rather than the code that
                        // passed the array. Empty items are dropped there.
                        LogData(item);
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// This procedure is used to LOG list of string data with title
        /// </summary>
        public void LogData(string title, string[] data)
        {
            try
            {
                if (data != null)
                {
                    foreach (string item in data)
                    {
                        // The same per item delegation, with the title repeated on every entry. A
                        // null array logs nothing.
                        LogData(title, item);
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// This procedure is used to LOG custom messages
        /// </summary>
        public void LogEvent(string log)
        {
            // Unlike LogData, this helper and the exception helpers have no try block, so a
            // failure in the logger reaches the caller.
            if (!string.IsNullOrEmpty(log))
            {
                g_Logger.LogEvents(GetFunctionName(), log);
            }
        }

        /// <summary>
        /// This procedure is used to LOG list of custom messages
        /// </summary>
        public void LogEvents(string[] logs)
        {
            if (logs != null)
            {
                foreach (string item in logs)
                {
                    LogEvent(item);
                }
            }
        }

        /// <summary>
        /// This procedure is used to LOG exceptions
        /// </summary>
        public void LogException(Exception exp)
        {
            if (exp != null)
            {
                // Only one level is unwrapped: the inner exception's message is used when present,
                // otherwise the outer one. Deeper inner exceptions and stack traces are not
                // written.
                g_Logger.LogException(GetFunctionName(), (exp.InnerException != null) ? exp.InnerException.Message : exp.Message);
            }
        }

        /// <summary>
        /// This procedure is used to LOG exceptions
        /// </summary>
        public void LogException(string title, Exception exp)
        {
            if (exp != null)
            {
                // Formats the text as ":title:message", the same shape as the titled LogData
                // overload.
                g_Logger.LogException(GetFunctionName(), string.Format(":{0}:{1}", title, (exp.InnerException != null) ? exp.InnerException.Message : exp.Message));
            }
        }


        #endregion

        #region Logic Function
        public string GetJsonFromObject<T>(T data)
        {
            // A null object yields an empty string rather than the JSON text "null".
            if (data != null)
            {
                return JsonConvert.SerializeObject(data);
            }
            return string.Empty;
        }

        public T GetObjectFromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        #endregion
        public List<DriverTimeDistanceMatrix> GetListOfEligibleDriverInResponse(DataSet _dsResult, DriverEligibilityRequestData driverEligibilityData)
        {
            // A thin entry point; all the work happens in GetDriverTimeAndDistanceItemWise.
            return GetDriverTimeAndDistanceItemWise(_dsResult, driverEligibilityData);
        }

        public string [] GetLocationFromLatLongs(Double latitute, Double longitute)
        {
            string[] retvalue = new string [2];
            // The coordinates are narrowed from double to float before the lookup, and Result
            // blocks the calling thread until the asynchronous lookup finishes.
            GeoAddress address = new GeoLocation().GetLocation((float)latitute, (float)longitute).Result;
            // Index 1 holds the city and index 0 the street address, and each becomes an empty
            // string when the lookup returns none.
            retvalue[1] = (string.IsNullOrEmpty(address.City)) ? "" : address.City;
            retvalue[0] = (string.IsNullOrEmpty(address.LocationAddress)) ? "" : address.LocationAddress;

            return retvalue;
        }

        public string GetValidAgentNameforItemDelivery(LineItems _lineItems, DriverEligibilityRequestData driverEligibilityData)
        {
            return "AgentName";
        }

        public string EligibilityText(string _driverName)
        {
            string _result = "No";
            // A non-empty driver name marks the item eligible. EligibilityBit applies the same
            // test and returns a bool instead of "Yes" or "No".
            if(!string.IsNullOrEmpty(_driverName))
            {
                _result = "Yes";
            }
            return _result;
        }

        public bool EligibilityBit(string _driverName)
        {
            bool _result = false;
            if (!string.IsNullOrEmpty(_driverName))
            {
                _result = true;
            }
            return _result;
        }

        public List<string> RequestStatus(List<DriverEligibilityStatusResult> _driverEligibilityStatusResult, DriverEligibilityRequestData _driverEligibilityData, string CONST_strFailed, string CONST_strSuccess)
        {
            // The list is positional: status, error code, error description, error solution, then
            // basket ID. Callers read entries by index, so this order must stay fixed.
            List<string> lstRequestStatus = new List<string>();
            string RequestStatusmsg = CONST_strFailed;
            string RequestErrorCodemsg = string.Empty;
            string RequestErrorDescriptionmsg = string.Empty;
            string RequestErrorSolutionmsg = string.Empty;

            // Any result at all counts as success and leaves the three error fields empty. An
            // empty list keeps the failed text and fills both description and solution with
            // "Driver not available", while the code stays empty.
            if (_driverEligibilityStatusResult.Count > 0)
            {
                RequestStatusmsg = CONST_strSuccess;
            }
            else
            {
                RequestErrorCodemsg = "";
                RequestErrorDescriptionmsg = "Driver not available";
                RequestErrorSolutionmsg = "Driver not available";
            }

            lstRequestStatus.Add(RequestStatusmsg);
            lstRequestStatus.Add(RequestErrorCodemsg);
            lstRequestStatus.Add(RequestErrorDescriptionmsg);
            lstRequestStatus.Add(RequestErrorSolutionmsg);
            // The basket ID comes straight from the request, whatever the outcome.
            lstRequestStatus.Add(_driverEligibilityData.BasketID);

            return lstRequestStatus;
        }

        public List<DriverTimeDistanceMatrix> GetDriverTimeAndDistanceItemWise(DataSet _dsResult, DriverEligibilityRequestData driverEligibilityData)
        {
            // Driver rows come from table 0 of the DataSet and the limits from table 1, while
            // pickup points come from the request's line items.
            var lstDriverLocation = GetDriverLocationList(_dsResult);
            var  lstItemPickUpLocation = GetItemPickUpLocationList(driverEligibilityData);
            ThresholdLimit _thresholdLimit = GetThresholdLimit(_dsResult);
            List<DriverTimeDistanceMatrix> _finalResult= new List<DriverTimeDistanceMatrix>();
            // Drivers go to the routing service seven at a time. With 16 drivers, i takes 0, 7 and
            // 14, and ListOfDriverLocation is asked for the windows ending at 7, 14 and 21, giving
            // batches of 7, 7 and 2. Results are appended batch by batch, then item by item, then
            // driver by driver. With no drivers the loop does not run and the list is empty.
            for (int i = 0; i < lstDriverLocation.Count; i = i + 7)
            {
                var lstData = ListOfDriverLocation(lstDriverLocation, (i + 7));
                _finalResult.AddRange(GetFinalListOfTimeDistanceMatrixItemWise(lstData, lstItemPickUpLocation, driverEligibilityData, _thresholdLimit));
            }
            return _finalResult;
        }
               
        /// <summary>
        /// Sends all rows and item results as one XML document to the stored procedure. It returns
        /// true only when the procedure reports a positive out parameter. Any exception is
        /// logged and gives false.
        /// </summary>
        public bool UpdateDriverRecord(List<DriverTimeDistanceMatrix> _lstDriverTimeDistanceMatrix, string g_CnnString, List<DriverEligibilityStatusResult> driverEligibilityStatusResult)
        {
            long _retval = 0;

            try
            {
                #region XML Conversion
                // Each matrix row becomes one DriverItemsTimeDistanceMatrix element and each item
                // result one ItemWiseResult element, all inside a single Root element that the
                // procedure receives as @XMLData.
                StringBuilder objStringBuilder = new StringBuilder();
                objStringBuilder.Append("<Root>");
                foreach (var _driverTimeDistanceMatrix in _lstDriverTimeDistanceMatrix)
                {
                    // Text attributes pass through SecurityElement.Escape so quotes and angle
                    // brackets cannot break the XML. Numeric values are written in the invariant
                    // culture, so the decimal separator is always a dot.
                    objStringBuilder.Append("<DriverItemsTimeDistanceMatrix " +
                       " DriverEligibilityRequestUno ='" + Convert.ToInt32(_driverTimeDistanceMatrix.DriverEligibilityRequestUno) + "'");
                    // Both identifiers are narrowed to Int32. A value above Int32.MaxValue throws
                    // an OverflowException, which the catch logs, and the method then returns
                    // false.
                    objStringBuilder.Append(" DriverUno='" + Convert.ToInt32(_driverTimeDistanceMatrix.DriverUno) + "'");
                    objStringBuilder.Append(" DriverName='" + SecurityElement.Escape(Convert.ToString(_driverTimeDistanceMatrix.DriverName)) + "'");
                    objStringBuilder.Append(" ItemSKU ='" + SecurityElement.Escape(Convert.ToString(_driverTimeDistanceMatrix.ItemSKU)) + "'");
                    objStringBuilder.Append(" ItemLineNo='" + SecurityElement.Escape(Convert.ToString(_driverTimeDistanceMatrix.ItemLineNo)) + "'");
                    objStringBuilder.Append(" BasketItemID='" + SecurityElement.Escape(Convert.ToString(_driverTimeDistanceMatrix.BasketItemID)) + "'");
                    objStringBuilder.Append(" DriverVehicleLat='" + Convert.ToDouble(_driverTimeDistanceMatrix.DriverVehicleLat).ToString(CultureInfo.InvariantCulture) + "'");
                    objStringBuilder.Append(" DriverVehicleLong='" + Convert.ToDouble(_driverTimeDistanceMatrix.DriverVehicleLong).ToString(CultureInfo.InvariantCulture) + "'");
                    objStringBuilder.Append(" ItemPickUpLocationLat='" + Convert.ToDouble(_driverTimeDistanceMatrix.ItemPickUpLocationLat).ToString(CultureInfo.InvariantCulture) + "'");
                    objStringBuilder.Append(" ItemPickUpLocationLong='" + Convert.ToDouble(_driverTimeDistanceMatrix.ItemPickUpLocationLong).ToString(CultureInfo.InvariantCulture) + "'");
                    objStringBuilder.Append(" DeliveryLocationLat='" + Convert.ToDouble(_driverTimeDistanceMatrix.DeliveryLocationLat).ToString(CultureInfo.InvariantCulture) + "'");
                    objStringBuilder.Append(" DeliveryLocationLong='" + Convert.ToDouble(_driverTimeDistanceMatrix.DeliveryLocationLong).ToString(CultureInfo.InvariantCulture) + "'");
                    objStringBuilder.Append(" DriverTotalDistanceToTravel='" + _driverTimeDistanceMatrix.DriverTotalDistanceToTravel.ToString(CultureInfo.InvariantCulture) + "'");
                    objStringBuilder.Append(" DriverTotalTimeToTravel='" + _driverTimeDistanceMatrix.DriverTotalTimeToTravel.ToString(CultureInfo.InvariantCulture) + "'");
                    // Booleans are written through bool.ToString, so these attributes hold "True"
                    // or "False".
                    objStringBuilder.Append(" IsEstimatedDistanceEligible='" + _driverTimeDistanceMatrix.IsEstimatedDistanceEligible.ToString() + "'");
                    objStringBuilder.Append(" IsEstimatedDeliveryTimeEligible='" + _driverTimeDistanceMatrix.IsEstimatedDeliveryTimeEligible.ToString() + "'");
                    objStringBuilder.Append(" />");
                }

                // Item results are appended after all matrix rows, so the procedure receives both
                // element kinds in one document.
                foreach (var _driverItemWiseResults in driverEligibilityStatusResult)
                {
                    objStringBuilder.Append("<ItemWiseResult ItemSKU ='" + SecurityElement.Escape(Convert.ToString(_driverItemWiseResults.ItemSKU)) + "'");
                    objStringBuilder.Append(" BasketItemID='" + SecurityElement.Escape(Convert.ToString(_driverItemWiseResults.BasketItemID)) + "'");
                    objStringBuilder.Append(" AgentName='" + SecurityElement.Escape(Convert.ToString(_driverItemWiseResults.AgentName)) + "'");
                    objStringBuilder.Append(" Eligibility ='" + SecurityElement.Escape(Convert.ToString(_driverItemWiseResults.Eligibility)) + "'");
                    // The bit is derived again from AgentName rather than read from the result, so
                    // it is "True" exactly when the agent name is non-empty.
                    objStringBuilder.Append(" IsEligibility ='" + EligibilityBit(_driverItemWiseResults.AgentName) + "'");
                    objStringBuilder.Append(" />");
                }
                objStringBuilder.Append("</Root>");
                #endregion

                // RequiresNew keeps this write out of any ambient transaction, so an enclosing
                // transaction's outcome does not commit or roll back this work.
                using (TransactionScope trans = new TransactionScope(TransactionScopeOption.RequiresNew, TimeSpan.MaxValue))
                {
                    using (var cnn = new SqlConnection(g_CnnString))
                    {
                        // The connection is opened inside the scope, which is what enlists it.
                        // Opened before the scope, it would run the procedure outside this
                        // transaction.
                        cnn.Open();
                        using (var command = cnn.CreateCommand())
                        {
                            command.CommandText = "SpInsUpdElegibleDriverResponse";
                            command.CommandType = CommandType.StoredProcedure;
                            // A CommandTimeout of 0 lets the command run without a client-side
                            // time limit.
                            command.CommandTimeout = 0;
                            command.Parameters.AddWithValue("@XMLData", objStringBuilder.ToString());
                            command.Parameters.AddWithValue("@Condition", 0);
                            // The current field value is sent as the output parameter's initial
                            // value, and the procedure's result replaces it after execution.
                            command.Parameters.AddWithValue("@OutParameter", g_OutParameter).Direction = ParameterDirection.Output;
                            SqlParameter outErrorMessageParameter = command.Parameters.AddWithValue("@OutErrorMessage", g_ErrorMessage);
                            outErrorMessageParameter.Direction = ParameterDirection.Output;
                            // A size of -1 allows an output string of any length. An output string
                            // parameter inferred from an empty value would otherwise have size 0,
                            // which execution rejects.
                            outErrorMessageParameter.Size = -1;
                            command.ExecuteNonQuery();
                            g_OutParameter = Convert.ToInt32(command.Parameters["@OutParameter"].Value);
                            g_ErrorMessage = Convert.ToString(command.Parameters["@OutErrorMessage"].Value);
                            // Both branches complete the scope, so the procedure's work is
                            // committed either way. Only a positive output value sets _retval and
                            // makes the method return true.
                            if (g_OutParameter > 0)
                            {
                                trans.Complete();
                                _retval = GConvert.ToInt64(g_OutParameter);
                            }
                            else
                            {
                                trans.Complete();
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // An exception thrown before Complete leaves the scope uncompleted, so its work
                // rolls back. The failure is logged under the "Express Delivery" title and _retval
                // stays 0.
                LogException("Express Delivery", ex);
            }
            if (_retval < 1)
            {
                return false;
            }
            return true;
        }

        private List<DriverLocation> ListOfDriverLocation(List<DriverLocation> listItem, int indexData)
        {
            List<DriverLocation> retval = new List<DriverLocation>();
            // indexData is the exclusive end of a seven-item window that starts seven positions
            // earlier.
            var startIndex = indexData - 7;
            // When the list reaches the window's end, the window is full; otherwise it stops at
            // the list's end. With 10 drivers and indexData 14, 10 - 14 is negative, so fixedIndex
            // is 10 % 7 + 7 = 10 and items 7 to 9 are returned. This holds because the caller only
            // passes ends whose window starts inside the list.
            var fixedIndex = ((listItem.Count - indexData) >= 0) ? indexData : (listItem.Count % 7) + startIndex;
            for (int i = startIndex; i < fixedIndex; i++)
            {
                retval.Add(listItem[i]);
            }
            return retval;
        }

        private List<DriverTimeDistanceMatrix> GetFinalListOfTimeDistanceMatrixItemWise(List<DriverLocation> _driverLocation, List<ItemPickUpLocation> _itemPickUpLocation, DriverEligibilityRequestData driverEligibilityData, ThresholdLimit thresholdLimit)
        {
            // Cast requires DriverLocation and ItemPickUpLocation to be LocationCordinates. The
            // null second argument means no delivery point is prepended, so waypoint indexes match
            // list indexes.
            WayPoint[] WayPointsdriverLocation = GetWayPointArray(_driverLocation.Cast<LocationCordinates>().ToList(), null);
            WayPoint[] WayPointsItemPickUplocation = GetWayPointArray(_itemPickUpLocation.Cast<LocationCordinates>().ToList(), null);
            MatrixRequest matrixRequesttDriverToPickUpLocation = new MatrixRequest();
            matrixRequesttDriverToPickUpLocation.origins = WayPointsdriverLocation;
            // The first matrix has one row per driver in the batch and one column per pickup
            // point, and both travel times and distances are requested.
            matrixRequesttDriverToPickUpLocation.destinations = WayPointsItemPickUplocation;
            matrixRequesttDriverToPickUpLocation.matrixAttributes = new string[] { MatrixRoutingConstants.MATRIX_ATTRIBUTES_TRAVEL_TIMES, MatrixRoutingConstants.MATRIX_ATTRIBUTES_DISTANCES };
            LogData("Express Delivery: Driver to Pickup Request", this.GetJsonFromObject<MatrixRequest>(matrixRequesttDriverToPickUpLocation));
            // Result blocks until the routing call finishes. The request and the response are
            // logged as JSON before and after the call.
            var matrixResponseDriverToPickUpLocation = new MatrixRouting().GetRoutingMatrix(matrixRequesttDriverToPickUpLocation).Result;
            LogData("Express Delivery: Driver to Pickup Response", this.GetJsonFromObject<MatrixResponse>(matrixResponseDriverToPickUpLocation));
            WayPoint[] WayPointsItemPickUplocationToDelivery = GetWayPointArray(_itemPickUpLocation.Cast<LocationCordinates>().ToList(), null);
            List<ItemPickUpLocation> lstAllFinalDeliveryLocation = GetAllFinalDeliveryLocation(_itemPickUpLocation, driverEligibilityData);
            WayPoint[] WayPointsAllItemDeliveryLocation = GetWayPointArray(lstAllFinalDeliveryLocation.Cast<LocationCordinates>().ToList(), null);
            // The same request object is reused: its origins become the pickup points and its
            // destinations the single final delivery point, so the second matrix has one row per
            // pickup and one column.
            matrixRequesttDriverToPickUpLocation.origins = WayPointsItemPickUplocationToDelivery;
            matrixRequesttDriverToPickUpLocation.destinations = WayPointsAllItemDeliveryLocation;
            matrixRequesttDriverToPickUpLocation.matrixAttributes = new string[] { MatrixRoutingConstants.MATRIX_ATTRIBUTES_TRAVEL_TIMES, MatrixRoutingConstants.MATRIX_ATTRIBUTES_DISTANCES };
            LogData("Express Delivery: Pickup to delivery Request", this.GetJsonFromObject<MatrixRequest>(matrixRequesttDriverToPickUpLocation));
            var matrixResponsePickUpLocationToDelivery = new MatrixRouting().GetRoutingMatrix(matrixRequesttDriverToPickUpLocation).Result;
            LogData("Express Delivery: Pickup  to delivery Response", this.GetJsonFromObject<MatrixResponse>(matrixResponsePickUpLocationToDelivery));
            DriverTimeDistanceMatrix _driverTimeDistanceMatrix = new DriverTimeDistanceMatrix();
            #region display 2d array
            int Sourceindex = 0;
            int Destinationindex = 0;
            List<DriverTimeDistanceMatrix> lstOfTimeDistanceMatrix = new List<DriverTimeDistanceMatrix>();
            // A row is built for every line item against every driver in the batch. Sourceindex
            // follows the driver index j and Destinationindex follows the item index i, so each
            // row sums first-matrix cell [j, i] and second-matrix cell [i, 0]. With 2 items and 3
            // drivers, six rows come out: item 0 with drivers 0 to 2, then item 1 with drivers 0
            // to 2.
            for(int i = 0; i < driverEligibilityData.DriverEligibiltyLineItems.Count; i++)
            {
                for (int j = 0; j < _driverLocation.Count; j++)
                {
                    _driverTimeDistanceMatrix = new DriverTimeDistanceMatrix();
                    _driverTimeDistanceMatrix.ItemSKU = driverEligibilityData.DriverEligibiltyLineItems[i].ItemSKU;
                    _driverTimeDistanceMatrix.ItemLineNo = driverEligibilityData.DriverEligibiltyLineItems[i].LineNumber;
                    _driverTimeDistanceMatrix.BasketItemID = driverEligibilityData.DriverEligibiltyLineItems[i].BasketItemID;
                    _driverTimeDistanceMatrix.ItemPickUpLocationLat = Convert.ToDecimal(driverEligibilityData.DriverEligibiltyLineItems[i].PickupLocationLatitude);
                    _driverTimeDistanceMatrix.ItemPickUpLocationLong = Convert.ToDecimal(driverEligibilityData.DriverEligibiltyLineItems[i].PickupLocationLongitude);
                    _driverTimeDistanceMatrix.DriverEligibilityRequestUno = _driverLocation[j].DriverEligibilityRequestDetailsUno;
                    _driverTimeDistanceMatrix.DriverUno = _driverLocation[j].DriverUno;
                    _driverTimeDistanceMatrix.DriverVehicleLat = _driverLocation[j].Lat;
                    _driverTimeDistanceMatrix.DriverVehicleLong = _driverLocation[j].Long;
                    _driverTimeDistanceMatrix.DeliveryLocationLat = Convert.ToDecimal(driverEligibilityData.DeliveryLocationLatitude);
                    _driverTimeDistanceMatrix.DeliveryLocationLong = Convert.ToDecimal(driverEligibilityData.DeliveryLocationLongitude);
                    _driverTimeDistanceMatrix.DriverName = _driverLocation[j].AgentName;
                    _driverTimeDistanceMatrix.DriverTotalDistanceToTravel = GetValueFrom2DArrayDistance(
                                                                            matrixResponseDriverToPickUpLocation.matrix.distances2D,
                                                                            matrixResponsePickUpLocationToDelivery.matrix.distances2D,
                                                                            Sourceindex,
                                                                            Destinationindex, _itemPickUpLocation);
                    _driverTimeDistanceMatrix.DriverTotalTimeToTravel = GetValueFrom2DArrayTime(
                                                                          matrixResponseDriverToPickUpLocation.matrix.travelTimes2D,
                                                                          matrixResponsePickUpLocationToDelivery.matrix.travelTimes2D,
                                                                            Sourceindex,
                                                                            Destinationindex, _itemPickUpLocation);
                    // Each row gets the time flag and the distance flag separately, judged against
                    // the limits read from the DataSet's second table.
                    _driverTimeDistanceMatrix.IsEstimatedDeliveryTimeEligible = IsEligible(_driverTimeDistanceMatrix.DriverTotalTimeToTravel, thresholdLimit.DeliveryTimeLimit);
                    _driverTimeDistanceMatrix.IsEstimatedDistanceEligible = IsEligible(_driverTimeDistanceMatrix.DriverTotalDistanceToTravel, thresholdLimit.DeliveryDistanceLimit);
                    lstOfTimeDistanceMatrix.Add(_driverTimeDistanceMatrix);
                    Sourceindex = Sourceindex + 1;
                }
                _driverTimeDistanceMatrix = new DriverTimeDistanceMatrix();
                // Resetting Sourceindex to 0 makes the next item start again at the batch's first
                // driver.
                Sourceindex = 0;
                Destinationindex = Destinationindex + 1;

            }

            #endregion
            return lstOfTimeDistanceMatrix;
        }

        private bool IsEligible(double value, double therhold)
        {
            // The comparison is strict, so a value equal to the limit is not eligible. With a
            // limit of 2000, a total of 1999 passes and 2000 fails.
            if (value < therhold)
                return true;
            return false;
        }

        /// <summary>
        /// Total distance is driver to pickup plus pickup to the delivery address. For example,
        /// 1200 plus 800 gives 2000. DestinationId is clamped to the last pickup index; the pickup
        /// list holds one entry for each line item, so the clamp leaves every index as it is.
        /// </summary>
        private double GetValueFrom2DArrayDistance(int[,] resultDriverToPickUpLocation,
                                           int[,] resultPickUpLocationDelivery,
                                           int sourceId,
                                           int DestinationId, List<ItemPickUpLocation> _itemPickUpLocation)
        {
            // Column 0 of the second matrix is its only column, because its destinations hold just
            // the final delivery point.
            DestinationId = ((DestinationId > (_itemPickUpLocation.Count() - 1)) ? _itemPickUpLocation.Count() - 1 : DestinationId);
            double distanceFromDriverlocationToItemPickUpLocation = resultDriverToPickUpLocation[sourceId, DestinationId];
            double distancefromPickUpLocationToItemDeliveryLocation = resultPickUpLocationDelivery[DestinationId, 0];
            return (distanceFromDriverlocationToItemPickUpLocation) + (distancefromPickUpLocationToItemDeliveryLocation);
        }

        private double GetValueFrom2DArrayTime(int[,] resultDriverToPickUpLocation,
                                               int[,] resultPickUpLocationDelivery,
                                               int sourceId,
                                               int DestinationId, List<ItemPickUpLocation> _itemPickUpLocation)
        {
            // The same calculation as the distance version, applied to the travel time matrices,
            // so 300 plus 450 gives 750. The clamp is written with the comparison reversed but
            // yields the same index for every input.
            DestinationId = ((_itemPickUpLocation.Count() - 1) <= DestinationId) ? _itemPickUpLocation.Count() - 1 : DestinationId;
            double distanceFromDriverlocationToItemPickUpLocation = resultDriverToPickUpLocation[sourceId, DestinationId];
            double distancefromPickUpLocationToItemDeliveryLocation = resultPickUpLocationDelivery[DestinationId, 0];
            return (distanceFromDriverlocationToItemPickUpLocation) + (distancefromPickUpLocationToItemDeliveryLocation);
        }

        private List<ItemPickUpLocation> GetAllFinalDeliveryLocation(List<ItemPickUpLocation> _ItemPickUpLocation, DriverEligibilityRequestData driverEligibilityData = null)
        {
            // Only the customer's delivery coordinate goes in, as a single entry with line "0" and
            // SKU "FDL", so the pickup-to-delivery matrix has one column. driverEligibilityData
            // must be supplied, because its coordinates are read directly.
            List<ItemPickUpLocation> returnvalue = new List<ItemPickUpLocation>();
            var itemWise = new ItemPickUpLocation();
            itemWise.ItemLine = "0";
            itemWise.ItemSKU = "FDL";
            itemWise.Lat = Convert.ToDecimal(driverEligibilityData.DeliveryLocationLatitude);
            itemWise.Long = Convert.ToDecimal(driverEligibilityData.DeliveryLocationLongitude);
            returnvalue.Add(itemWise);
            return returnvalue;
        }

        private WayPoint[] GetWayPointArray(List<LocationCordinates> lstLocationCordinates,DriverEligibilityRequestData driverEligibilityData = null)
        {
            int _size = 0;

            // When request data is given, its delivery coordinate takes slot 0 and the list
            // follows from slot 1, so the array is one longer. With null the array maps one to one
            // onto the list. Coordinates are narrowed from decimal to float.
            if (driverEligibilityData != null)
            {
                _size = lstLocationCordinates.Count + 1;
            }
            else
            {
                _size = lstLocationCordinates.Count;
            }
            WayPoint[] retVal = new WayPoint[_size];
            if (driverEligibilityData != null)
            {
                WayPoint wp = new WayPoint()
                {
                    lat = Convert.ToSingle(driverEligibilityData.DeliveryLocationLatitude),
                    lng = Convert.ToSingle(driverEligibilityData.DeliveryLocationLongitude)
                };
                retVal[0] = wp;
            }
            int i = 0;
            if (driverEligibilityData != null)
            {
                i = 1;
            }
            foreach (var item in lstLocationCordinates)
            {
                WayPoint wp = new WayPoint()
                {
                    lat = Convert.ToSingle(item.Lat),
                    lng = Convert.ToSingle(item.Long)
                };
                retVal[i] = wp;
                i++;
            }

            return retVal;
        }

        private List<DriverLocation> GetDriverLocationList(DataSet _dsResult)
        {
            List<DriverLocation> lstDriverLocation = new List<DriverLocation>();
            // Each row of table 0 becomes one driver, read from fixed column names. The DataSet
            // must contain this table, and a DBNull in a numeric column makes its conversion
            // throw.
            if (_dsResult.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in _dsResult.Tables[0].Rows)
                {
                    DriverLocation _driverLocation = new DriverLocation();
                    _driverLocation.DriverEligibilityRequestDetailsUno = Convert.ToInt64(dr["DriverEligibilityRequestUno"]);
                    _driverLocation.DriverUno = Convert.ToInt64(dr["DriverUno"]);
                    _driverLocation.Lat = Convert.ToDecimal(dr["VehicleLatitutde"]);
                    _driverLocation.Long = Convert.ToDecimal(dr["VehicleLongitude"]);
                    _driverLocation.AgentName = Convert.ToString(dr["AgentName"]);
                    lstDriverLocation.Add(_driverLocation);
                }
            }
            return lstDriverLocation;
        }

        private ThresholdLimit GetThresholdLimit(DataSet _dsResult)
        {
            ThresholdLimit _thresholdLimit = new ThresholdLimit();
            if (_dsResult.Tables[1].Rows.Count > 0)
            {
                // Every row overwrites the same two limits, so only the last row counts. With no
                // rows, both limits keep whatever a new ThresholdLimit holds.
                foreach (DataRow dr in _dsResult.Tables[1].Rows)
                {
                
                    _thresholdLimit.DeliveryTimeLimit = Convert.ToDouble(dr["DeliveryTimeLimit"]);
                    _thresholdLimit.DeliveryDistanceLimit = Convert.ToDouble(dr["DeliveryDistanceLimit"]);
                }
            }
            return _thresholdLimit;
        }

        /// <summary>
        /// One pickup entry for each line item, in line item order, so a line item's index is also
        /// its pickup's index in the routing matrices.
        /// </summary>
        private List<ItemPickUpLocation> GetItemPickUpLocationList(DriverEligibilityRequestData driverEligibilityData)
        {
            List<ItemPickUpLocation> lstItemPickUpLocation = new List<ItemPickUpLocation>();
            // An empty line item list gives an empty pickup list. Each pickup keeps the item's
            // SKU, line number and basket item ID as strings next to its coordinates.
            if(driverEligibilityData.DriverEligibiltyLineItems.Count >0)
            {
                foreach(LineItems _lineItems in driverEligibilityData.DriverEligibiltyLineItems)
                {
                    ItemPickUpLocation _itemPickUpLocation = new ItemPickUpLocation();
                    _itemPickUpLocation.ItemSKU = _lineItems.ItemSKU;
                    _itemPickUpLocation.Lat = Convert.ToDecimal(_lineItems.PickupLocationLatitude);
                    _itemPickUpLocation.Long = Convert.ToDecimal(_lineItems.PickupLocationLongitude);
                    _itemPickUpLocation.ItemLine = Convert.ToString(_lineItems.LineNumber);
                    _itemPickUpLocation.BasketItemID = Convert.ToString(_lineItems.BasketItemID);
                    lstItemPickUpLocation.Add(_itemPickUpLocation);
                }
            }
            return lstItemPickUpLocation;
        }
    }
}
