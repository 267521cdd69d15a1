/*
 * Drives the FoodService and DTService SOAP operations through Soap.Call and checks both the XML
 * replies and the database rows, read back with Soap.Scalar. FoodShipment and Rider build their
 * request bodies by string concatenation, so each argument goes into the XML exactly as given,
 * empty strings included. Every test makes its own order numbers with Soap.Unique, so rows left by
 * earlier runs don't disturb the assertions. The shipment-confirmation test first reaches the
 * Delivery Completed state through OrderTests.CreateOrder and OrderTests.CloseOrder.
 */
using System.Linq;
using Xunit;

namespace VelsaLia.Tests
{
    /// <summary>
    /// The FoodService and DTService jobs.
    /// </summary>
    public class FoodTests
    {
        /// <summary>
        /// Sends one food shipment whose customer, city, payment mode, value and customer
        /// coordinates are fixed. Only the order, restaurant code, restaurant coordinates,
        /// preferred time and customer name vary. An empty preferredTime still sends an empty
        /// PreferredDeliveryDateTime element, and the validation theory below relies on blank
        /// values arriving as empty elements.
        /// </summary>
        private static System.Xml.Linq.XDocument FoodShipment(string orderNumber, string restaurantCode, string latitude, string longitude, string preferredTime = "", string customerName = "Hamad")
        {
            return Soap.Call("FoodService", "FoodShipment", "<foodShipmentOrderRequestData><OrderNumber>" + orderNumber + "</OrderNumber>"
                + "<RestaurantCode>" + restaurantCode + "</RestaurantCode><RestaurantName>Shawarma House</RestaurantName><RestaurantCity>DXB</RestaurantCity>"
                + "<RestaurantLocationLatitude>" + latitude + "</RestaurantLocationLatitude><RestaurantLocationLongitude>" + longitude + "</RestaurantLocationLongitude>"
                + "<CustomerName>" + customerName + "</CustomerName><CustomerAddress>Tower 3</CustomerAddress><CustomerCity>DXB</CustomerCity><Mode>COD</Mode><CTSValue>42.5</CTSValue>"
                + "<CustomerLocationLatitude>25.21</CustomerLocationLatitude><CustomerLocationLongitude>55.28</CustomerLocationLongitude>"
                + "<PreferredDeliveryDateTime>" + preferredTime + "</PreferredDeliveryDateTime>"
                + "<AdditionalInfos><AdditionalInfo><Name>Cutlery</Name><Value>No</Value></AdditionalInfo></AdditionalInfos></foodShipmentOrderRequestData>");
        }

        private static System.Xml.Linq.XDocument Rider(string orderNumber)
        {
            return Soap.Call("FoodService", "GetRiderCoordinates", "<riderCoordinatesRequestData><OrderNumber>" + orderNumber + "</OrderNumber></riderCoordinatesRequestData>");
        }

        [Fact]
        public void FoodShipmentHandsEachOrderToTheNearestRider()
        {
            // The two orders come from restaurants in different areas, so each one must go to a
            // different rider. Only the second order carries a preferred delivery time.
            string deira = Soap.Unique("FOOD"), marina = Soap.Unique("FOOD");
            Assert.Equal("SUCCESS", FoodShipment(deira, "R-DEIRA", "25.2700", "55.3080").Value("Status"));
            Assert.Equal("SUCCESS", FoodShipment(marina, "R-MARINA", "25.0810", "55.1410", "2026-12-24T19:00:00").Value("Status"));

            // The rider is reported at the rider's own position, close to the restaurant but not
            // equal to it. The location name comes in English and also in the other-language
            // field.
            var first = Rider(deira);
            Assert.Equal("25.2711", first.Value("RiderLatitude"));
            Assert.Equal("55.3075", first.Value("RiderLongitude"));
            Assert.Equal("Deira, Dubai", first.Value("RiderLocationEN"));
            Assert.Equal("ديرة، دبي", first.Value("RiderLocationOL"));
            Assert.Equal("Dubai Marina, Dubai", Rider(marina).Value("RiderLocationEN"));
            // The arguments fill v0 and v1 in order. Each of the two shipment requests, found by
            // its order number inside the logged request text, must leave exactly one row with
            // condition_uno 2, for a count of 2.
            Assert.Equal("2", Soap.Scalar("SELECT count(*) FROM request_response_log WHERE condition_uno = 2 AND (strpos(request_data, :'v0') > 0 OR strpos(request_data, :'v1') > 0);", deira, marina));
        }

        [Theory]
        [InlineData("", "", "Hamad", "ERRB0101")]
        [InlineData("R-1", "next tuesday-ish", "Hamad", "ERRB0105")]
        [InlineData("R-1", "2026-12-24T19:00:00", "", "ERRB0106")]
        public void FoodShipmentChecksRestaurantPreferredTimeAndCustomer(string restaurantCode, string preferredTime, string customerName, string errorCode)
        {
            // The coordinates are valid here, so the one field each row blanks or garbles decides
            // the error code.
            var reply = FoodShipment(Soap.Unique("FOOD"), restaurantCode, "25.27", "55.30", preferredTime, customerName);
            Assert.Equal("FAILURE", reply.Value("Status"));
            Assert.Equal(errorCode, reply.Value("ErrorCode"));
        }

        [Fact]
        public void RiderCoordinatesOfAnOrderWithoutRiderFindNothing()
        {
            // An order that never went through FoodShipment has no rider. The call still answers
            // SUCCESS and signals the empty result only through ErrorCode and ErrorDescription.
            var reply = Rider("NO-SUCH-ORDER");
            Assert.Equal("SUCCESS", reply.Value("Status"));
            Assert.Equal("ERRB000128", reply.Value("ErrorCode"));
            Assert.Equal("No Result Found", reply.Value("ErrorDescription"));
        }

        [Fact]
        public void DriverRatingIsStoredForKnownOrdersOnly()
        {
            string orderNumber = Soap.Unique("FOOD");
            FoodShipment(orderNumber, "R-DEIRA", "25.2700", "55.3080");
            // The rating and comments are joined with a pipe and must be found against the order
            // created just before, matched through the orders table.
            var rated = Soap.Call("FoodService", "DriverRating", "<driverRatingRequestData><OrderNumber>" + orderNumber + "</OrderNumber><DriverID>rider.deira</DriverID>"
                + "<Rating>4.5</Rating><Comments>Hot and quick</Comments></driverRatingRequestData>");
            Assert.Equal("SUCCESS", rated.Value("Status"));
            Assert.Equal("4.5|Hot and quick", Soap.Scalar("SELECT r.rating || '|' || r.comments FROM driver_rating r JOIN orders o USING (order_uno) WHERE o.order_number = :'v0';", orderNumber));

            // An unknown order number is refused with a description that names it. This request
            // also carries no DriverID.
            var refused = Soap.Call("FoodService", "DriverRating", "<driverRatingRequestData><OrderNumber>NO-SUCH-ORDER</OrderNumber><Rating>3</Rating></driverRatingRequestData>");
            Assert.Equal("FAILURE", refused.Value("Status"));
            Assert.Equal("Order NO-SUCH-ORDER not found", refused.Value("ErrorDescription"));
        }

        [Fact]
        public void ShipmentConfirmationTakesAnOrderOffTheList()
        {
            string orderNumber = Soap.Unique("ORD");
            OrderTests.CreateOrder(orderNumber);
            OrderTests.CloseOrder(orderNumber, "driver.one", System.DateTime.Now);
            // Single requires the closed order to appear exactly once in the pending list. Its
            // OrderUno, not the order number, is the key the confirmation call takes.
            var listed = Soap.Call("DTService", "GetShipmentConfirmation", "").All("ShipmentConfirmationResponseData").Single(e => e.Value("OrderNumber") == orderNumber);
            Assert.Equal("Delivery Completed", listed.Value("Status"));
            string orderUno = listed.Value("OrderUno");

            // A RECEIVED confirmation answers the string true, and the order drops out of the next
            // listing.
            var confirmed = Soap.Call("DTService", "ShipmentConfirmation", "<OrderUno>" + orderUno + "</OrderUno><Status>RECEIVED</Status><ErrorDescription></ErrorDescription>");
            Assert.Equal("true", confirmed.Value("Status"));
            Assert.DoesNotContain(Soap.Call("DTService", "GetShipmentConfirmation", "").All("OrderNumber"), e => e.Value == orderNumber);

            // Confirming the same OrderUno a second time answers false, and so does OrderUno 0, so
            // each listed order can be confirmed only once.
            var again = Soap.Call("DTService", "ShipmentConfirmation", "<OrderUno>" + orderUno + "</OrderUno><Status>RECEIVED</Status>");
            Assert.Equal("false", again.Value("Status"));
            var unknown = Soap.Call("DTService", "ShipmentConfirmation", "<OrderUno>0</OrderUno><Status>RECEIVED</Status>");
            Assert.Equal("false", unknown.Value("Status"));
        }
    }
}
