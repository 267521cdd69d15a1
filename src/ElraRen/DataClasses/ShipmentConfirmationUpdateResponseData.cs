/*
 * Outcome of a shipment update: a Boolean flag and error text.
 */
using System;

namespace ElraRen.DataClasses
{
    public class ShipmentConfirmationUpdateResponseData
    {
        public Boolean Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
