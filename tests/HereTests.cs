/*
 * Checks the HERE mapping library in two ways: by running its example program as a separate
 * process and matching its printed output, and by calling Operation.DriverEligibility over SOAP
 * and reading the per-item results. Before the example runs, its config file is rewritten so that
 * the token keys hold an already expired token, which forces a fresh token request. The program is
 * then run a second time to see the stored token reused. The eligibility tests send items with
 * their own pickup coordinates and compare flattened SKU:Eligibility:AgentName strings. One of
 * them also checks that the call writes no copy of the interface password into the log files.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FENLAVIA.SharedLibraries.HereMap.Models;
using Xunit;

namespace VelsaLia.Tests
{
    /// <summary>
    /// The HERE library's public calls, through its example, and Operation.DriverEligibility.
    /// </summary>
    public class HereTests
    {
        /// <summary>
        /// Builds one line item fragment. DriverEligibility concatenates any number of these inside
        /// DriverEligibiltyLineItems.
        /// </summary>
        private static string LineItem(string line, string sku, string latitude, string longitude, string basketItem)
        {
            return "<LineItems><LineNumber>" + line + "</LineNumber><ItemSKU>" + sku + "</ItemSKU><PickupLocationLatitude>" + latitude + "</PickupLocationLatitude>"
                + "<PickupLocationLongitude>" + longitude + "</PickupLocationLongitude><BasketItemID>" + basketItem + "</BasketItemID></LineItems>";
        }

        /// <summary>
        /// Each call gets a fresh BasketID from Soap.Unique, so tests that reuse SKUs or basket
        /// item ids never share a basket.
        /// </summary>
        private static System.Xml.Linq.XDocument DriverEligibility(string channel, string latitude, string longitude, params string[] lineItems)
        {
            return Soap.Call("Operation", "DriverEligibility", "<driverEligibilityData><DeliveryLocationLatitude>" + latitude + "</DeliveryLocationLatitude>"
                + "<DeliveryLocationLongitude>" + longitude + "</DeliveryLocationLongitude><ChannelName>" + channel + "</ChannelName><BasketID>" + Soap.Unique("BASKET") + "</BasketID>"
                + "<DriverEligibiltyLineItems>" + string.Concat(lineItems) + "</DriverEligibiltyLineItems></driverEligibilityData>");
        }

        private static string[] Results(System.Xml.Linq.XDocument reply)
        {
            // A DriverEligibilityStatusResult element may wrap others of the same name, so only
            // elements that carry an ItemSKU and hold no nested element of that name are kept.
            // Each one becomes SKU:Eligibility:AgentName. A missing agent name is null and
            // concatenates as empty, giving for example TV-4:No: for a refused item.
            return reply.Part("Body").All("DriverEligibilityStatusResult").Where(r => r.Value("ItemSKU") != null && !r.Elements().Any(e => e.Name.LocalName == "DriverEligibilityStatusResult"))
                .Select(r => r.Value("ItemSKU") + ":" + r.Value("Eligibility") + ":" + r.Value("AgentName")).ToArray();
        }

        private static string RunExample(string exe)
        {
            // The example is a net48 executable started through mono. UseShellExecute must be
            // false for standard output to be redirected.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit. Otherwise a child that fills the
                // pipe buffer would block, and the wait would never return.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void ExampleRunsEveryPublicCall()
        {
            string exe = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../src/FENLAVIA.SharedLibraries.HereMap/example/bin/Debug/net48/FENLAVIA.SharedLibraries.HereMap.Example.exe"));
            var config = XDocument.Load(exe + ".config");
            var settings = config.Root.Element("appSettings");
            // Removes every key starting with HereMap.Token, which also removes
            // HereMap.TokenExpiry. Both are then added back with a token whose expiry has already
            // passed.
            settings.Elements("add").Where(e => ((string)e.Attribute("key")).StartsWith("HereMap.Token")).Remove();
            settings.Add(new XElement("add", new XAttribute("key", "HereMap.Token"), new XAttribute("value", "1600000000.expired")),
                new XElement("add", new XAttribute("key", "HereMap.TokenExpiry"), new XAttribute("value", "2020-09-13T12:26:40.0000000Z")));
            config.Save(exe + ".config");

            // With the token expired, the first run must request a new bearer token, which is
            // reported with a lifetime of 86399 seconds.
            string output = RunExample(exe);
            Assert.Contains("GetLocation(25.2048, 55.2708): Downtown Dubai, Dubai, United Arab Emirates (Dubai, Dubai, ARE)", output);
            Assert.Contains("GetLocation(24.2075, 55.7447): Al Ain, Abu Dhabi, United Arab Emirates (Al Ain, Abu Dhabi, ARE)", output);
            Assert.Matches("GetRoutingMatrixAsync: accepted \\S+", output);
            Assert.Contains("GetToken: bearer token, 86399 s", output);
            // All four routing-matrix entry points, including the overload that takes a token,
            // must print the same 2 x 2 matrix of metres and seconds. The parentheses are escaped
            // because the name becomes part of a regex.
            foreach (string call in new[] { "GetRoutingMatrix", "GetRoutingMatrixStatus", "GetRoutingMatrixStatusWithToken", "GetRoutingMatrix\\(token\\)" })
            {
                Assert.Matches(call + ": 2 x 2\\s+origin 0 to destination 0: 8245 m, 743 s\\s+origin 0 to destination 1: 130630 m, 11768 s\\s+"
                    + "origin 1 to destination 0: 19068 m, 1718 s\\s+origin 1 to destination 1: 103871 m, 9358 s", output);
            }
            // The second run starts from whatever the first run left in the config and must report
            // that the stored token is used.
            Assert.Contains("GetToken: the stored token is used", RunExample(exe));
        }

        [Fact]
        public void FlatMatrixUnfoldsRowByRow()
        {
            // Six distances fill a 2 x 3 matrix row by row, so index 3 (value 20) starts row 1.
            // Only four travel times are given, so cells [1,1] and [1,2] stay 0.
            var matrix = new Matrix { numOrigins = 2, numDestinations = 3, distances = new[] { 10, 11, 12, 20, 21, 22 }, travelTimes = new[] { 1, 2, 3, 4 } };
            Assert.Equal(new[,] { { 10, 11, 12 }, { 20, 21, 22 } }, matrix.distances2D);
            Assert.Equal(new[,] { { 1, 2, 3 }, { 4, 0, 0 } }, matrix.travelTimes2D);
        }

        /// <summary>
        /// How many times the application's log files hold the interface password.
        /// </summary>
        private static int PasswordsInLog()
        {
            // The path runs from the test binaries to the service's Logs folder. If the folder is
            // missing, no files are read and the count is zero.
            string folder = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../src/VelsaLia/Logs"));
            int count = 0;
            foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.log") : new string[0])
            {
                // FileShare.ReadWrite allows a log to be opened while the running service still
                // has it open for writing.
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // The password is escaped so that any regex metacharacters in it are matched
                    // literally.
                    count += Regex.Matches(reader.ReadToEnd(), Regex.Escape(Soap.InterfacePassword)).Count;
                }
            }
            return count;
        }

        [Fact]
        public void DriverEligibilityNamesTheNearestDriverForEachItem()
        {
            string basketItem = Soap.Unique("BI");
            // The count is taken before the call, so only occurrences written by this call could
            // change it.
            int passwordsLogged = PasswordsInLog();
            var reply = DriverEligibility("EXPRESS", "25.2048", "55.2708",
                LineItem("1", "PHONE-1", "25.2680", "55.3100", basketItem), LineItem("2", "CASE-2", "25.0800", "55.1400", basketItem + "-2"));
            Assert.Equal("SUCCESS", reply.Part("Body").Value("Status"));
            // Each item goes to the rider nearest its own pickup, not to the rider nearest the
            // delivery point: the Deira pickup goes to the Deira rider, the Marina pickup to the
            // Marina rider.
            Assert.Equal(new[] { "PHONE-1:Yes:rider.deira", "CASE-2:Yes:rider.marina" }, Results(reply));
            // Exactly 10 matrix rows must exist for the first item's basket item id, each joined
            // to an item result. The greatest agent name among them must be the Deira rider.
            Assert.Equal("10|rider.deira", Soap.Scalar("SELECT count(*) || '|' || max(r.agent_name) FROM driver_eligibility_matrix m "
                + "JOIN driver_eligibility_item_result r ON r.response_uno = m.response_uno AND r.basket_item_id = m.basket_item_id WHERE m.basket_item_id = :'v0';", basketItem));
            // The delivery coordinates are resolved to a place name that is stored with the
            // request. The row is found by the basket item id inside its stored XML.
            Assert.Equal("Downtown Dubai, Dubai, United Arab Emirates", Soap.Scalar("SELECT delivery_location_name FROM driver_eligibility_request WHERE strpos(xml_data, :'v0') > 0;", basketItem));
            Assert.Equal(passwordsLogged, PasswordsInLog());
        }

        [Fact]
        public void DriverEligibilityGivesEachItemItsOwnPickup()
        {
            // The same SKU appears on two lines with different pickups. Results are therefore per
            // line, not per SKU, and each PHONE-6 line gets the rider nearest its own pickup.
            var reply = DriverEligibility("EXPRESS", "25.2048", "55.2708", LineItem("1", "PHONE-6", "25.2680", "55.3100", "BI-6"),
                LineItem("2", "PHONE-6", "25.0800", "55.1400", "BI-7"), LineItem("3", "CASE-8", "25.2230", "55.2960", "BI-8"));
            Assert.Equal("SUCCESS", reply.Part("Body").Value("Status"));
            Assert.Equal(new[] { "PHONE-6:Yes:rider.deira", "PHONE-6:Yes:rider.marina", "CASE-8:Yes:rider.karama" }, Results(reply));
        }

        [Fact]
        public void DriverEligibilityLooksAtTheSecondBatchOfSeven()
        {
            // Delivery and pickup both lie in Abu Dhabi, so the only acceptable answer is the Abu
            // Dhabi rider.
            var reply = DriverEligibility("EXPRESS", "24.4600", "54.3800", LineItem("1", "LAPTOP-3", "24.4539", "54.3773", "BI-3"));
            Assert.Equal(new[] { "LAPTOP-3:Yes:rider.abudhabi" }, Results(reply));
        }

        [Theory]
        [InlineData("EXPRESS", "24.2075", "55.7447")]
        [InlineData("QUICK", "25.2711", "55.3075")]
        public void DriverEligibilityRefusesPickupsBeyondTheLimits(string channel, string latitude, string longitude)
        {
            // The delivery point is near the Marina. An EXPRESS pickup in Al Ain or a QUICK pickup
            // in Deira lies beyond that channel's limit, so the item is No and has no agent.
            var reply = DriverEligibility(channel, "25.0805", "55.1403", LineItem("1", "TV-4", latitude, longitude, "BI-4"));
            Assert.Equal(new[] { "TV-4:No:" }, Results(reply));
        }

        [Fact]
        public void DriverEligibilityNeedsAnItemSku()
        {
            // An empty ItemSKU fails the whole call with ERRB0106 instead of marking only that
            // item ineligible.
            var reply = DriverEligibility("EXPRESS", "25.2048", "55.2708", LineItem("1", "", "25.2680", "55.3100", "BI-5"));
            Assert.Equal("FAILURE", reply.Value("Status"));
            Assert.Equal("ERRB0106", reply.Value("ErrorCode"));
        }
    }
}
