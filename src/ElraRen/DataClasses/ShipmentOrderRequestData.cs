/*
 * Data shapes for service requests and results: shipment orders, cancellations, transferred
 * inventory, store master data, driver delivery lists, order details, driver eligibility and IVR
 * delivery confirmation. The classes hold values only, and most fields are strings with no parsing
 * or checks. Collections are public fields initialized to empty lists, while nested objects such
 * as regions and zones stay null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace ElraRen.DataClasses
{
    public class ShipmentOrderRequestData
    {
        public string OrderNumber { get; set; }

        public string WebRefNumber { get; set; }

        public string SourceSystem { get; set; }

        public string DemandSequenceID { get; set; }

        public string ClientReferenceID { get; set; }

        public string LPID { get; set; }

        public string CustomerName { get; set; }

        public string Address { get; set; }

        public string Country { get; set; }

        public string City { get; set; }

        public string Phone1 { get; set; }

        public string Phone2 { get; set; }

        public string OrderType { get; set; }

        public string Mode { get; set; }

        public string AgentName { get; set; }

        public string Currency { get; set; }

        public string CTSService { get; set; }

        public string CTSValue { get; set; }

        public string AccountNumber { get; set; }

        public RegionDetails DeliveryRegion { get; set; }

        public ZoneDetails DeliveryZone { get; set; }

        /// <summary>
        /// Nullable, so an absent coordinate stays null instead of reading as 0, which is a real
        /// position.
        /// </summary>
        public double? DeliveryLocationLatitude { get; set; }

        public double? DeliveryLocationLongitude { get; set; }

        public DeliveryArea DeliveryArea { get; set; }

        /// <summary>
        /// Kept as a string; no date format is applied or checked here.
        /// </summary>
        public string PreferredDeliveryDateTime { get; set; }

        /// <summary>
        /// A public field rather than a property, yet XmlSerializer still includes it because it is
        /// public.
        /// </summary>
        public List<LineItem> LineItems = new List<LineItem>();

        public string BasketID { set; get; }
        public List<AdditionalInfo> AdditionalInfos = new List<AdditionalInfo>();
    }

    public class OrderCancelRequestData
    {
        public string OrderNumber { get; set; }

        public string ClientReferenceID { get; set; }

        public string Reason { get; set; }

        public string Remarks { get; set; }
    }

    public class TransferredInventoryItemRequestData
    {
        public string OrderNumber { get; set; }

        public string ClientReferenceID { get; set; }

        public List<TransferredInventoryItems> TransferredInventoryItems = new List<TransferredInventoryItems>();
    }

    public class RegionDetails
    {
        public string RegionCode { get; set; }

        public string RegionName { get; set; }
    }

    public class ZoneDetails
    {
        public string ZoneCode { get; set; }

        public string ZoneName { get; set; }
    }

    public class TransferredInventoryItems
    {
        public string SKU { get; set; }

        public string Description { get; set; }

        public string ItemReferenceNumber1 { get; set; }

        public string ItemReferenceNumber2 { get; set; }

        public string SerialNumber { get; set; }

        public string TONumber { get; set; }

        /// <summary>
        /// A bool, so a request that leaves it out reads as false.
        /// </summary>
        public bool CancelSerialAssignement { get; set; }
    }

    public class StoreMasterRequestData
    {
        public string StoreCode { get; set; }

        public string StoreName { get; set; }

        public string StoreStatus { get; set; }

        public RegionDetails StoreLocationRegion { get; set; }

        public ZoneDetails StoreLocationZone { get; set; }

        public double? StoreLocationLatitude { get; set; }

        public double? StoreLocationLongitude { get; set; }
    }

    public class DriverDeliveryOrderListRequestData
    {
        public string DeliveredBy { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DeliveryDate { get; set; }
    }

    public class OrderDetailsRequestData
    {
        public string OrderReferenceNumber { get; set; }

        public string AgentUsername { get; set; }

        public string CourierBagId { get; set; }

        /// <summary>
        /// Starts empty, so callers can add entries without a null check.
        /// </summary>
        public List<AdditionalInfo> AdditionalInfos = new List<AdditionalInfo>();
    }

    public class DriverEligibilityRequestData
    {
        public double? DeliveryLocationLatitude { get; set; }

        public double? DeliveryLocationLongitude { get; set; }

        public string ChannelName { get; set; }

        public string BasketID { get; set; }

        /// <summary>
        /// A property with no initializer, so it is null until assigned, unlike the list fields in
        /// the other request classes.
        /// </summary>
        public List<LineItems> DriverEligibiltyLineItems { get; set; }
    }

    /// <summary>
    /// Wraps a single LastMileCheckRequestData, so the shipment ID sits one level down.
    /// </summary>
    public class IVRDeliveryConfirmationCheckRequestData
    {
        public LastMileCheckRequestData LastMileCheckDetails { get; set; }
    }

    public class LastMileCheckRequestData
    {
        public string ShipmentID { get; set; }
    }

    /// <summary>
    /// The same wrapping for updates: IVRUpdate holds the shipment ID and its new status.
    /// </summary>
    public class IVRDeliveryConfirmationUpdateRequestData
    {
        public IVRUpdateRequestData IVRUpdate { get; set; }
    }

    public class IVRUpdateRequestData
    {
        public string ShipmentID { get; set; }

        public string ShipmentStatus { get; set; }
    }

    /// <summary>
    /// A separate type from the LineItem used by ShipmentOrderRequestData; this one carries pickup
    /// coordinates and basket item IDs for eligibility checks.
    /// </summary>
    public class LineItems
    {
        public string LineNumber { get; set; }

        public string ItemSKU { get; set; }

        public double? PickupLocationLatitude { get; set; }

        public double? PickupLocationLongitude { get; set; }

        public string ItemType { get; set; }
        public string BasketItemID { set; get; }
    }

    public class PODDocuments
    {
        public string DocumentName { get; set; }

        public string DocumentNumber { get; set; }

        /// <summary>
        /// This is the enum declared below; because its values start at 1, an unset property is 0,
        /// which matches no named member.
        /// </summary>
        public DocumentType DocumentType { get; set; }

        /// <summary>
        /// File content is held as a string, with its extension kept apart in
        /// DocumentFileExtension.
        /// </summary>
        public string DocumentFile { get; set; }

        public string DocumentFileExtension { get; set; }
    }

    public class DeliveryArea
    {
        public string AreaCode { get; set; }

        public string AreaName { get; set; }
    }

    /// <summary>
    /// One result per item, with Eligibility and AgentName held as strings.
    /// </summary>
    public class DriverEligibilityStatusResult
    {
        public string ItemSKU { get; set; }

        public string Eligibility { get; set; }

        public string AgentName { get; set; }

        public String BasketItemID { set; get; }
    }

    public class IVRDeliveryConfirmationUpdateResponse
    {
        public string Status { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorDescription { get; set; }
    }

    public enum DocumentType
    {
        EmiratesID = 1,

        Signature = 2,

        Passport = 3
    }

    /// <summary>
    /// Its only member is Reschedule with the fixed value 8, so integers cast to StatusCodes may
    /// match no named member.
    /// </summary>
    public enum StatusCodes
    {
        Reschedule = 8
    }
}
