/*
 * Request and response shapes for the routing matrix calls. MatrixRequest is serialized as the
 * POST body, and MatrixResponse receives either a finished matrix or status and error fields.
 * Matrix holds results as flat arrays and exposes them as origin-by-destination grids.
 */
namespace FENLAVIA.SharedLibraries.HereMap.Models
{
    public class Matrix
    {
        public int numOrigins { get; set; }
        public int numDestinations { get; set; }
        public int[] travelTimes { get; set; }
        public int[] distances { get; set; }
        public int[,] distances2D
        {
            get
            {
                int[] DistanceArray = this.distances;
                int OriginCount = this.numOrigins;
                int DestinationCount = this.numDestinations;
                int[,] Distances2D = new int[OriginCount, DestinationCount];
                int j = 0;
                int i = 0;
                // The flat array is read row by row: with 2 origins, 3 destinations and distances
                // [1,2,3,4,5,6], row 0 is 1,2,3 and row 1 is 4,5,6.
                for (int kk = 0; kk < OriginCount * DestinationCount; kk++)
                {
                    // Entries beyond the array's length become 0 and extra entries are ignored,
                    // while a null array throws once the loop runs. Zero origins or destinations
                    // make the loop run no times, so the modulo below never divides by zero.
                    Distances2D[i, j++] = kk < DistanceArray.Length ? DistanceArray[kk] : 0;
                    if ((kk + 1) % DestinationCount == 0)
                    {
                        i++;
                        j = 0;
                    }
                }
                return Distances2D;
            }
        }
        /// <summary>
        /// Builds a new grid on each read, the same way as distances2D but from travelTimes.
        /// </summary>
        public int[,] travelTimes2D
        {
            get
            {
                int[] TravelTimesArray = this.travelTimes;
                int OriginCount = this.numOrigins;
                int DestinationCount = this.numDestinations;
                int[,] TravelTimes2D = new int[OriginCount, DestinationCount];
                int j = 0;
                int i = 0;
                for (int kk = 0; kk < OriginCount * DestinationCount; kk++)
                {
                    TravelTimes2D[i, j++] = kk < TravelTimesArray.Length ? TravelTimesArray[kk] : 0;
                    if ((kk + 1) % DestinationCount == 0)
                    {
                        i++;
                        j = 0;
                    }
                }
                return TravelTimes2D;
            }
        }
        public int[] errorCodes { get; set; }
    }
    public class MatrixRoutingError
    {
    }
    public class MatrixRequest
    {
        public MatrixRequest()
        {
            // Every new request starts with the "world" region, which callers may replace before
            // serializing.
            regionDefinition = new RegionDefinition
            {
                type = Constants.MatrixRoutingConstants.MATRIX_REGION_DEFINATION_WORLD
            };
        }
        public WayPoint[] origins { get; set; }
        public WayPoint[] destinations { get; set; }
        public RegionDefinition regionDefinition { get; set; }
        public string[] matrixAttributes { get; set; }
        /// <summary>
        /// A single profile string, such as a MatrixRoutingConstants profile value; the Profile
        /// class below is not referenced by this request.
        /// </summary>
        public string profile { get; set; }
    }
    public class MatrixResponse
    {
        public string matrixId { get; set; }
        public Matrix matrix { get; set; }
        public RegionDefinition regionDefinition { get; set; }
        public string status { get; set; }
        public string statusUrl { get; set; }
        public string title { get; set; }
        public string error { get; set; }
        public string error_description { get; set; }
        public string code { get; set; }
        public string cause { get; set; }
        public string action { get; set; }
    }
    public class WayPoint
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }
    public class Profile
    {
        public string profileId { get; set; }
        public string routingMode { get; set; }
        public string transportMode { get; set; }
        public RegionDefinition regionDefinition { get; set; }
        public string departureTime { get; set; }
    }
    public class RegionDefinition
    {
        public string type { get; set; }
    }
}
