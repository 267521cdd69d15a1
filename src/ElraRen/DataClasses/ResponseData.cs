/*
 * SOAP response headers, each a SoapHeader carrying TransactionID plus a few identifiers as
 * strings. Empty subclasses reuse a parent's fields under their own type name, giving separate
 * header types with identical fields.
 */
using System.Web.Services.Protocols;

namespace ElraRen.DataClasses
{
    public class ShipmentOrderResponseHeader : SoapHeader
    {
        public string TransactionID { set; get; }
        public string OrderNumber { set; get; }
        public string LPRefNumber { set; get; }
    }

    public class OrderDetailsFromCourierResponseHeader : SoapHeader
    {
        public string TransactionID { set; get; }
    }

    public class OrderCancelResponseHeader : SoapHeader
    {
        public string TransactionID { set; get; }
        public string OrderNumber { set; get; }
        public string LPRefNumber { set; get; }
    }

    public class DriverEligibilityResponseHeader : SoapHeader
    {
        public string TransactionID { set; get; }
    }

    public class IVRDeliveryConfirmationCheckResponseHeader : SoapHeader
    {
        public string TransactionID { set; get; }
        public string ShipmentID { set; get; }
    }

    /// <summary>
    /// Adds nothing; it carries TransactionID and ShipmentID from
    /// IVRDeliveryConfirmationCheckResponseHeader.
    /// </summary>
    public class IVRDeliveryConfirmationUpdateResponseHeader : IVRDeliveryConfirmationCheckResponseHeader
    {

    }
    public class FoodShipmentOrderResponseHeader : SoapHeader
    {
        public string TransactionID { set; get; }
        public string OrderNumber { set; get; }
    }

    /// <summary>
    /// Holds the same TransactionID and OrderNumber as FoodShipmentOrderResponseHeader, as does
    /// RiderCoordinatesResponseHeader below.
    /// </summary>
    public class DriverRatingResponseHeader : FoodShipmentOrderResponseHeader
    {

    }

    public class RiderCoordinatesResponseHeader : FoodShipmentOrderResponseHeader
    {

    }

    /// <summary>
    /// Holds only TransactionID, inherited from OrderDetailsFromCourierResponseHeader.
    /// </summary>
    public class OrderHistoryResponseHeader : OrderDetailsFromCourierResponseHeader
    {

    }

    public class LastMileCheckResponseHeader : IVRDeliveryConfirmationCheckResponseHeader
    {

    }

    /// <summary>
    /// Two levels down from IVRDeliveryConfirmationCheckResponseHeader, so it still holds only
    /// TransactionID and ShipmentID.
    /// </summary>
    public class IVRUpdateResponseHeader : IVRDeliveryConfirmationUpdateResponseHeader
    {

    }
}
