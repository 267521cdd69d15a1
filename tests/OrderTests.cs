/*
 * Exercises the order lifecycle of the Operation service: creation and update through
 * ShipmentOrder, status lookup, rescheduling and its history, closure, cancellation, the
 * per-driver delivery list and the IVR confirmation calls. CreateOrder and CloseOrder are internal
 * so that the inventory and food tests build on the same two-line order and the same closure. Each
 * helper asserts SUCCESS itself, so a failing setup stops the calling test at that point. Most
 * tests take an order through creation, sometimes closure, and then check both the reply and what
 * RetrieveShipmentStatus reports in IsUpdateAllowed.
 */
using System;
using System.Linq;
using Xunit;

namespace VelsaLia.Tests
{
    /// <summary>
    /// The order jobs of Operation.asmx and the rules they rest on.
    /// </summary>
    public class OrderTests
    {
        internal static string CreateOrder(string orderNumber, string skuA = "SKU-A", string skuB = "SKU-B", string orderType = "NEW", string city = "DXB")
        {
            var reply = Soap.Call("Operation", "ShipmentOrder", "<shipmentOrderRequestData><OrderNumber>" + orderNumber + "</OrderNumber>"
                + "<CustomerName>Mariam</CustomerName><Address>Villa 7</Address><City>" + city + "</City><OrderType>" + orderType + "</OrderType>"
                + "<CTSValue>99.5</CTSValue><DeliveryLocationLatitude>25.2</DeliveryLocationLatitude><DeliveryLocationLongitude>55.27</DeliveryLocationLongitude>"
                + "<LineItems><LineItem><LineNumber>1</LineNumber><SIC>" + skuA + "</SIC><QuantityOrdered>1</QuantityOrdered><TONumber>TO-" + orderNumber + "-1</TONumber></LineItem>"
                + "<LineItem><LineNumber>2</LineNumber><SIC>" + skuB + "</SIC><QuantityOrdered>2</QuantityOrdered><TONumber>TO-" + orderNumber + "-2</TONumber></LineItem></LineItems>"
                + "<AdditionalInfos><AdditionalInfo><Name>GiftWrap</Name><Value>Yes</Value></AdditionalInfo></AdditionalInfos></shipmentOrderRequestData>");
            Assert.Equal("SUCCESS", reply.Value("Status"));
            return reply.Value("LPRefNumber");
        }

        /// <summary>
        /// Closes the order as DELIVERED at deliveryTime, with one small base64 signature document
        /// as proof of delivery. The "s" format writes the time with no fraction and no offset.
        /// </summary>
        internal static void CloseOrder(string orderNumber, string deliveredBy, DateTime deliveryTime)
        {
            var reply = Soap.Call("Operation", "OrderClosure", "<orderClosureData><OrderNumber>" + orderNumber + "</OrderNumber>"
                + "<DeliveryTime>" + deliveryTime.ToString("s") + "</DeliveryTime><DeliveryStatus>DELIVERED</DeliveryStatus><DeliveredBy>" + deliveredBy + "</DeliveredBy>"
                + "<Remarks>handed over</Remarks><PODDetails><PODDocuments><DocumentName>sign</DocumentName><DocumentType>Signature</DocumentType>"
                + "<DocumentFile>c2lnbg==</DocumentFile><DocumentFileExtension>png</DocumentFileExtension></PODDocuments></PODDetails></orderClosureData>");
            Assert.Equal("SUCCESS", reply.Value("Status"));
        }

        /// <summary>
        /// Returns IsUpdateAllowed. The tests below expect N once an order has been closed or
        /// cancelled.
        /// </summary>
        private static string Status(string orderNumber)
        {
            return Soap.Call("Operation", "RetrieveShipmentStatus", "<shipmentStatusRequestData><OrderNumber>" + orderNumber + "</OrderNumber></shipmentStatusRequestData>").Value("IsUpdateAllowed");
        }

        [Fact]
        public void ShipmentOrderCreatesAndUpdatesAnOrder()
        {
            string orderNumber = Soap.Unique("ORD");
            string lpRefNumber = CreateOrder(orderNumber);
            Assert.False(string.IsNullOrEmpty(lpRefNumber));
            Assert.Equal(lpRefNumber, CreateOrder(orderNumber, "SKU-C"));
            Assert.Equal("2", Soap.Scalar("SELECT count(*) FROM order_item i JOIN orders o USING (order_uno) WHERE o.order_number = :'v0';", orderNumber));
            Assert.Equal("SKU-C", Soap.Scalar("SELECT i.sic FROM order_item i JOIN orders o USING (order_uno) WHERE o.order_number = :'v0' AND i.line_number = '1';", orderNumber));
        }

        [Theory]
        [InlineData("LON", "ORD", "A", "ERRB0101")]
        [InlineData("DXB", "", "A", "ERRB0112")]
        [InlineData("DXB", "ORD", "", "ERRB0113")]
        public void ShipmentOrderChecksCityOrderNumberAndCustomer(string city, string prefix, string customerName, string errorCode)
        {
            // An empty prefix sends an empty OrderNumber. Each row breaks a single field: city LON
            // gives ERRB0101, a missing order number ERRB0112, and a missing customer ERRB0113.
            string orderNumber = prefix.Length == 0 ? "" : Soap.Unique(prefix);
            var reply = Soap.Call("Operation", "ShipmentOrder", "<shipmentOrderRequestData><OrderNumber>" + orderNumber + "</OrderNumber><CustomerName>" + customerName + "</CustomerName>"
                + "<City>" + city + "</City><OrderType>NEW</OrderType><PreferredDeliveryDateTime>2026-12-24T19:00:00</PreferredDeliveryDateTime></shipmentOrderRequestData>");
            Assert.Equal("FAILURE", reply.Value("Status"));
            Assert.Equal(errorCode, reply.Value("ErrorCode"));
        }

        [Fact]
        public void RetrieveShipmentStatusShowsStatusAndLpRefNumber()
        {
            string orderNumber = Soap.Unique("ORD");
            string lpRefNumber = CreateOrder(orderNumber);
            // The reply carries two Status elements: the one in Body is the call's outcome, and
            // the one in Header is the order's status name. Each is read through its own Part.
            var reply = Soap.Call("Operation", "RetrieveShipmentStatus", "<shipmentStatusRequestData><OrderNumber>" + orderNumber + "</OrderNumber>"
                + "<LPRefNumber>" + lpRefNumber + "</LPRefNumber></shipmentStatusRequestData>");
            Assert.Equal("SUCCESS", reply.Part("Body").Value("Status"));
            Assert.Equal("Order Created", reply.Part("Header").Value("Status"));
            Assert.Equal(lpRefNumber, reply.Value("LPRefNumber"));
            Assert.Equal("Y", reply.Value("IsUpdateAllowed"));

            // An unknown order gives ERRB0103 and still answers IsUpdateAllowed with N.
            var unknown = Soap.Call("Operation", "RetrieveShipmentStatus", "<shipmentStatusRequestData><OrderNumber>NO-SUCH-ORDER</OrderNumber></shipmentStatusRequestData>");
            Assert.Equal("ERRB0103", unknown.Value("ErrorCode"));
            Assert.Equal("N", unknown.Value("IsUpdateAllowed"));
        }

        [Fact]
        public void RescheduleShowsInOrderHistoryAfterCreation()
        {
            string orderNumber = Soap.Unique("ORD");
            CreateOrder(orderNumber);
            // Status code 8 with a reason and remarks shows in the history as RESCHEDULED right
            // after CREATED. The reason and remarks stay on that second entry.
            var update = Soap.Call("Operation", "OrderStatusUpdate", "<orderStatusUpdateData><OrderNumber>" + orderNumber + "</OrderNumber><StatusCode>8</StatusCode>"
                + "<Reason>Customer travelling</Reason><Remarks>next week</Remarks></orderStatusUpdateData>");
            Assert.Equal("SUCCESS", update.Value("Status"));
            var history = Soap.Call("Operation", "GetOrderHistoryDetails", "<orderHistoryRequestData><OrderNumber>" + orderNumber + "</OrderNumber></orderHistoryRequestData>")
                .All("OrderHistoryResponseData");
            Assert.Equal(new[] { "CREATED", "RESCHEDULED" }, history.Select(h => h.Value("StatusCode")));
            Assert.Equal("Customer travelling", history[1].Value("Reason"));
            Assert.Equal("next week", history[1].Value("Remarks"));
        }

        [Fact]
        public void OrderStatusUpdateRefusesRescheduleWithoutReasonAndUnknownOrders()
        {
            string orderNumber = Soap.Unique("ORD");
            CreateOrder(orderNumber);
            // Status code 8 without a Reason is refused with ERRB0106. An unknown order is refused
            // with ERRB0102 even for another code, 3.
            var noReason = Soap.Call("Operation", "OrderStatusUpdate", "<orderStatusUpdateData><OrderNumber>" + orderNumber + "</OrderNumber><StatusCode>8</StatusCode></orderStatusUpdateData>");
            Assert.Equal("ERRB0106", noReason.Value("ErrorCode"));
            Assert.Equal("Reason is required to reschedule", noReason.Value("ErrorDescription"));
            var unknown = Soap.Call("Operation", "OrderStatusUpdate", "<orderStatusUpdateData><OrderNumber>NO-SUCH-ORDER</OrderNumber><StatusCode>3</StatusCode></orderStatusUpdateData>");
            Assert.Equal("ERRB0102", unknown.Value("ErrorCode"));
        }

        [Fact]
        public void DriverDeliveryOrderListGivesEachClosedOrderOnce()
        {
            // A fresh driver name keeps the list down to the two orders closed here.
            string driver = Soap.Unique("DRIVER");
            string first = Soap.Unique("ORD"), second = Soap.Unique("ORD");
            CreateOrder(first);
            CreateOrder(second);
            // Both closures fall on the same day, two and a half hours apart, and the list must
            // return them in that order, each once.
            CloseOrder(first, driver, new DateTime(2026, 3, 5, 10, 0, 0));
            CloseOrder(second, driver, new DateTime(2026, 3, 5, 12, 30, 0));
            var entries = Soap.Call("Operation", "DriverDeliveryOrderList", "<driverDeliveryRequest><DeliveredBy>" + driver + "</DeliveredBy>"
                + "<DeliveryDate>2026-03-05T00:00:00</DeliveryDate></driverDeliveryRequest>").All("DriverDeliveryOrderListResponseData");
            Assert.Equal(new[] { first, second }, entries.Select(e => e.Value("OrderNumber")));
            Assert.All(entries, e => Assert.Equal("Delivery Completed", e.Value("OrderStatus")));

            // The next day holds no deliveries for this driver, which is reported as ERRB0102.
            var none = Soap.Call("Operation", "DriverDeliveryOrderList", "<driverDeliveryRequest><DeliveredBy>" + driver + "</DeliveredBy>"
                + "<DeliveryDate>2026-03-06T00:00:00</DeliveryDate></driverDeliveryRequest>");
            Assert.Equal("ERRB0102", none.Value("ErrorCode"));
        }

        [Fact]
        public void OrderClosureOfADeliveredOrderIsRefused()
        {
            string orderNumber = Soap.Unique("ORD");
            CreateOrder(orderNumber);
            CloseOrder(orderNumber, "driver.one", DateTime.Now);
            // A second closure, this time by another driver, is refused with the already-taken
            // message, and the order no longer allows updates.
            var again = Soap.Call("Operation", "OrderClosure", "<orderClosureData><OrderNumber>" + orderNumber + "</OrderNumber><DeliveryTime>2026-03-05T10:00:00</DeliveryTime>"
                + "<DeliveryStatus>DELIVERED</DeliveryStatus><DeliveredBy>driver.two</DeliveredBy></orderClosureData>");
            Assert.Equal("FAILURE", again.Value("Status"));
            Assert.Equal("Sorry!!  The Action has been already taken against this order", again.Value("ErrorDescription"));
            Assert.Equal("N", Status(orderNumber));
        }

        [Fact]
        public void CancelOrderCancelsOpenOrdersOnly()
        {
            string open = Soap.Unique("ORD"), delivered = Soap.Unique("ORD");
            CreateOrder(open);
            CreateOrder(delivered);
            CloseOrder(delivered, "driver.one", DateTime.Now);
            // Cancelling the open order turns IsUpdateAllowed to N.
            var cancelled = Soap.Call("Operation", "CancelOrder", "<OrderCancelRequestData><OrderNumber>" + open + "</OrderNumber><Reason>Duplicate</Reason></OrderCancelRequestData>");
            Assert.Equal("SUCCESS", cancelled.Value("Status"));
            Assert.Equal("N", Status(open));
            // The delivered order cannot be cancelled and gets the same already-taken message as a
            // repeated closure.
            var refused = Soap.Call("Operation", "CancelOrder", "<OrderCancelRequestData><OrderNumber>" + delivered + "</OrderNumber></OrderCancelRequestData>");
            Assert.Equal("FAILURE", refused.Value("Status"));
            Assert.Equal("Sorry!!  The Action has been already taken against this order", refused.Value("ErrorDescription"));
            // A second cancel of an already cancelled order fails with a different message, about
            // items already rescheduled or cancelled.
            var again = Soap.Call("Operation", "CancelOrder", "<OrderCancelRequestData><OrderNumber>" + open + "</OrderNumber></OrderCancelRequestData>");
            Assert.Equal("Sorry!! Some Order items already rescheduled/cancelled", again.Value("ErrorDescription"));
        }

        [Fact]
        public void ShipmentOrderOfTypeCancelCancelsTheOrder()
        {
            string orderNumber = Soap.Unique("ORD");
            CreateOrder(orderNumber);
            // OrderType cancel, in lower case and with no line items, cancels the existing order.
            // The reply's LPRefNumber is then the order number itself, and the status name becomes
            // Cancelled.
            var reply = Soap.Call("Operation", "ShipmentOrder", "<shipmentOrderRequestData><OrderNumber>" + orderNumber + "</OrderNumber><CustomerName>A</CustomerName>"
                + "<City>DXB</City><OrderType>cancel</OrderType></shipmentOrderRequestData>");
            Assert.Equal("SUCCESS", reply.Value("Status"));
            Assert.Equal(orderNumber, reply.Value("LPRefNumber"));
            Assert.Equal("Cancelled", Soap.Scalar("SELECT s.status_name FROM orders o JOIN order_status s USING (order_status_uno) WHERE o.order_number = :'v0';", orderNumber));
        }

        [Fact]
        public void IvrCheckAndUpdateAnswerForRealOrdersOnly()
        {
            string orderNumber = Soap.Unique("ORD");
            CreateOrder(orderNumber);
            // An open order is due a confirmation call, so CallingFlag is Y.
            var check = Soap.Call("Operation", "IVRDeliveryConfirmationCheck", "<IVRDeliveryConfirmationCheckRequestData><LastMileCheckDetails><ShipmentID>" + orderNumber
                + "</ShipmentID></LastMileCheckDetails></IVRDeliveryConfirmationCheckRequestData>");
            Assert.Equal("SUCCESS", check.Value("Status"));
            Assert.Equal("Y", check.Value("CallingFlag"));
            // The IVR status is stored as the remarks of a history entry whose reason is IVR
            // confirmation.
            var update = Soap.Call("Operation", "IVRDeliveryConfirmationUpdate", "<IVRDeliveryConfirmationUpdateRequestData><IVRUpdate><ShipmentID>" + orderNumber
                + "</ShipmentID><ShipmentStatus>CUSTOMER CONFIRMED</ShipmentStatus></IVRUpdate></IVRDeliveryConfirmationUpdateRequestData>");
            Assert.Equal("SUCCESS", update.Value("Status"));
            Assert.Equal("CUSTOMER CONFIRMED", Soap.Scalar("SELECT h.remarks FROM order_history h JOIN orders o USING (order_uno) WHERE o.order_number = :'v0' AND h.reason = 'IVR confirmation';", orderNumber));

            // For unknown orders the check answers ERRB0106 and the update answers ERRB0107.
            var unknownCheck = Soap.Call("Operation", "IVRDeliveryConfirmationCheck", "<IVRDeliveryConfirmationCheckRequestData><LastMileCheckDetails><ShipmentID>NO-SUCH-ORDER"
                + "</ShipmentID></LastMileCheckDetails></IVRDeliveryConfirmationCheckRequestData>");
            Assert.Equal("ERRB0106", unknownCheck.Value("ErrorCode"));
            var unknownUpdate = Soap.Call("Operation", "IVRDeliveryConfirmationUpdate", "<IVRDeliveryConfirmationUpdateRequestData><IVRUpdate><ShipmentID>NO-SUCH-ORDER"
                + "</ShipmentID><ShipmentStatus>CONFIRMED</ShipmentStatus></IVRUpdate></IVRDeliveryConfirmationUpdateRequestData>");
            Assert.Equal("ERRB0107", unknownUpdate.Value("ErrorCode"));
        }

        [Fact]
        public void IvrCheckDoesNotCallForDeliveredOrders()
        {
            string orderNumber = Soap.Unique("ORD");
            CreateOrder(orderNumber);
            CloseOrder(orderNumber, "driver.one", DateTime.Now);
            // Once the order is delivered, the check answers CallingFlag N.
            var check = Soap.Call("Operation", "IVRDeliveryConfirmationCheck", "<IVRDeliveryConfirmationCheckRequestData><LastMileCheckDetails><ShipmentID>" + orderNumber
                + "</ShipmentID></LastMileCheckDetails></IVRDeliveryConfirmationCheckRequestData>");
            Assert.Equal("N", check.Value("CallingFlag"));
        }
    }
}
