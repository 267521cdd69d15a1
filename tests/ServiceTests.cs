/*
 * Checks the hosted SOAP services end to end over the local HTTP port. One test confirms that each
 * service's WSDL advertises the expected number of distinct operations. Another confirms that a
 * wrong AuthHeader password yields a SOAP client fault. The last confirms that the seeded
 * credentials let a call through and leave a row in the request/response log.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace VelsaLia.Tests
{
    /// <summary>
    /// The hosted services, the AuthHeader check and the request/response log.
    /// </summary>
    public class ServiceTests
    {
        [Theory]
        [InlineData("Operation", 15)]
        [InlineData("FoodService", 3)]
        [InlineData("DTService", 2)]
        public void WsdlListsEveryOperation(string service, int count)
        {
            string wsdl = Soap.Get("http://127.0.0.1:8080/" + service + ".asmx?wsdl");
            // An operation name can appear in more than one WSDL section, so names are
            // deduplicated before counting.
            int operations = Regex.Matches(wsdl, "<wsdl:operation name=\"(\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().Count();
            Assert.Equal(count, operations);
        }

        [Fact]
        public void WrongAuthHeaderGetsUnauthorizedFault()
        {
            // Only the password differs from a normal call; the reply must carry faultcode
            // soap:Client and mention Unauthorized.
            var reply = Soap.Call("Operation", "RetrieveShipmentStatus", "<shipmentStatusRequestData><OrderNumber>ANY</OrderNumber></shipmentStatusRequestData>", "wrong-password");
            Assert.Equal("soap:Client", reply.Value("faultcode"));
            Assert.Contains("Unauthorized", reply.Value("faultstring"));
        }

        [Fact]
        public void SeededAuthHeaderPassesAndTheCallIsLogged()
        {
            // A fresh driver ID makes the later log query match only this call, so the expected
            // count of 1 holds across repeated runs against the same database.
            string driver = Soap.Unique("DRV");
            var reply = Soap.Call("FoodService", "DriverRating", "<driverRatingRequestData><OrderNumber></OrderNumber><DriverID>" + driver + "</DriverID></driverRatingRequestData>");
            // The empty OrderNumber must fail validation with ERRB0003.
            Assert.Equal("FAILURE", reply.Value("Status"));
            Assert.Equal("ERRB0003", reply.Value("ErrorCode"));
            Assert.Equal("OrderNumber is Required.", reply.Value("ErrorDescription"));
            // The driver ID goes in as psql variable v0, and :'v0' quotes it as a literal; strpos
            // > 0 means the text occurs in the logged request.
            Assert.Equal("1", Soap.Scalar("SELECT count(*) FROM request_response_log WHERE company_uno = 1 AND strpos(request_data, :'v0') > 0 AND strpos(response_data, 'ERRB0003') > 0;", driver));

            // The same request refused with the wrong password shows that the earlier pass came
            // from the seeded header.
            var refused = Soap.Call("FoodService", "DriverRating", "<driverRatingRequestData><OrderNumber>X</OrderNumber></driverRatingRequestData>", "wrong-password");
            Assert.Contains("Unauthorized", refused.Value("faultstring"));
        }
    }
}
