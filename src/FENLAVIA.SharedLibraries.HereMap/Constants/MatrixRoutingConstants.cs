/*
 * Holds the literal strings the matrix routing requests use. These are the attribute names for
 * MatrixRequest.matrixAttributes, the profile names, the routing and transport modes, and the
 * region type that MatrixRequest's constructor puts into regionDefinition.
 */
namespace FENLAVIA.SharedLibraries.HereMap.Constants

{
    public class MatrixRoutingConstants
    {
        //Matrix Attributes
        public const string MATRIX_ATTRIBUTES_TRAVEL_TIMES = "travelTimes";
        public const string MATRIX_ATTRIBUTES_DISTANCES = "distances";
        //Profiles
        public const string MATRIX_PROFILE_CARFAST = "carFast";
        public const string MATRIX_PROFILE_CARSHORT = "carShort";
        public const string MATRIX_PROFILE_TRUCKFAST = "truckFast";
        public const string MATRIX_PROFILE_PEDESTRIAN = "pedestrian";
        public const string MATRIX_PROFILE_BICYCLE = "bicycle";
        //Routing Modes
        public const string MATRIX_ROUTING_MODE_FAST = "fast";
        public const string MATRIX_ROUTING_MODE_SHORT = "short";
        //Transport Modes
        public const string MATRIX_TRANSPORT_MODE_CAR = "car";
        public const string MATRIX_TRANSPORT_MODE_TRUCK = "truck";
        public const string MATRIX_TRANSPORT_MODE_PEDESTRIAN = "pedestrian";
        public const string MATRIX_TRANSPORT_MODE_BICYCLE = "bicycle";
        //RegionDefination
        public const string MATRIX_REGION_DEFINATION_WORLD = "world";

    }
}
