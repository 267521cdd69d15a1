/*
 * Response bodies for the order, inventory, store, driver and rider operations. Most derive from
 * ShipmentOrderResponseData and share its Status, ErrorCode and ErrorDescription, adding at most a
 * few fields. The delivery order list and order history types stand alone and report their outcome
 * in ResponseStatus instead.
 */
using System;
using System.Collections.Generic;
using ElraRen.DataClasses;

namespace VelsaLia.DataClasses
{
    public class ShipmentOrderResponseData
    {
        public string Status { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }

    /// <summary>
    /// This and the other empty subclasses add no members and serialize exactly as the base, but
    /// each gives its operation a distinct result type.
    /// </summary>
    public class OrderCancelResponseData : ShipmentOrderResponseData
    {
    }

    public class ShipmentStatusResponseData : ShipmentOrderResponseData
    {
    }

    public class TransferredInventoryItemResponseData : ShipmentOrderResponseData
    {
    }

    public class StoreMasterResponseData : ShipmentOrderResponseData
    {
    }

    public class OrderClosureResponseData : ShipmentOrderResponseData
    {
    }

    public class OrderStatusUpdateResponseData : ShipmentOrderResponseData
    {
    }

    public class DriverRatingResponseData : ShipmentOrderResponseData
    {
    }

    public class OrderDeliveryAcknowledgmentResponseData : ShipmentOrderResponseData
    {
        public string OrderNumber { get; set; }
        public string SerialNumber { get; set; }
        public string ItemDetails { get; set; }
        public string OrderItemStatusName { get; set; }
    }

    /// <summary>
    /// Not derived from the base. DeliveryTime is a non-nullable DateTime, so an unset time reads
    /// as DateTime.MinValue.
    /// </summary>
    public class DriverDeliveryOrderListResponseData
    {
        public string OrderNumber { get; set; }
        public DateTime DeliveryTime { get; set; }
        public string CustomerName { get; set; }
        public string OrderStatus { get; set; }
        public string ResponseStatus { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class CourierBagDetailsResult : ShipmentOrderResponseData
    {
        /// <summary>
        /// Starts as an empty list, so a result with no bag lines serializes an empty list rather
        /// than null.
        /// </summary>
        public List<BagLineItem> BagLineItems = new List<BagLineItem>();
    }

    /// <summary>
    /// Not derived from the base. It declares its own Status next to StatusCode and Reason, and
    /// carries the call's outcome in ResponseStatus with its own error fields.
    /// </summary>
    public class OrderHistoryResponseData
    {
        public string OrderNumber { get; set; }
        public DateTime? StatusDateTime { get; set; }
        public string StatusCode { get; set; }
        public string Status { get; set; }
        public string Reason { get; set; }
        public string Remarks { get; set; }
        public string ResponseStatus { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class DriverEligibilityStatusResponse : ShipmentOrderResponseData
    {
        public string ErrorType { get; set; }
        public string BasketId { get; set; }
        /// <summary>
        /// Unlike the list fields in this file, this is a property with no initializer, so it is
        /// null until set.
        /// </summary>
        public List<DriverEligibilityStatusResult> DriverEligibilityStatusResult { get; set; }
    }

    public class IVRDeliveryConfirmationCheckStatusResponse : ShipmentOrderResponseData
    {
        public string CallingFlag { get; set; }
    }

    public class FoodShipmentResponseData : ShipmentOrderResponseData
    {
        public List<AdditionalInfo> AdditionalInfos = new List<AdditionalInfo>();
    }

    public class RiderCoordinatesResponseData : ShipmentOrderResponseData
    {
        /// <summary>
        /// Float holds about seven significant digits, roughly five decimals for a coordinate below
        /// 100. Unset values stay 0, which cannot be told apart from a real 0.
        /// </summary>
        public float RiderLatitude { get; set; }
        public float RiderLongitude { get; set; }
        public string RiderLocationEN { get; set; }
        public string RiderLocationOL { get; set; }
    }
}
