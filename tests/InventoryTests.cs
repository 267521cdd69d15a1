/*
 * Covers the inventory, store and courier-bag operations of the Operation service: registering
 * item masters with serial numbers, assigning serials to order lines, acknowledging delivered
 * serials, building courier-bag details and keeping stores. OrderWithSerials is the shared setup.
 * It creates an order through OrderTests.CreateOrder, registers two fresh SKUs with serials, and
 * transfers the first serial of each to the order's two lines. The transfers reuse the TO numbers
 * CreateOrder gives its lines, TO-<order>-1 and TO-<order>-2, so the two helpers must change
 * together. Results are checked through the XML replies and through SQL on the inventory and order
 * tables.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace VelsaLia.Tests
{
    /// <summary>
    /// The inventory, store and courier-bag jobs of Operation.asmx.
    /// </summary>
    public class InventoryTests
    {
        /// <summary>
        /// Each serial becomes a detail row bound for store ST1. Passing no serials sends an empty
        /// details list.
        /// </summary>
        private static string ItemMaster(string sku, string description, params string[] serials)
        {
            return "<ItemMaster><SKU>" + sku + "</SKU><Description>" + description + "</Description><HSCode>8517</HSCode><ItemMasterDataDetails>"
                + string.Concat(serials.Select(s => "<ItemMasterDetails><SerialNumber>" + s + "</SerialNumber><ToStoreID>ST1</ToStoreID></ItemMasterDetails>"))
                + "</ItemMasterDataDetails></ItemMaster>";
        }

        /// <summary>
        /// With cancel true, the request undoes an earlier assignment of that serial instead of
        /// making a new one.
        /// </summary>
        private static string TransferItem(string sku, string serial, string toNumber, bool cancel)
        {
            return "<TransferredInventoryItems><SKU>" + sku + "</SKU><SerialNumber>" + serial + "</SerialNumber><TONumber>" + toNumber + "</TONumber>"
                + "<CancelSerialAssignement>" + (cancel ? "true" : "false") + "</CancelSerialAssignement></TransferredInventoryItems>";
        }

        /// <summary>
        /// All given items travel in one request block for a single order.
        /// </summary>
        private static System.Xml.Linq.XDocument Transfer(string orderNumber, params string[] items)
        {
            return Soap.Call("Operation", "TransferInventoryItem", "<LstTransferredInventoryItemRequestData><TransferredInventoryItemRequestData><OrderNumber>"
                + orderNumber + "</OrderNumber><TransferredInventoryItems>" + string.Concat(items) + "</TransferredInventoryItems>"
                + "</TransferredInventoryItemRequestData></LstTransferredInventoryItemRequestData>");
        }

        /// <summary>
        /// An order whose two lines carry two new item masters, each with one serial transferred to it.
        /// </summary>
        private static string OrderWithSerials(out string skuA, out string skuB)
        {
            string orderNumber = Soap.Unique("ORD");
            skuA = Soap.Unique("PHONE");
            skuB = Soap.Unique("SIM");
            OrderTests.CreateOrder(orderNumber, skuA, skuB);
            // skuA gets two serials (-1 and -2) and skuB gets one. The masters must exist before
            // the transfer below can find the SKUs.
            var master = Soap.Call("Operation", "MaterialMasterOrder", "<materialMasterOrderRequestData><ItemMasters>" + ItemMaster(skuA, "Phone X", skuA + "-1", skuA + "-2")
                + ItemMaster(skuB, "SIM card", skuB + "-1") + "</ItemMasters></materialMasterOrderRequestData>");
            Assert.Equal("SUCCESS", master.Value("Status"));
            // Only the -1 serials are assigned, which leaves skuA-2 free for later transfers. Each
            // TO number matches the line CreateOrder gave that SKU.
            var transfer = Transfer(orderNumber, TransferItem(skuA, skuA + "-1", "TO-" + orderNumber + "-1", false), TransferItem(skuB, skuB + "-1", "TO-" + orderNumber + "-2", false));
            Assert.Equal("SUCCESS", transfer.Value("Status"));
            return orderNumber;
        }

        [Fact]
        public void MaterialMasterOrderStoresItemsWithSerials()
        {
            string skuA = Soap.Unique("PHONE"), skuB = Soap.Unique("SIM");
            // This is the same master request as in OrderWithSerials, but without any order.
            var reply = Soap.Call("Operation", "MaterialMasterOrder", "<materialMasterOrderRequestData><ItemMasters>" + ItemMaster(skuA, "Phone X", skuA + "-1", skuA + "-2")
                + ItemMaster(skuB, "SIM card", skuB + "-1") + "</ItemMasters></materialMasterOrderRequestData>");
            Assert.Equal("SUCCESS", reply.Value("Status"));
            Assert.True(long.Parse(reply.Value("TransactionID")) > 0);
            // Two phone serials plus one SIM serial give 3 serial rows.
            Assert.Equal("3", Soap.Scalar("SELECT count(*) FROM inventory_serial s JOIN inventory_item i USING (item_uno) WHERE i.sku IN (:'v0', :'v1');", skuA, skuB));
        }

        [Theory]
        [InlineData("", "Phone", 1, "ERRB0109")]
        [InlineData("SKU-Z", "", 1, "ERRB0110")]
        [InlineData("SKU-Z", "Phone", 151, "ERRB0111")]
        public void MaterialMasterOrderChecksEachItem(string sku, string description, int serials, string errorCode)
        {
            // Enumerable.Range(1, serials) yields SN1 up to SNn, so the last row sends 151 serials
            // for one item. Each row breaks a single check.
            var reply = Soap.Call("Operation", "MaterialMasterOrder", "<materialMasterOrderRequestData><ItemMasters>"
                + ItemMaster(sku, description, Enumerable.Range(1, serials).Select(i => "SN" + i).ToArray()) + "</ItemMasters></materialMasterOrderRequestData>");
            Assert.Equal("FAILURE", reply.Value("Status"));
            Assert.Equal(errorCode, reply.Value("ErrorCode"));
        }

        [Fact]
        public void TransferInventoryItemAssignsEverySerialOfTheRequest()
        {
            string skuA, skuB;
            string orderNumber = OrderWithSerials(out skuA, out skuB);
            // Only uncancelled assignments count, aggregated in detail_uno order. Both serials
            // from the setup must be present, the phone's first.
            Assert.Equal(skuA + "-1," + skuB + "-1", Soap.Scalar("SELECT string_agg(v.serial_number, ',' ORDER BY s.detail_uno) FROM order_item_serial s "
                + "JOIN inventory_serial v USING (serial_uno) JOIN order_item l USING (order_item_uno) JOIN orders o USING (order_uno) WHERE o.order_number = :'v0' AND NOT s.cancelled;", orderNumber));

            // Cancelling the phone serial leaves one uncancelled assignment. The reply's
            // TransactionID is read from its Header part.
            var cancel = Transfer(orderNumber, TransferItem(skuA, skuA + "-1", "TO-" + orderNumber + "-1", true));
            Assert.Equal("SUCCESS", cancel.Value("Status"));
            Assert.True(long.Parse(cancel.Part("Header").Value("TransactionID")) > 0);
            Assert.Equal("1", Soap.Scalar("SELECT count(*) FROM order_item_serial s JOIN order_item l USING (order_item_uno) JOIN orders o USING (order_uno) "
                + "WHERE o.order_number = :'v0' AND NOT s.cancelled;", orderNumber));
        }

        [Fact]
        public void TransferInventoryItemOfAnUnknownItemStoresNothing()
        {
            string skuA, skuB;
            string orderNumber = OrderWithSerials(out skuA, out skuB);
            // A valid transfer of the phone's second serial is paired with an unknown SKU. The
            // request fails on the unknown item, and the count stays at the 2 rows from setup, so
            // the valid half is not stored either.
            var reply = Transfer(orderNumber, TransferItem(skuA, skuA + "-2", "TO-" + orderNumber + "-1", false), TransferItem("NO-SUCH-SKU", "X1", "TO-" + orderNumber + "-2", false));
            Assert.Equal("FAILURE", reply.Value("Status"));
            Assert.Equal("ERRB0119", reply.Value("ErrorCode"));
            Assert.Equal("Item NO-SUCH-SKU not found", reply.Value("ErrorDescription"));
            Assert.Equal("2", Soap.Scalar("SELECT count(*) FROM order_item_serial s JOIN order_item l USING (order_item_uno) JOIN orders o USING (order_uno) WHERE o.order_number = :'v0';", orderNumber));
        }

        [Fact]
        public void DeliveryAcknowledgementListsSerialsOnceDelivered()
        {
            string skuA, skuB;
            string orderNumber = OrderWithSerials(out skuA, out skuB);
            string request = "<shipmentStatusRequestData><OrderNumber>" + orderNumber + "</OrderNumber></shipmentStatusRequestData>";
            // The order exists but has not been delivered yet, so the answer is ERRB0104 rather
            // than the unknown-order code ERRB0103.
            var before = Soap.Call("Operation", "GetOrderDeliveryAcknowledgement", request);
            Assert.Equal("ERRB0104", before.Value("ErrorCode"));
            Assert.Equal("Order not in Delivery Completed Status", before.Value("ErrorDescription"));

            OrderTests.CloseOrder(orderNumber, "driver.one", DateTime.Now);
            var lines = Soap.Call("Operation", "GetOrderDeliveryAcknowledgement", request).All("OrderDeliveryAcknowledgmentResponseData");
            // After closure, each assigned serial is listed with its item master description, in
            // line order.
            Assert.Equal(new[] { skuA + "-1:Phone X", skuB + "-1:SIM card" }, lines.Select(l => l.Value("SerialNumber") + ":" + l.Value("ItemDetails")));
            Assert.All(lines, l => Assert.Equal("Delivery Completed", l.Value("OrderItemStatusName")));

            var unknown = Soap.Call("Operation", "GetOrderDeliveryAcknowledgement", "<shipmentStatusRequestData><OrderNumber>NO-SUCH-ORDER</OrderNumber></shipmentStatusRequestData>");
            Assert.Equal("ERRB0103", unknown.Value("ErrorCode"));
        }

        [Fact]
        public void CourierBagDetailsReturnLinesWithInfosAndSerials()
        {
            string skuA, skuB;
            string orderNumber = OrderWithSerials(out skuA, out skuB);
            string bag = Soap.Unique("BAG");
            // The request adds a Seal additional info. The GiftWrap info comes from the order that
            // CreateOrder made.
            var reply = Soap.Call("Operation", "GetCourierBagDetails", "<DataHeader><OrderReferenceNumber>" + orderNumber + "</OrderReferenceNumber><AgentUsername>agent.k</AgentUsername>"
                + "<CourierBagId>" + bag + "</CourierBagId><AdditionalInfos><AdditionalInfo><Name>Seal</Name><Value>S-77</Value></AdditionalInfo></AdditionalInfos></DataHeader>");
            Assert.Equal("SUCCESS", reply.Value("Status"));
            var lines = reply.All("BagLineItem");
            // There is one bag line per order line, carrying the SKU as SIC. The first line lists
            // only its assigned serial, not the unassigned -2.
            Assert.Equal(new[] { skuA, skuB }, lines.Select(l => l.Value("SIC")));
            Assert.Equal(new[] { skuA + "-1" }, lines[0].All("string").Select(s => s.Value));
            // The second line's infos hold the order's GiftWrap entry followed by the request's
            // Seal entry.
            Assert.Equal(new[] { "GiftWrap=Yes", "Seal=S-77" }, lines[1].All("AdditionalInfo").Select(a => a.Value("Name") + "=" + a.Value("Value")));
            // The bag id is written onto the order row itself.
            Assert.Equal(bag, Soap.Scalar("SELECT courier_bag_id FROM orders WHERE order_number = :'v0';", orderNumber));

            // Without CourierBagId the call is refused with a description that names the field.
            var missingBag = Soap.Call("Operation", "GetCourierBagDetails", "<DataHeader><OrderReferenceNumber>" + orderNumber + "</OrderReferenceNumber></DataHeader>");
            Assert.Equal("CourierBagId is Required", missingBag.Value("ErrorDescription"));
        }

        [Fact]
        public void StoreMasterAddsThenUpdatesAStore()
        {
            string store = Soap.Unique("ST");
            // Sending the same store code twice must update the one row, not add a second. The
            // count stays 1, and the later name and the region name are kept.
            foreach (string name in new[] { "City Mall", "City Mall East" })
            {
                var reply = Soap.Call("Operation", "StoreMaster", "<storeMasterData><StoreCode>" + store + "</StoreCode><StoreName>" + name + "</StoreName><StoreStatus>Active</StoreStatus>"
                    + "<StoreLocationRegion><RegionCode>R1</RegionCode><RegionName>North</RegionName></StoreLocationRegion>"
                    + "<StoreLocationLatitude>25.25</StoreLocationLatitude><StoreLocationLongitude>55.33</StoreLocationLongitude></storeMasterData>");
                Assert.Equal("SUCCESS", reply.Value("Status"));
            }
            Assert.Equal("1|City Mall East|North", Soap.Scalar("SELECT count(*) || '|' || max(store_name) || '|' || max(region_name) FROM store WHERE store_code = :'v0';", store));

            // A request without StoreName is refused with ERRB0102.
            var missingName = Soap.Call("Operation", "StoreMaster", "<storeMasterData><StoreCode>" + store + "</StoreCode><StoreStatus>Active</StoreStatus></storeMasterData>");
            Assert.Equal("ERRB0102", missingName.Value("ErrorCode"));
        }
    }
}
