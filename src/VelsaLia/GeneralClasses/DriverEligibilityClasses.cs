namespace VelsaLia.GeneralClasses
{
    /// <summary>
    /// A point given to the routing matrix; drivers and pickup places derive from it.
    /// </summary>
    public class LocationCordinates
    {
        public decimal Lat { get; set; }
        public decimal Long { get; set; }
    }

    public class DriverLocation : LocationCordinates
    {
        public long DriverEligibilityRequestDetailsUno { get; set; }
        public long DriverUno { get; set; }
        public string AgentName { get; set; }
    }

    public class ItemPickUpLocation : LocationCordinates
    {
        public string ItemSKU { get; set; }
        public string ItemLine { get; set; }
        public string BasketItemID { get; set; }
    }

    /// <summary>
    /// One line item and driver pair with the driver's total way over the pickup to the delivery
    /// place, and whether it stays within the channel's limits.
    /// </summary>
    public class DriverTimeDistanceMatrix
    {
        public long DriverEligibilityRequestUno { get; set; }
        public long DriverUno { get; set; }
        public string DriverName { get; set; }
        public string ItemSKU { get; set; }
        public string ItemLineNo { get; set; }
        public string BasketItemID { get; set; }
        public decimal DriverVehicleLat { get; set; }
        public decimal DriverVehicleLong { get; set; }
        public decimal ItemPickUpLocationLat { get; set; }
        public decimal ItemPickUpLocationLong { get; set; }
        public decimal DeliveryLocationLat { get; set; }
        public decimal DeliveryLocationLong { get; set; }
        public double DriverTotalDistanceToTravel { get; set; }
        public double DriverTotalTimeToTravel { get; set; }
        public bool IsEstimatedDistanceEligible { get; set; }
        public bool IsEstimatedDeliveryTimeEligible { get; set; }
    }

    /// <summary>
    /// Time (seconds) and distance (metres) limits of a channel.
    /// </summary>
    public class ThresholdLimit
    {
        public double DeliveryTimeLimit { get; set; }
        public double DeliveryDistanceLimit { get; set; }
    }
}
