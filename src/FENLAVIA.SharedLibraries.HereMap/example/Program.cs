/*
 * Calls each HERE map helper in turn and prints what it returns. Main looks up an address for two
 * points, then asks for the same 2-by-2 matrix twice: once directly, and once asynchronously,
 * fetching the result by the returned matrixId. It then requests an OAuth token. The calls that
 * read the stored token run afterwards in a new application domain through DoCallBack. Every call
 * blocks on Result, so a faulted task ends the program with an AggregateException.
 */
using System;
using FENLAVIA.SharedLibraries.HereMap.Constants;
using FENLAVIA.SharedLibraries.HereMap.Helpers;
using FENLAVIA.SharedLibraries.HereMap.Models;

namespace FENLAVIA.SharedLibraries.HereMap.Example
{
    /// <summary>
    /// Names two places and asks the routing matrix between them in each way the library offers.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Builds a new request on every read, with two origins, two destinations, travel times and
        /// distances. This lets the second application domain, which shares no static state with
        /// the first, get an identical request.
        /// </summary>
        private static MatrixRequest Request
        {
            get
            {
                return new MatrixRequest
                {
                    origins = new[] { new WayPoint { lat = 25.2711f, lng = 55.3075f }, new WayPoint { lat = 25.0805f, lng = 55.1403f } },
                    destinations = new[] { new WayPoint { lat = 25.2048f, lng = 55.2708f }, new WayPoint { lat = 24.4539f, lng = 54.3773f } },
                    matrixAttributes = new[] { MatrixRoutingConstants.MATRIX_ATTRIBUTES_TRAVEL_TIMES, MatrixRoutingConstants.MATRIX_ATTRIBUTES_DISTANCES }
                };
            }
        }

        public static void Main()
        {
            GeoLocation geoLocation = new GeoLocation();
            foreach (WayPoint point in new[] { new WayPoint { lat = 25.2048f, lng = 55.2708f }, new WayPoint { lat = 24.2075f, lng = 55.7447f } })
            {
                GeoAddress address = geoLocation.GetLocation(point.lat, point.lng).Result;
                Console.WriteLine("GetLocation({0}, {1}): {2} ({3}, {4}, {5})", point.lat, point.lng, address.LocationAddress, address.City, address.State, address.CountryCode);
            }

            MatrixRequest request = Request;
            MatrixRouting matrixRouting = new MatrixRouting();
            Print("GetRoutingMatrix", matrixRouting.GetRoutingMatrix(request).Result);

            // This call returns only the acceptance. Its matrixId is what the status request
            // needs, so the two calls must stay in this order.
            MatrixResponse accepted = matrixRouting.GetRoutingMatrixAsync(request).Result;
            Console.WriteLine("GetRoutingMatrixAsync: {0} {1}", accepted.status, accepted.matrixId);
            Print("GetRoutingMatrixStatus", matrixRouting.GetRoutingMatrixStatus(accepted.matrixId).Result);

            TokenResponse token = new OAuthToken().GetToken().Result;
            Console.WriteLine("GetToken: {0}", token == null ? "the stored token is used" : token.token_type + " token, " + token.expires_in + " s");

            // Mono keeps the app settings it has read even after RefreshSection, so the calls that
            // read the stored token run in a fresh application domain.
            AppDomain.CreateDomain("token", null, AppDomain.CurrentDomain.SetupInformation).DoCallBack(RunTokenCalls);
        }

        /// <summary>
        /// Runs inside the new domain, where statics from the first domain are not visible, so it
        /// creates its own MatrixRouting and reads Request afresh.
        /// </summary>
        private static void RunTokenCalls()
        {
            MatrixRouting matrixRouting = new MatrixRouting();
            MatrixResponse acceptedWithToken = matrixRouting.GetRoutingMatrixWithToken(Request).Result;
            Console.WriteLine("GetRoutingMatrixWithToken: {0} {1}", acceptedWithToken.status, acceptedWithToken.statusUrl);
            // The status is followed through the statusUrl returned by the token-based submission,
            // not through a matrixId as in Main.
            Print("GetRoutingMatrixStatusWithToken", matrixRouting.GetRoutingMatrixStatusWithToken(acceptedWithToken.statusUrl).Result);
            Print("GetRoutingMatrix(token)", matrixRouting.GetRoutingMatrix(CommonHelper.BearerToken, Request).Result);
        }

        private static void Print(string title, MatrixResponse response)
        {
            // Expects distances2D and travelTimes2D to be numOrigins-by-numDestinations. For the
            // 2-by-2 request this prints four lines: origin 0 to destinations 0 and 1, then origin
            // 1 to both.
            Console.WriteLine("{0}: {1} x {2}", title, response.matrix.numOrigins, response.matrix.numDestinations);
            for (int origin = 0; origin < response.matrix.numOrigins; origin++)
            {
                for (int destination = 0; destination < response.matrix.numDestinations; destination++)
                {
                    Console.WriteLine("  origin {0} to destination {1}: {2} m, {3} s", origin, destination,
                        response.matrix.distances2D[origin, destination], response.matrix.travelTimes2D[origin, destination]);
                }
            }
        }
    }
}
