/*
 * Enums that pair each profile, transport mode and routing mode with its request string in a
 * Description attribute; the strings match MatrixRoutingConstants.
 */
using System.ComponentModel;

namespace FENLAVIA.SharedLibraries.HereMap.Enums
{
    public class MatrixRoutingEnums
    {
        public enum Profile
        {
            [Description("carFast")] CarFast,
            [Description("carShort")] CarShort,
            [Description("truckFast")] TruckFast,
            [Description("pedestrian")] Pedestrian,
            [Description("bicycle")] Bicycle
        }
        public enum TransportMode
        {
            [Description("car")] Car,
            [Description("truck")] Truck,
            /// <summary>
            /// Pedestrian is set to 3 and Bicycle follows as 4, after Car 0 and Truck 1, so no
            /// member has the value 2; ErrorCodes repeats this numbering.
            /// </summary>
            [Description("pedestrian")] Pedestrian = 3,
            [Description("bicycle")] Bicycle
        }
        public enum RoutingMode
        {
            [Description("fast")] Fast,
            [Description("short")] Short
        }
        public enum ErrorCodes
        {
            [Description("car")] Car,
            [Description("truck")] Truck,
            [Description("pedestrian")] Pedestrian = 3,
            [Description("bicycle")] Bicycle
        }

    }
}
