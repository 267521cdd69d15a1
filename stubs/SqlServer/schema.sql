-- Schema of the SQL Server stand-in: the tables, one PostgreSQL function per stored procedure the
-- web application calls (same name, lower case), and the seed data. Loading it again is harmless.
SET client_min_messages = warning;

CREATE TABLE IF NOT EXISTS company (
    company_uno integer PRIMARY KEY,
    company_name text NOT NULL
);

CREATE TABLE IF NOT EXISTS external_interface (
    interface_uno serial PRIMARY KEY,
    company_uno integer NOT NULL REFERENCES company,
    unique_id text NOT NULL UNIQUE,
    user_name text NOT NULL,
    password_hash bytea NOT NULL
);

CREATE TABLE IF NOT EXISTS request_response_log (
    log_uno bigserial PRIMARY KEY,
    request_data text,
    response_data text,
    company_uno integer,
    condition_uno integer,
    created_at timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS order_status (
    order_status_uno integer PRIMARY KEY,
    status_code text NOT NULL,
    status_name text NOT NULL
);

CREATE TABLE IF NOT EXISTS driver (
    driver_uno bigserial PRIMARY KEY,
    company_uno integer NOT NULL REFERENCES company,
    agent_name text NOT NULL UNIQUE,
    is_active boolean NOT NULL DEFAULT true,
    latitude double precision NOT NULL,
    longitude double precision NOT NULL,
    location_en text,
    location_ol text
);

CREATE SEQUENCE IF NOT EXISTS lp_ref_number_seq START 700000001;

CREATE TABLE IF NOT EXISTS orders (
    order_uno bigserial PRIMARY KEY,
    company_uno integer NOT NULL REFERENCES company,
    order_number text NOT NULL,
    lp_ref_number bigint NOT NULL DEFAULT nextval('lp_ref_number_seq'),
    is_food boolean NOT NULL DEFAULT false,
    order_status_uno integer NOT NULL REFERENCES order_status,
    requested_system text, web_ref_number text, demand_sequence_id text, client_reference_id text,
    customer_name text, address text, country text, city text, phone1 text, phone2 text,
    mode text, agent_name text, cts_service text, cts_value numeric, currency text, order_type text,
    zone_code text, zone_name text, region_code text, region_name text, area_code text, area_name text,
    latitude double precision, longitude double precision, account_number text,
    preferred_delivery_datetime timestamp, basket_id text,
    restaurant_code text, restaurant_name text, restaurant_address text, restaurant_city text,
    restaurant_contact_number text, restaurant_latitude double precision, restaurant_longitude double precision,
    pickup_instruction text, pickup_datetime text,
    driver_uno bigint REFERENCES driver,
    courier_bag_id text, agent_username text,
    delivered_by text, delivery_datetime timestamp, delivery_remarks text, reference1 text, reference2 text,
    shipment_confirmed boolean NOT NULL DEFAULT false, confirmation_status text, confirmation_error text,
    created_at timestamp NOT NULL DEFAULT now(),
    UNIQUE (company_uno, order_number)
);

CREATE TABLE IF NOT EXISTS order_item (
    order_item_uno bigserial PRIMARY KEY,
    order_uno bigint NOT NULL REFERENCES orders,
    line_number text, sic text, quantity_ordered integer, unit_cost numeric,
    source_store_code text, destination_store_code text, to_number text, description text,
    order_code text, wincash_to_reference text, basket_item_id text, msisdn text, pre_order_launch_datetime text,
    item_status_uno integer NOT NULL REFERENCES order_status
);

CREATE TABLE IF NOT EXISTS order_additional_info (
    info_uno bigserial PRIMARY KEY,
    order_uno bigint NOT NULL REFERENCES orders,
    source text NOT NULL,
    name text NOT NULL,
    value text
);

CREATE TABLE IF NOT EXISTS order_history (
    history_uno bigserial PRIMARY KEY,
    order_uno bigint NOT NULL REFERENCES orders,
    order_status_uno integer NOT NULL REFERENCES order_status,
    status_datetime timestamp NOT NULL DEFAULT now(),
    reason text,
    remarks text
);

CREATE TABLE IF NOT EXISTS order_transaction (
    order_trn_uno bigserial PRIMARY KEY,
    order_uno bigint NOT NULL REFERENCES orders,
    action text NOT NULL,
    created_at timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS pod_document (
    document_uno bigserial PRIMARY KEY,
    order_uno bigint NOT NULL REFERENCES orders,
    document_name text, document_number text, document_type integer, document_file text, document_extension text
);

CREATE TABLE IF NOT EXISTS inventory_item (
    item_uno bigserial PRIMARY KEY,
    company_uno integer NOT NULL REFERENCES company,
    sku text NOT NULL,
    description text NOT NULL,
    hs_code text, upc text, serial_count text, serial_length text, item_group text, sub_group text,
    updated_by integer,
    UNIQUE (company_uno, sku)
);

CREATE TABLE IF NOT EXISTS inventory_serial (
    serial_uno bigserial PRIMARY KEY,
    item_uno bigint NOT NULL REFERENCES inventory_item,
    serial_number text NOT NULL,
    item_details text, to_store_id text,
    UNIQUE (item_uno, serial_number)
);

CREATE TABLE IF NOT EXISTS inventory_log (
    log_item_uno bigserial PRIMARY KEY,
    company_uno integer NOT NULL,
    user_uno integer,
    kind text NOT NULL,
    xml_data text,
    created_at timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS order_item_serial (
    detail_uno bigserial PRIMARY KEY,
    order_item_uno bigint NOT NULL REFERENCES order_item,
    serial_uno bigint NOT NULL REFERENCES inventory_serial,
    item_reference1 text, item_reference2 text,
    transfer_log_uno bigint NOT NULL REFERENCES inventory_log,
    cancelled boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS store (
    store_uno bigserial PRIMARY KEY,
    company_uno integer NOT NULL REFERENCES company,
    store_code text NOT NULL,
    store_name text NOT NULL, store_status text NOT NULL,
    region_code text, region_name text, zone_code text, zone_name text,
    latitude double precision, longitude double precision,
    updated_at timestamp NOT NULL DEFAULT now(),
    UNIQUE (company_uno, store_code)
);

CREATE TABLE IF NOT EXISTS order_transfer_audit (
    audit_uno bigserial PRIMARY KEY,
    request_data text, response_data text, method_name text, company_uno integer,
    created_at timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS driver_rating (
    rating_uno bigserial PRIMARY KEY,
    order_uno bigint NOT NULL REFERENCES orders,
    driver_id text, rating numeric, comments text, request text, condition_uno integer,
    created_at timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS channel_limit (
    channel_name text PRIMARY KEY,
    delivery_time_limit double precision NOT NULL,
    delivery_distance_limit double precision NOT NULL
);

CREATE TABLE IF NOT EXISTS driver_eligibility_request (
    request_uno bigserial PRIMARY KEY,
    company_uno integer, requested_system text, transaction_id text, retry_limit text, requested_date text,
    delivery_latitude double precision, delivery_longitude double precision, channel_name text, basket_id text,
    xml_data text, delivery_location_name text, delivery_emirate_name text,
    created_at timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS driver_eligibility_request_detail (
    detail_uno bigserial PRIMARY KEY,
    request_uno bigint NOT NULL REFERENCES driver_eligibility_request,
    driver_uno bigint NOT NULL REFERENCES driver,
    vehicle_latitude double precision, vehicle_longitude double precision
);

CREATE TABLE IF NOT EXISTS driver_eligibility_response (
    response_uno serial PRIMARY KEY,
    xml_data text,
    condition_uno integer,
    created_at timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS driver_eligibility_matrix (
    matrix_uno bigserial PRIMARY KEY,
    response_uno integer NOT NULL REFERENCES driver_eligibility_response,
    detail_uno bigint, driver_uno bigint, driver_name text, item_sku text, item_line_no text, basket_item_id text,
    total_distance double precision, total_time double precision,
    is_distance_eligible boolean, is_time_eligible boolean
);

CREATE TABLE IF NOT EXISTS driver_eligibility_item_result (
    result_uno bigserial PRIMARY KEY,
    response_uno integer NOT NULL REFERENCES driver_eligibility_response,
    item_sku text, basket_item_id text, agent_name text, eligibility text, is_eligible boolean
);

-- Seed data

INSERT INTO company VALUES (1, 'Velsalia Logistics') ON CONFLICT DO NOTHING;

INSERT INTO external_interface (company_uno, unique_id, user_name, password_hash)
VALUES (1, 'VELSALIA-LOCAL-IF', 'interface.user', sha256(convert_to('interface-pass', 'UTF8')))
ON CONFLICT DO NOTHING;

INSERT INTO order_status VALUES
    (1, 'CREATED', 'Order Created'), (2, 'ASSIGNED', 'Driver Assigned'), (3, 'PICKEDUP', 'Picked Up'),
    (4, 'DELIVERED', 'Delivery Completed'), (5, 'CANCELLED', 'Cancelled'), (6, 'FAILED', 'Delivery Failed'),
    (7, 'RETURNED', 'Returned'), (8, 'RESCHEDULED', 'Rescheduled')
ON CONFLICT DO NOTHING;

INSERT INTO channel_limit VALUES ('EXPRESS', 3600, 30000), ('QUICK', 900, 50000), ('DEFAULT', 7200, 60000) ON CONFLICT DO NOTHING;

INSERT INTO driver (company_uno, agent_name, latitude, longitude, location_en, location_ol) VALUES
    (1, 'rider.deira', 25.2711, 55.3075, 'Deira, Dubai', 'ديرة، دبي'),
    (1, 'rider.karama', 25.2468, 55.3060, 'Al Karama, Dubai', 'الكرامة، دبي'),
    (1, 'rider.jumeirah', 25.2048, 55.2410, 'Jumeirah, Dubai', 'جميرا، دبي'),
    (1, 'rider.marina', 25.0805, 55.1403, 'Dubai Marina, Dubai', 'مرسى دبي، دبي'),
    (1, 'rider.barsha', 25.1135, 55.1997, 'Al Barsha, Dubai', 'البرشاء، دبي'),
    (1, 'rider.qusais', 25.2744, 55.3790, 'Al Qusais, Dubai', 'القصيص، دبي'),
    (1, 'rider.downtown', 25.1972, 55.2744, 'Downtown Dubai, Dubai', 'وسط مدينة دبي، دبي'),
    (1, 'rider.sharjah', 25.3463, 55.4209, 'Al Majaz, Sharjah', 'المجاز، الشارقة'),
    (1, 'rider.ajman', 25.4052, 55.5136, 'Ajman Corniche, Ajman', 'كورنيش عجمان، عجمان'),
    (1, 'rider.abudhabi', 24.4539, 54.3773, 'Al Markaziyah, Abu Dhabi', 'المركزية، أبوظبي')
ON CONFLICT DO NOTHING;

-- Functions: dropped and made anew, so a changed signature loads too.

DO $fn$
DECLARE f regprocedure;
BEGIN
    FOR f IN SELECT p.oid::regprocedure FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
             WHERE n.nspname = 'public' AND (p.proname LIKE 'sp%' OR p.proname IN ('distance_metres', 'find_order'))
    LOOP
        EXECUTE 'DROP FUNCTION ' || f;
    END LOOP;
END $fn$;

CREATE FUNCTION distance_metres(lat1 double precision, lon1 double precision, lat2 double precision, lon2 double precision)
RETURNS double precision LANGUAGE sql IMMUTABLE AS $fn$
    SELECT 2 * 6371000 * asin(sqrt(power(sin(radians(lat2 - lat1) / 2), 2)
           + cos(radians(lat1)) * cos(radians(lat2)) * power(sin(radians(lon2 - lon1) / 2), 2)))
$fn$;

CREATE FUNCTION find_order(p_company integer, p_number text) RETURNS orders LANGUAGE sql STABLE AS $fn$
    SELECT * FROM orders WHERE company_uno = p_company AND order_number = p_number
$fn$;

-- Sign-in and request logging

CREATE FUNCTION spvalidateexternalinterfacedetails(interfaceuniqueid text, interfaceusername text, interfacepassword text)
RETURNS TABLE (companyuno integer) LANGUAGE sql STABLE AS $fn$
    SELECT e.company_uno FROM external_interface e
    WHERE e.unique_id = interfaceuniqueid AND e.user_name = interfaceusername
      AND e.password_hash = sha256(convert_to(coalesce(interfacepassword, ''), 'UTF8'))
$fn$;

CREATE FUNCTION spinsupdrequestresponsedata(requestdata text DEFAULT NULL, responsedata text DEFAULT NULL,
    companyuno integer DEFAULT NULL, conditionuno integer DEFAULT NULL, OUT outparameter bigint, OUT outerrormessage text)
LANGUAGE plpgsql AS $fn$
BEGIN
    INSERT INTO request_response_log (request_data, response_data, company_uno, condition_uno)
    VALUES (requestdata, responsedata, companyuno, conditionuno) RETURNING log_uno INTO outparameter;
    outerrormessage := '';
END $fn$;

-- Orders

CREATE FUNCTION spinsupdltmsorderforalridor(ordernumber text DEFAULT NULL, webrefnumber text DEFAULT NULL, requestedsystem text DEFAULT NULL,
    demandsequenceid text DEFAULT NULL, clientreferenceid text DEFAULT NULL, customername text DEFAULT NULL, address text DEFAULT NULL,
    country text DEFAULT NULL, city text DEFAULT NULL, phone1 text DEFAULT NULL, phone2 text DEFAULT NULL, mode text DEFAULT NULL,
    agentname text DEFAULT NULL, ctsservice text DEFAULT NULL, ctsvalue numeric DEFAULT NULL, currency text DEFAULT NULL,
    ordertype text DEFAULT NULL, zonecode text DEFAULT NULL, zonename text DEFAULT NULL, regioncode text DEFAULT NULL,
    regionname text DEFAULT NULL, latitude double precision DEFAULT NULL, longitude double precision DEFAULT NULL,
    accountnumber text DEFAULT NULL, companyuno integer DEFAULT NULL, xmldata text DEFAULT NULL, areacode text DEFAULT NULL,
    areaname text DEFAULT NULL, preferreddeliverydatetime timestamp DEFAULT NULL, basketid text DEFAULT NULL,
    OUT outorderuno bigint, OUT outparameter bigint, OUT outparmeterordertrnuno bigint, OUT outerrormessage text, OUT outerrorcode text)
LANGUAGE plpgsql AS $fn$
DECLARE o orders;
BEGIN
    outorderuno := 0; outparameter := 0; outparmeterordertrnuno := 0; outerrormessage := ''; outerrorcode := '';
    o := find_order(companyuno, ordernumber);
    IF o.order_uno IS NOT NULL AND o.order_status_uno = 4 THEN
        outerrormessage := 'msgAllOrderItemsAlreadyDelivered'; outerrorcode := 'ERRB0114'; RETURN;
    ELSIF o.order_uno IS NOT NULL AND o.order_status_uno = 5 THEN
        outerrormessage := '$$DTPERROR$$:Order ' || ordernumber || ' is cancelled'; outerrorcode := 'ERRB0115'; RETURN;
    END IF;
    IF o.order_uno IS NULL THEN
        INSERT INTO orders (company_uno, order_number, order_status_uno) VALUES (companyuno, ordernumber, 1) RETURNING * INTO o;
        INSERT INTO order_history (order_uno, order_status_uno, reason, remarks) VALUES (o.order_uno, 1, 'Order Created', requestedsystem);
    ELSE
        DELETE FROM order_item WHERE order_uno = o.order_uno
            AND NOT EXISTS (SELECT 1 FROM order_item_serial s WHERE s.order_item_uno = order_item.order_item_uno);
        DELETE FROM order_additional_info WHERE order_uno = o.order_uno AND source = 'ORDER';
    END IF;
    UPDATE orders SET web_ref_number = webrefnumber, requested_system = requestedsystem, demand_sequence_id = demandsequenceid,
        client_reference_id = clientreferenceid, customer_name = customername, address = spinsupdltmsorderforalridor.address,
        country = spinsupdltmsorderforalridor.country, city = spinsupdltmsorderforalridor.city,
        phone1 = spinsupdltmsorderforalridor.phone1, phone2 = spinsupdltmsorderforalridor.phone2, mode = spinsupdltmsorderforalridor.mode,
        agent_name = agentname, cts_service = ctsservice, cts_value = ctsvalue, currency = spinsupdltmsorderforalridor.currency,
        order_type = ordertype, zone_code = zonecode, zone_name = zonename, region_code = regioncode, region_name = regionname,
        area_code = areacode, area_name = areaname, latitude = spinsupdltmsorderforalridor.latitude,
        longitude = spinsupdltmsorderforalridor.longitude, account_number = accountnumber,
        preferred_delivery_datetime = preferreddeliverydatetime, basket_id = basketid
    WHERE order_uno = o.order_uno;
    INSERT INTO order_item (order_uno, line_number, sic, quantity_ordered, unit_cost, source_store_code, destination_store_code, to_number,
        description, order_code, wincash_to_reference, basket_item_id, msisdn, pre_order_launch_datetime, item_status_uno)
    SELECT o.order_uno, x.line_number, x.sic, x.quantity, x.unit_cost, x.source_store, x.destination_store, x.to_number, x.description,
           x.order_code, x.wincash, x.basket_item_id, x.msisdn, x.launch, 1
    FROM XMLTABLE('/Root/OrderItemDetails' PASSING (xmldata::xml) COLUMNS
        line_number text PATH '@LineNumber', quantity integer PATH '@QuantityOrdered', sic text PATH '@SIC', unit_cost numeric PATH '@UnitCost',
        source_store text PATH '@SourceStoreCode', destination_store text PATH '@DestinationStoreCode', to_number text PATH '@TONumber',
        description text PATH '@Description', order_code text PATH '@OrderCode', wincash text PATH '@WincashTOReference',
        basket_item_id text PATH '@BasketItemID', msisdn text PATH '@MSISDN', launch text PATH '@PreOrderLaunchDatetime') x
    WHERE NOT EXISTS (SELECT 1 FROM order_item i WHERE i.order_uno = o.order_uno AND i.line_number = x.line_number);
    INSERT INTO order_additional_info (order_uno, source, name, value)
    SELECT o.order_uno, 'ORDER', x.name, x.value
    FROM XMLTABLE('/Root/AdditionalInfos' PASSING (xmldata::xml) COLUMNS name text PATH '@Name', value text PATH '@Value') x;
    INSERT INTO order_transaction (order_uno, action) VALUES (o.order_uno, 'SAVE') RETURNING order_trn_uno INTO outparmeterordertrnuno;
    outorderuno := o.order_uno;
    outparameter := o.lp_ref_number;
END $fn$;

CREATE FUNCTION spcancelltmsorderforalridor(ordernumber text DEFAULT NULL, companyuno integer DEFAULT NULL,
    OUT outparameter bigint, OUT outparmeterordertrnuno bigint, OUT outerrormessage text, OUT outerrorcode text)
LANGUAGE plpgsql AS $fn$
DECLARE o orders;
BEGIN
    outparameter := 0; outparmeterordertrnuno := 0; outerrormessage := ''; outerrorcode := '';
    o := find_order(companyuno, ordernumber);
    IF o.order_uno IS NULL THEN
        outerrormessage := '$$DTPERROR$$:Order ' || coalesce(ordernumber, '') || ' not found'; outerrorcode := 'ERRB0103'; RETURN;
    ELSIF o.order_status_uno = 4 THEN
        outerrormessage := 'msgAllOrderItemsAlreadyDelivered'; outerrorcode := 'ERRB0104'; RETURN;
    ELSIF o.order_status_uno = 5 THEN
        outerrormessage := 'msgSomeOrderItemsAlreadyRescheduledCancelled'; outerrorcode := 'ERRB0105'; RETURN;
    END IF;
    UPDATE orders SET order_status_uno = 5 WHERE order_uno = o.order_uno;
    UPDATE order_item SET item_status_uno = 5 WHERE order_uno = o.order_uno;
    INSERT INTO order_history (order_uno, order_status_uno, reason) VALUES (o.order_uno, 5, 'Order Cancelled');
    INSERT INTO order_transaction (order_uno, action) VALUES (o.order_uno, 'CANCEL') RETURNING order_trn_uno INTO outparmeterordertrnuno;
    outparameter := o.order_uno;
END $fn$;

CREATE FUNCTION spgetltmsorderstatusforalridor(ordernumber text, companyuno integer)
RETURNS TABLE (result boolean, resultmessage text, shipmentstatus text) LANGUAGE sql STABLE AS $fn$
    SELECT o.order_uno IS NOT NULL,
           CASE WHEN o.order_uno IS NULL THEN 'Order not Available' WHEN o.order_status_uno IN (4, 5) THEN 'N' ELSE 'Y' END,
           s.status_name
    FROM (SELECT 1) one
    LEFT JOIN orders o ON o.company_uno = companyuno AND o.order_number = ordernumber
    LEFT JOIN order_status s ON s.order_status_uno = o.order_status_uno
$fn$;

CREATE FUNCTION spinfupdltmsorderstatusfordtls(ordernumber text DEFAULT NULL, statuscode integer DEFAULT NULL, reason text DEFAULT NULL,
    remarks text DEFAULT NULL, companyuno integer DEFAULT NULL, OUT outparameter bigint, OUT outerrormessage text, OUT outerrorcode text)
LANGUAGE plpgsql AS $fn$
DECLARE o orders;
BEGIN
    outparameter := 0; outerrormessage := ''; outerrorcode := '';
    o := find_order(companyuno, ordernumber);
    IF o.order_uno IS NULL THEN
        outerrormessage := '$$DTPERROR$$:Order ' || coalesce(ordernumber, '') || ' not found'; outerrorcode := 'ERRB0102'; RETURN;
    ELSIF NOT EXISTS (SELECT 1 FROM order_status WHERE order_status_uno = statuscode) THEN
        outerrormessage := '$$DTPERROR$$:StatusCode ' || coalesce(statuscode::text, '') || ' is not valid'; outerrorcode := 'ERRB0103'; RETURN;
    ELSIF o.order_status_uno = 4 THEN
        outerrormessage := 'msgAllOrderItemsAlreadyDelivered'; outerrorcode := 'ERRB0104'; RETURN;
    ELSIF o.order_status_uno = 5 THEN
        outerrormessage := 'msgSomeOrderItemsAlreadyRescheduledCancelled'; outerrorcode := 'ERRB0105'; RETURN;
    ELSIF statuscode = 8 AND coalesce(reason, '') = '' THEN
        outerrormessage := '$$DTPERROR$$:Reason is required to reschedule'; outerrorcode := 'ERRB0106'; RETURN;
    END IF;
    UPDATE orders SET order_status_uno = statuscode WHERE order_uno = o.order_uno;
    UPDATE order_item SET item_status_uno = statuscode WHERE order_uno = o.order_uno;
    INSERT INTO order_history (order_uno, order_status_uno, reason, remarks)
    VALUES (o.order_uno, statuscode, spinfupdltmsorderstatusfordtls.reason, spinfupdltmsorderstatusfordtls.remarks)
    RETURNING history_uno INTO outparameter;
END $fn$;

CREATE FUNCTION spinfgetltmsorderhistorylistfordtls(ordernumber text, subrequest_id text, companyuno integer)
RETURNS TABLE (orderuno bigint, statusdatetime timestamp, reason text, orderstatuscode text, orderstatusname text, remarks text)
LANGUAGE sql STABLE AS $fn$
    SELECT h.order_uno, h.status_datetime, h.reason, s.status_code, s.status_name, h.remarks
    FROM orders o JOIN order_history h ON h.order_uno = o.order_uno JOIN order_status s ON s.order_status_uno = h.order_status_uno
    WHERE o.company_uno = companyuno AND o.order_number = ordernumber
    ORDER BY h.history_uno
$fn$;

CREATE FUNCTION spinfupdltmsorderclosurefordtls(ordernumber text DEFAULT NULL, deliverytime timestamp DEFAULT NULL,
    deliverystatus text DEFAULT NULL, deliveredby text DEFAULT NULL, remarks text DEFAULT NULL, reference1 text DEFAULT NULL,
    reference2 text DEFAULT NULL, companyuno integer DEFAULT NULL, xmldata text DEFAULT NULL,
    OUT outparameter bigint, OUT outerrorcode text, OUT outerrormessage text)
LANGUAGE plpgsql AS $fn$
DECLARE o orders; new_status integer;
BEGIN
    outparameter := 0; outerrormessage := ''; outerrorcode := '';
    o := find_order(companyuno, ordernumber);
    SELECT order_status_uno INTO new_status FROM order_status
    WHERE order_status_uno IN (4, 6) AND (upper(status_code) = upper(deliverystatus) OR upper(status_name) = upper(deliverystatus));
    IF o.order_uno IS NULL THEN
        outerrormessage := '$$DTPERROR$$:Order ' || coalesce(ordernumber, '') || ' not found'; outerrorcode := 'ERRB0104'; RETURN;
    ELSIF o.order_status_uno = 4 THEN
        outerrormessage := 'msgAllOrderItemsAlreadyDelivered'; outerrorcode := 'ERRB0105'; RETURN;
    ELSIF o.order_status_uno = 5 THEN
        outerrormessage := 'msgSomeOrderItemsAlreadyRescheduledCancelled'; outerrorcode := 'ERRB0106'; RETURN;
    ELSIF new_status IS NULL THEN
        outerrormessage := '$$DTPERROR$$:DeliveryStatus must be DELIVERED or FAILED'; outerrorcode := 'ERRB0107'; RETURN;
    END IF;
    UPDATE orders SET order_status_uno = new_status, delivered_by = deliveredby, delivery_datetime = coalesce(deliverytime, now()),
        delivery_remarks = remarks, reference1 = spinfupdltmsorderclosurefordtls.reference1, reference2 = spinfupdltmsorderclosurefordtls.reference2
    WHERE order_uno = o.order_uno;
    UPDATE order_item SET item_status_uno = new_status WHERE order_uno = o.order_uno;
    INSERT INTO order_history (order_uno, order_status_uno, status_datetime, reason, remarks)
    VALUES (o.order_uno, new_status, coalesce(deliverytime, now()), 'Delivered by ' || coalesce(deliveredby, ''), remarks);
    INSERT INTO pod_document (order_uno, document_name, document_number, document_type, document_file, document_extension)
    SELECT o.order_uno, x.doc_name, x.doc_number, x.doc_type, x.doc_file, x.doc_extension
    FROM XMLTABLE('/Root/VelrerexDocumentDetails' PASSING (xmldata::xml) COLUMNS doc_name text PATH '@DocumentName',
        doc_number text PATH '@DocumentNumber', doc_file text PATH '@DocumentFile', doc_type integer PATH '@DocumentType',
        doc_extension text PATH '@DocumentExtension') x;
    outparameter := o.order_uno;
END $fn$;

CREATE FUNCTION spinfupdltmsdriverdeliveryorderlistfordtls(deliveredby text, deliverydate timestamp, companyuno integer)
RETURNS TABLE (tripuno bigint, clientordernumber text, deliverydatetime timestamp, customername text, orderstatusname text)
LANGUAGE sql STABLE AS $fn$
    SELECT o.order_uno, o.order_number, o.delivery_datetime, o.customer_name, s.status_name
    FROM orders o JOIN order_status s ON s.order_status_uno = o.order_status_uno
    WHERE o.company_uno = companyuno AND o.delivered_by = deliveredby AND o.delivery_datetime::date = deliverydate::date
    ORDER BY o.delivery_datetime, o.order_uno
$fn$;

CREATE FUNCTION spinfgetivrdeliveryconfirmationcheckfordtls(requestedsystem text, transactionid text, retrylimit text,
    requesteddate text, companyuno integer, shipmentid text)
RETURNS TABLE (orderuno bigint, callingflag text) LANGUAGE sql STABLE AS $fn$
    SELECT coalesce(o.order_uno, 0), CASE WHEN o.order_uno IS NULL THEN NULL WHEN o.order_status_uno IN (4, 5) THEN 'N' ELSE 'Y' END
    FROM (SELECT 1) one LEFT JOIN orders o ON o.company_uno = companyuno AND o.order_number = shipmentid
$fn$;

CREATE FUNCTION spinfupdivrdeliveryconfirmationupdatefordtls(requestedsystem text, transactionid text, retrylimit text,
    requesteddate text, companyuno integer, shipmentid text, shipmentstatus text)
RETURNS TABLE (orderuno bigint) LANGUAGE plpgsql AS $fn$
DECLARE o orders;
BEGIN
    o := find_order(companyuno, shipmentid);
    IF o.order_uno IS NOT NULL THEN
        INSERT INTO order_history (order_uno, order_status_uno, reason, remarks)
        VALUES (o.order_uno, o.order_status_uno, 'IVR confirmation', shipmentstatus);
    END IF;
    RETURN QUERY SELECT coalesce(o.order_uno, 0);
END $fn$;

CREATE FUNCTION spinfupdltmsordertransferdatafordtls(requestdata text DEFAULT NULL, responsedata text DEFAULT NULL,
    methodname text DEFAULT NULL, companyuno integer DEFAULT NULL, OUT outparameter bigint, OUT outerrormessage text)
LANGUAGE plpgsql AS $fn$
BEGIN
    INSERT INTO order_transfer_audit (request_data, response_data, method_name, company_uno)
    VALUES (requestdata, responsedata, methodname, companyuno) RETURNING audit_uno INTO outparameter;
    outerrormessage := '';
END $fn$;

-- Inventory, stores and courier bags

CREATE FUNCTION spinfinsupdmstinventoryitems(useruno integer DEFAULT NULL, companyuno integer DEFAULT NULL, xmldata text DEFAULT NULL,
    OUT outparameter bigint, OUT outerrormessage text)
LANGUAGE plpgsql AS $fn$
BEGIN
    outparameter := 0; outerrormessage := '';
    IF NOT xpath_exists('/Root/MaterialMasterItemDetails', xmldata::xml) THEN
        outerrormessage := '$$DTPERROR$$:No item master details given'; RETURN;
    END IF;
    INSERT INTO inventory_item (company_uno, sku, description, hs_code, upc, serial_count, serial_length, item_group, sub_group, updated_by)
    SELECT companyuno, x.sku, x.description, x.hs_code, x.upc, x.serial_count, x.serial_length, x.item_group, x.sub_group, useruno
    FROM XMLTABLE('/Root/MaterialMasterItemDetails' PASSING (xmldata::xml) COLUMNS sku text PATH '@SKU', description text PATH '@Description',
        hs_code text PATH '@HSCode', upc text PATH '@UPC', serial_count text PATH '@SerialCount', serial_length text PATH '@SerialLength',
        item_group text PATH '@Group', sub_group text PATH '@SubGroup') x
    ON CONFLICT (company_uno, sku) DO UPDATE SET description = excluded.description, hs_code = excluded.hs_code, upc = excluded.upc,
        serial_count = excluded.serial_count, serial_length = excluded.serial_length, item_group = excluded.item_group,
        sub_group = excluded.sub_group, updated_by = excluded.updated_by;
    INSERT INTO inventory_serial (item_uno, serial_number, item_details, to_store_id)
    SELECT i.item_uno, x.serial_number, x.item_details, x.to_store
    FROM XMLTABLE('/Root/MaterialMasterSerialNumberDetails' PASSING (xmldata::xml) COLUMNS serial_number text PATH '@SerialNumber',
        sku text PATH '@SKU', item_details text PATH '@ItemDetails', to_store text PATH '@ToStoreID') x
    JOIN inventory_item i ON i.company_uno = companyuno AND i.sku = x.sku
    ON CONFLICT (item_uno, serial_number) DO UPDATE SET item_details = excluded.item_details, to_store_id = excluded.to_store_id;
    INSERT INTO inventory_log (company_uno, user_uno, kind, xml_data) VALUES (companyuno, useruno, 'ITEM MASTER', xmldata)
    RETURNING log_item_uno INTO outparameter;
END $fn$;

CREATE FUNCTION spinfinsmsttransferredinventoryitems(useruno integer DEFAULT NULL, companyuno integer DEFAULT NULL, xmldata text DEFAULT NULL,
    OUT outparameter bigint, OUT outerrormessage text, OUT outerrorcode text)
LANGUAGE plpgsql AS $fn$
DECLARE x record; o orders; item_uno_found bigint; line_uno bigint; serial_uno_found bigint; log_uno bigint;
BEGIN
    outparameter := 0; outerrormessage := ''; outerrorcode := '';
    -- A failing row raises, which undoes the rows written before it; the handler hands the text and code back.
    BEGIN
        INSERT INTO inventory_log (company_uno, user_uno, kind, xml_data) VALUES (companyuno, useruno, 'TRANSFER', xmldata)
        RETURNING log_item_uno INTO log_uno;
        FOR x IN SELECT * FROM XMLTABLE('/Root/TransferInventoryItemDetails' PASSING (xmldata::xml) COLUMNS order_number text PATH '@OrderNumber',
            sku text PATH '@SKU', serial_number text PATH '@SerialNumber', to_number text PATH '@TONumber',
            cancel text PATH '@CancelSerialAssignment', ref1 text PATH '@ItemReferenceNumber1', ref2 text PATH '@ItemReferenceNumber2')
        LOOP
            o := find_order(companyuno, x.order_number);
            SELECT i.item_uno INTO item_uno_found FROM inventory_item i WHERE i.company_uno = companyuno AND i.sku = x.sku;
            SELECT i.order_item_uno INTO line_uno FROM order_item i
            WHERE i.order_uno = o.order_uno AND (i.to_number = x.to_number OR i.sic = x.sku)
            ORDER BY (i.to_number = x.to_number) DESC, i.order_item_uno LIMIT 1;
            IF o.order_uno IS NULL THEN
                RAISE EXCEPTION '$$DTPERROR$$:Order % not found', x.order_number USING HINT = 'ERRB0118';
            ELSIF item_uno_found IS NULL THEN
                RAISE EXCEPTION '$$DTPERROR$$:Item % not found', x.sku USING HINT = 'ERRB0119';
            ELSIF line_uno IS NULL THEN
                RAISE EXCEPTION '$$DTPERROR$$:Order % has no line for TONumber %', x.order_number, x.to_number USING HINT = 'ERRB0120';
            END IF;
            INSERT INTO inventory_serial (item_uno, serial_number) VALUES (item_uno_found, x.serial_number) ON CONFLICT DO NOTHING;
            SELECT s.serial_uno INTO serial_uno_found FROM inventory_serial s WHERE s.item_uno = item_uno_found AND s.serial_number = x.serial_number;
            IF lower(x.cancel) = 'true' THEN
                UPDATE order_item_serial SET cancelled = true WHERE order_item_uno = line_uno AND serial_uno = serial_uno_found AND NOT cancelled;
                IF NOT FOUND THEN
                    RAISE EXCEPTION '$$DTPERROR$$:Serial % is not assigned to order %', x.serial_number, x.order_number USING HINT = 'ERRB0121';
                END IF;
            ELSIF EXISTS (SELECT 1 FROM order_item_serial s WHERE s.serial_uno = serial_uno_found AND NOT s.cancelled) THEN
                RAISE EXCEPTION '$$DTPERROR$$:Serial % is already assigned', x.serial_number USING HINT = 'ERRB0122';
            ELSE
                INSERT INTO order_item_serial (order_item_uno, serial_uno, item_reference1, item_reference2, transfer_log_uno)
                VALUES (line_uno, serial_uno_found, x.ref1, x.ref2, log_uno);
            END IF;
        END LOOP;
        outparameter := log_uno;
    EXCEPTION WHEN raise_exception THEN
        GET STACKED DIAGNOSTICS outerrormessage = MESSAGE_TEXT, outerrorcode = PG_EXCEPTION_HINT;
    END;
END $fn$;

CREATE FUNCTION spgetltmsorderdeliveryacknowledgementforalridor(ordernumber text, companyuno integer)
RETURNS TABLE (inventoryitemdetailuno bigint, serialnumber text, description text, orderitemstatusname text, orderuno bigint, orderstatusuno integer)
LANGUAGE sql STABLE AS $fn$
    SELECT s.detail_uno, v.serial_number, i.description, st.status_name, o.order_uno, o.order_status_uno
    FROM orders o JOIN order_item l ON l.order_uno = o.order_uno
    JOIN order_item_serial s ON s.order_item_uno = l.order_item_uno AND NOT s.cancelled
    JOIN inventory_serial v ON v.serial_uno = s.serial_uno JOIN inventory_item i ON i.item_uno = v.item_uno
    JOIN order_status st ON st.order_status_uno = l.item_status_uno
    WHERE o.company_uno = companyuno AND o.order_number = ordernumber AND o.order_status_uno = 4
    UNION ALL
    SELECT 0, NULL, NULL, NULL, coalesce(o.order_uno, 0), coalesce(o.order_status_uno, 0)
    FROM (SELECT 1) one LEFT JOIN orders o ON o.company_uno = companyuno AND o.order_number = ordernumber
    WHERE o.order_uno IS NULL OR o.order_status_uno <> 4
$fn$;

CREATE FUNCTION spgetlineitemwithserialnumbers(requestedsystem text, retrylimit text, requesteddate text, transactionid text,
    orderreferencenumber text, agentusername text, courierbagid text, companyuno integer, xmldata text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $fn$
DECLARE o orders; lines refcursor; infos refcursor; serials refcursor;
BEGIN
    o := find_order(companyuno, orderreferencenumber);
    IF o.order_uno IS NULL THEN
        RAISE EXCEPTION '$$DTPERROR$$:Order % not found', orderreferencenumber;
    END IF;
    UPDATE orders SET courier_bag_id = courierbagid, agent_username = agentusername WHERE order_uno = o.order_uno;
    DELETE FROM order_additional_info WHERE order_uno = o.order_uno AND source = 'COURIER BAG';
    INSERT INTO order_additional_info (order_uno, source, name, value)
    SELECT o.order_uno, 'COURIER BAG', x.name, x.value
    FROM XMLTABLE('/Root/AdditionalInfos' PASSING (xmldata::xml) COLUMNS name text PATH '@Name', value text PATH '@Value') x;
    OPEN lines FOR SELECT l.line_number AS linenumber, o.order_number AS orderreferencenumber, l.sic, l.quantity_ordered AS quantityordered
        FROM order_item l WHERE l.order_uno = o.order_uno ORDER BY l.order_item_uno;
    RETURN NEXT lines;
    OPEN infos FOR SELECT l.line_number AS linenumber, o.order_number AS orderreferencenumber, a.name, a.value AS valuedata
        FROM order_item l JOIN order_additional_info a ON a.order_uno = l.order_uno WHERE l.order_uno = o.order_uno
        ORDER BY l.order_item_uno, a.info_uno;
    RETURN NEXT infos;
    OPEN serials FOR SELECT l.line_number AS linenumber, o.order_number AS orderreferencenumber, v.serial_number AS serialnumber
        FROM order_item l JOIN order_item_serial s ON s.order_item_uno = l.order_item_uno AND NOT s.cancelled
        JOIN inventory_serial v ON v.serial_uno = s.serial_uno WHERE l.order_uno = o.order_uno ORDER BY s.detail_uno;
    RETURN NEXT serials;
END $fn$;

CREATE FUNCTION spinfupdltmsstoremasterfordtls(storecode text DEFAULT NULL, storename text DEFAULT NULL, storestatus text DEFAULT NULL,
    regioncode text DEFAULT NULL, regionname text DEFAULT NULL, zonecode text DEFAULT NULL, zonename text DEFAULT NULL,
    latitude double precision DEFAULT NULL, longitude double precision DEFAULT NULL, companyuno integer DEFAULT NULL,
    OUT outparameter bigint, OUT outerrorcode text, OUT outerrormessage text)
LANGUAGE plpgsql AS $fn$
BEGIN
    outerrorcode := ''; outerrormessage := '';
    INSERT INTO store (company_uno, store_code, store_name, store_status, region_code, region_name, zone_code, zone_name, latitude, longitude)
    VALUES (companyuno, storecode, storename, storestatus, regioncode, regionname, zonecode, zonename,
            spinfupdltmsstoremasterfordtls.latitude, spinfupdltmsstoremasterfordtls.longitude)
    ON CONFLICT (company_uno, store_code) DO UPDATE SET store_name = excluded.store_name, store_status = excluded.store_status,
        region_code = excluded.region_code, region_name = excluded.region_name, zone_code = excluded.zone_code,
        zone_name = excluded.zone_name, latitude = excluded.latitude, longitude = excluded.longitude, updated_at = now()
    RETURNING store_uno INTO outparameter;
END $fn$;

-- Driver eligibility

CREATE FUNCTION spinfgetdrivereligibilityfordtls(requestedsystem text, transactionid text, retrylimit text, requesteddate text,
    companyuno integer, deliverylatitude double precision, deliverylongitude double precision, channelname text, basketid text,
    xmldata text, deliverylocationname text, deliveryemiratename text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $fn$
DECLARE request bigint; drivers refcursor; limits refcursor;
BEGIN
    -- XMLData is an xml parameter: text that is not well-formed XML is refused.
    PERFORM xmldata::xml;
    INSERT INTO driver_eligibility_request (company_uno, requested_system, transaction_id, retry_limit, requested_date, delivery_latitude,
        delivery_longitude, channel_name, basket_id, xml_data, delivery_location_name, delivery_emirate_name)
    VALUES (companyuno, requestedsystem, transactionid, retrylimit, requesteddate, deliverylatitude, deliverylongitude, channelname,
        basketid, xmldata, deliverylocationname, deliveryemiratename)
    RETURNING request_uno INTO request;
    INSERT INTO driver_eligibility_request_detail (request_uno, driver_uno, vehicle_latitude, vehicle_longitude)
    SELECT request, d.driver_uno, d.latitude, d.longitude FROM driver d WHERE d.company_uno = companyuno AND d.is_active ORDER BY d.driver_uno;
    OPEN drivers FOR SELECT r.detail_uno AS drivereligibilityrequestuno, r.driver_uno AS driveruno, r.vehicle_latitude AS vehiclelatitutde,
        r.vehicle_longitude AS vehiclelongitude, d.agent_name AS agentname
        FROM driver_eligibility_request_detail r JOIN driver d ON d.driver_uno = r.driver_uno
        WHERE r.request_uno = request ORDER BY r.detail_uno;
    RETURN NEXT drivers;
    OPEN limits FOR SELECT c.delivery_time_limit AS deliverytimelimit, c.delivery_distance_limit AS deliverydistancelimit
        FROM channel_limit c WHERE c.channel_name = coalesce((SELECT l.channel_name FROM channel_limit l WHERE upper(l.channel_name) = upper(channelname)), 'DEFAULT');
    RETURN NEXT limits;
END $fn$;

CREATE FUNCTION spinsupdelegibledriverresponse(xmldata text DEFAULT NULL, condition integer DEFAULT NULL,
    OUT outparameter integer, OUT outerrormessage text)
LANGUAGE plpgsql AS $fn$
BEGIN
    outerrormessage := '';
    INSERT INTO driver_eligibility_response (xml_data, condition_uno) VALUES (xmldata, condition) RETURNING response_uno INTO outparameter;
    INSERT INTO driver_eligibility_matrix (response_uno, detail_uno, driver_uno, driver_name, item_sku, item_line_no, basket_item_id,
        total_distance, total_time, is_distance_eligible, is_time_eligible)
    SELECT outparameter, x.detail_uno::bigint, x.driver_uno::bigint, x.driver_name, x.item_sku, x.item_line_no, x.basket_item_id,
           x.distance::double precision, x.travel_time::double precision, lower(x.distance_ok) = 'true', lower(x.time_ok) = 'true'
    FROM XMLTABLE('/Root/DriverItemsTimeDistanceMatrix' PASSING (xmldata::xml) COLUMNS detail_uno text PATH '@DriverEligibilityRequestUno',
        driver_uno text PATH '@DriverUno', driver_name text PATH '@DriverName', item_sku text PATH '@ItemSKU', item_line_no text PATH '@ItemLineNo',
        basket_item_id text PATH '@BasketItemID', distance text PATH '@DriverTotalDistanceToTravel', travel_time text PATH '@DriverTotalTimeToTravel',
        distance_ok text PATH '@IsEstimatedDistanceEligible', time_ok text PATH '@IsEstimatedDeliveryTimeEligible') x;
    INSERT INTO driver_eligibility_item_result (response_uno, item_sku, basket_item_id, agent_name, eligibility, is_eligible)
    SELECT outparameter, x.item_sku, x.basket_item_id, x.agent_name, x.eligibility, lower(x.is_eligible) = 'true'
    FROM XMLTABLE('/Root/ItemWiseResult' PASSING (xmldata::xml) COLUMNS item_sku text PATH '@ItemSKU', basket_item_id text PATH '@BasketItemID',
        agent_name text PATH '@AgentName', eligibility text PATH '@Eligibility', is_eligible text PATH '@IsEligibility') x;
END $fn$;

-- Food orders, ratings and riders

CREATE FUNCTION spinsupdltmsfoodorderforalridor(ordernumber text DEFAULT NULL, webrefnumber text DEFAULT NULL, requestedsystem text DEFAULT NULL,
    demandsequenceid text DEFAULT NULL, clientreferenceid text DEFAULT NULL, restaurantcode text DEFAULT NULL, restaurantname text DEFAULT NULL,
    restaurantaddress text DEFAULT NULL, restaurantlocationlatitude double precision DEFAULT NULL,
    restaurantlocationlongitude double precision DEFAULT NULL, restaurantcity text DEFAULT NULL, restaurentcontactnumber text DEFAULT NULL,
    customername text DEFAULT NULL, address text DEFAULT NULL, country text DEFAULT NULL, city text DEFAULT NULL, phone1 text DEFAULT NULL,
    phone2 text DEFAULT NULL, mode text DEFAULT NULL, agentname text DEFAULT NULL, ctsservice text DEFAULT NULL, ctsvalue numeric DEFAULT NULL,
    currency text DEFAULT NULL, ordertype text DEFAULT NULL, zonecode text DEFAULT NULL, zonename text DEFAULT NULL, regioncode text DEFAULT NULL,
    regionname text DEFAULT NULL, latitude double precision DEFAULT NULL, longitude double precision DEFAULT NULL,
    accountnumber text DEFAULT NULL, companyuno integer DEFAULT NULL, xmldata text DEFAULT NULL, areacode text DEFAULT NULL,
    areaname text DEFAULT NULL, preferreddeliverydatetime timestamp DEFAULT NULL, basketid text DEFAULT NULL,
    pickupinstruction text DEFAULT NULL, pickupdatetime text DEFAULT NULL,
    OUT outorderuno bigint, OUT outparameter bigint, OUT outparmeterordertrnuno bigint, OUT outerrormessage text, OUT outerrorcode text)
LANGUAGE plpgsql AS $fn$
DECLARE o orders; rider bigint;
BEGIN
    outorderuno := 0; outparameter := 0; outparmeterordertrnuno := 0; outerrormessage := ''; outerrorcode := '';
    o := find_order(companyuno, ordernumber);
    IF o.order_uno IS NOT NULL AND o.order_status_uno = 4 THEN
        outerrormessage := 'msgAllOrderItemsAlreadyDelivered'; outerrorcode := 'ERRB0114'; RETURN;
    ELSIF o.order_uno IS NOT NULL AND NOT o.is_food THEN
        outerrormessage := '$$DTPERROR$$:Order ' || ordernumber || ' is not a food order'; outerrorcode := 'ERRB0115'; RETURN;
    END IF;
    SELECT d.driver_uno INTO rider FROM driver d
    WHERE d.company_uno = companyuno AND d.is_active AND restaurantlocationlatitude IS NOT NULL AND restaurantlocationlongitude IS NOT NULL
    ORDER BY distance_metres(d.latitude, d.longitude, restaurantlocationlatitude, restaurantlocationlongitude) LIMIT 1;
    IF o.order_uno IS NULL THEN
        INSERT INTO orders (company_uno, order_number, order_status_uno, is_food) VALUES (companyuno, ordernumber, 1, true) RETURNING * INTO o;
        INSERT INTO order_history (order_uno, order_status_uno, reason, remarks) VALUES (o.order_uno, 1, 'Order Created', requestedsystem);
    ELSE
        DELETE FROM order_additional_info WHERE order_uno = o.order_uno AND source = 'ORDER';
    END IF;
    UPDATE orders SET web_ref_number = webrefnumber, requested_system = requestedsystem, demand_sequence_id = demandsequenceid,
        client_reference_id = clientreferenceid, restaurant_code = restaurantcode, restaurant_name = restaurantname,
        restaurant_address = restaurantaddress, restaurant_latitude = restaurantlocationlatitude,
        restaurant_longitude = restaurantlocationlongitude, restaurant_city = restaurantcity, restaurant_contact_number = restaurentcontactnumber,
        customer_name = customername, address = spinsupdltmsfoodorderforalridor.address, country = spinsupdltmsfoodorderforalridor.country,
        city = spinsupdltmsfoodorderforalridor.city, phone1 = spinsupdltmsfoodorderforalridor.phone1,
        phone2 = spinsupdltmsfoodorderforalridor.phone2, mode = spinsupdltmsfoodorderforalridor.mode, agent_name = agentname,
        cts_service = ctsservice, cts_value = ctsvalue, currency = spinsupdltmsfoodorderforalridor.currency, order_type = ordertype,
        zone_code = zonecode, zone_name = zonename, region_code = regioncode, region_name = regionname, area_code = areacode,
        area_name = areaname, latitude = spinsupdltmsfoodorderforalridor.latitude, longitude = spinsupdltmsfoodorderforalridor.longitude,
        account_number = accountnumber, preferred_delivery_datetime = preferreddeliverydatetime, basket_id = basketid,
        pickup_instruction = pickupinstruction, pickup_datetime = pickupdatetime, driver_uno = rider,
        order_status_uno = CASE WHEN rider IS NULL THEN order_status_uno ELSE 2 END
    WHERE order_uno = o.order_uno;
    IF rider IS NOT NULL AND o.driver_uno IS DISTINCT FROM rider THEN
        INSERT INTO order_history (order_uno, order_status_uno, reason, remarks)
        SELECT o.order_uno, 2, 'Rider assigned', d.agent_name FROM driver d WHERE d.driver_uno = rider;
    END IF;
    INSERT INTO order_additional_info (order_uno, source, name, value)
    SELECT o.order_uno, 'ORDER', x.name, x.value
    FROM XMLTABLE('/Root/AdditionalInfos' PASSING (xmldata::xml) COLUMNS name text PATH '@Name', value text PATH '@Value') x;
    INSERT INTO order_transaction (order_uno, action) VALUES (o.order_uno, 'FOOD SAVE') RETURNING order_trn_uno INTO outparmeterordertrnuno;
    outorderuno := o.order_uno;
    outparameter := o.lp_ref_number;
END $fn$;

CREATE FUNCTION spinsupddtlsdriverorderrating(ordernumber text DEFAULT NULL, driverid text DEFAULT NULL, rating numeric DEFAULT NULL,
    comments text DEFAULT NULL, request text DEFAULT NULL, conditionuno integer DEFAULT NULL,
    OUT returnvalue bigint, OUT outparameter bigint, OUT outerrormessage text, OUT outerrorcode text)
LANGUAGE plpgsql AS $fn$
DECLARE o orders;
BEGIN
    returnvalue := 0; outparameter := 0; outerrormessage := ''; outerrorcode := '';
    SELECT * INTO o FROM orders WHERE order_number = ordernumber ORDER BY order_uno LIMIT 1;
    IF o.order_uno IS NULL THEN
        outerrormessage := '$$DTPERROR$$:Order ' || coalesce(ordernumber, '') || ' not found'; outerrorcode := 'ERRB0008'; RETURN;
    ELSIF rating IS NULL OR rating < 1 OR rating > 5 THEN
        outerrormessage := '$$DTPERROR$$:Rating must be between (1-5).'; outerrorcode := 'ERRB0005'; RETURN;
    END IF;
    INSERT INTO driver_rating (order_uno, driver_id, rating, comments, request, condition_uno)
    VALUES (o.order_uno, driverid, spinsupddtlsdriverorderrating.rating, spinsupddtlsdriverorderrating.comments,
            spinsupddtlsdriverorderrating.request, conditionuno)
    RETURNING rating_uno INTO returnvalue;
    outparameter := o.order_uno;
END $fn$;

CREATE FUNCTION spgetdriverridinglocation(ordernumber text, companyuno integer, p_condition integer)
RETURNS TABLE (riderlatitude text, riderlongitude text, riderlocationen text, riderlocationol text) LANGUAGE sql STABLE AS $fn$
    SELECT d.latitude::text, d.longitude::text, d.location_en, d.location_ol
    FROM orders o JOIN driver d ON d.driver_uno = o.driver_uno
    WHERE o.company_uno = companyuno AND o.order_number = ordernumber
$fn$;

-- Shipment confirmation

CREATE FUNCTION spgetltmsorderforalridorshipmentconfirmation(companyuno integer)
RETURNS TABLE (orderuno bigint, requestedsystem text, ordernumber text, demandsequenceid text, clientreferenceid text,
               lprefnumber text, lpid text, status text, orderinitiator text)
LANGUAGE sql STABLE AS $fn$
    SELECT o.order_uno, o.requested_system, o.order_number, o.demand_sequence_id, o.client_reference_id, o.lp_ref_number::text,
           NULL::text, s.status_name, o.requested_system
    FROM orders o JOIN order_status s ON s.order_status_uno = o.order_status_uno
    WHERE o.company_uno = companyuno AND o.order_status_uno = 4 AND NOT o.shipment_confirmed
    ORDER BY o.order_uno
$fn$;

CREATE FUNCTION spupdltmsorderforalridorshipmentconfirmation(orderuno bigint DEFAULT NULL, status text DEFAULT NULL,
    errordescription text DEFAULT NULL, OUT outparameter integer, OUT outerrormessage text)
LANGUAGE plpgsql AS $fn$
BEGIN
    outparameter := 0; outerrormessage := '';
    UPDATE orders SET shipment_confirmed = true, confirmation_status = status, confirmation_error = errordescription
    WHERE order_uno = orderuno AND order_status_uno = 4 AND NOT shipment_confirmed;
    IF NOT FOUND THEN
        outerrormessage := '$$DTPERROR$$:Order ' || coalesce(orderuno::text, '') || ' is not waiting for a shipment confirmation';
        RETURN;
    END IF;
    outparameter := 1;
END $fn$;
