/*
 * Request bodies for order closure, status update, history, food shipment order, driver rating and
 * rider coordinates, held as plain property bags with no validation or defaults beyond one list.
 * Times arrive as strings and coordinates and the rating are nullable, so an absent value stays
 * null rather than becoming zero.
 */
using System.Collections.Generic;
using ElraRen.DataClasses;

namespace VelsaLia.DataClasses
{
    public class OrderClosureRequestData
    {
        public string OrderNumber { get; set; }
        /// <summary>
        /// A string here, while InfUpdLTMSOrderClosureForDTLS takes DateTime?, so the value must be
        /// converted before that call.
        /// </summary>
        public string DeliveryTime { get; set; }
        public string DeliveryStatus { get; set; }
        public string DeliveredBy { get; set; }
        public string Remarks { get; set; }
        public string Reference1 { get; set; }
        public string Reference2 { get; set; }
        public List<PODDocuments> PODDetails { get; set; }
    }

    public class OrderStatusUpdateRequestData
    {
        public string OrderNumber { get; set; }
        /// <summary>
        /// A string here, while InfUpdLTMSOrderStatusForDTLS takes int? StatusCode, so a
        /// non-numeric code cannot be passed on as it stands.
        /// </summary>
        public string StatusCode { get; set; }
        public string Reason { get; set; }
        public string Remarks { get; set; }
    }

    public class OrderHistoryRequestData
    {
        public string OrderNumber { get; set; }
        public string Subrequest_Id { get; set; }
    }

    public class FoodShipmentOrderRequestData
    {
        public string OrderNumber { get; set; }
        public string WebRefNumber { get; set; }
        public string SourceSystem { get; set; }
        public string RestaurantCode { get; set; }
        public string RestaurantName { get; set; }
        public string RestaurantAddress { get; set; }
        public string RestaurantCity { get; set; }
        public string RestaurentContactNumber { get; set; }
        /// <summary>
        /// Nullable, so a missing coordinate stays null instead of 0, which would be a real point
        /// on the map.
        /// </summary>
        public double? RestaurantLocationLatitude { get; set; }
        public double? RestaurantLocationLongitude { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAddress { get; set; }
        public string CustomerCountry { get; set; }
        public string CustomerCity { get; set; }
        public string CustomerPhone1 { get; set; }
        public string CustomerPhone2 { get; set; }
        public double? CustomerLocationLatitude { get; set; }
        public double? CustomerLocationLongitude { get; set; }
        public string OrderType { get; set; }
        public string Mode { get; set; }
        public string Currency { get; set; }
        public string CTSService { get; set; }
        public string CTSValue { get; set; }
        public string AccountNumber { get; set; }
        public RegionDetails DeliveryRegion { get; set; }
        public ZoneDetails DeliveryZone { get; set; }
        public DeliveryArea DeliveryArea { get; set; }
        /// <summary>
        /// Both pickup and delivery times are raw strings, and no format is enforced here.
        /// </summary>
        public string PreferredDeliveryDateTime { get; set; }
        public string PickupDateTime { get; set; }
        public string PickupInstruction { get; set; }
        /// <summary>
        /// A public field, not a property, initialised to an empty list, so callers can add items
        /// without a null check. A serializer that reads only properties, as System.Text.Json does
        /// by default, skips it.
        /// </summary>
        public List<AdditionalInfo> AdditionalInfos = new List<AdditionalInfo>();
    }

    public class DriverRatingRequestData
    {
        public string OrderNumber { get; set; }
        public string DriverID { get; set; }
        /// <summary>
        /// Nullable, so an omitted rating is null rather than 0.
        /// </summary>
        public decimal? Rating { get; set; }
        public string Comments { get; set; }
    }

    public class RiderCoordinatesRequestData
    {
        public string OrderNumber { get; set; }
    }
}
