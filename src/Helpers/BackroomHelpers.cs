/*
 * Turns invoice data into the rows a backroom screen groups by production day, and also tags
 * orders by urgency and looks up single orders. ProcessOrdersOfWeek drives the main path.
 * GetSortedWeekDays fixes seven day slots from Sunday to Saturday. For each slot, every invoice
 * service is tested against a filter and given a production date by GetProductionDate. If that
 * date string equals the slot's date, the service adds to the slot's running total and may add a
 * row tagged by CheckAlertNessOfOrder. ExtractInvoiceService works separately on raw dictionary
 * records, rebuilding invoices through JSON and picking the services that match a status, express
 * value and service id. The class keeps no state: each method uses only its arguments and, for the
 * tag, the current clock.
 */
using Newtonsoft.Json;
using GalvoLin.Models;
using GalvoLin.Models.Core.InvoiceModel;

namespace GalvoLin.Helpers;

/// <summary>
/// Provides helper methods for processing data related to backroom operations.
/// </summary>
public static class BackroomHelpers
{
    /// <summary>
    /// Processes orders of the week and generates a list of BkrWeekOrdersModel.
    /// </summary>
    /// <param name="orders">The list of orders.</param>
    /// <param name="weekDates">The dictionary containing the dates of the week.</param>
    /// <param name="status">The status of the orders.</param>
    /// <returns>A list of BkrWeekOrdersModel representing the orders of the week.</returns>
    public static List<BkrWeekOrdersModel> ProcessOrdersOfWeek(List<InvoiceModel> orders, Dictionary<string, string> weekDates, string status)
    {
        // Throws KeyNotFoundException before any order is read if weekDates lacks one of the seven
        // lowercase day keys.
        var weekList = GetSortedWeekDays(weekDates);

        // Initialize the result list with nested model
        var weekOrders = new List<BkrWeekOrdersModel>();

        foreach (var date in weekList ?? new List<BkrWeekDatesModel>())
        {
            // Initialize variables
            double dayTotal = 0.0;
            // The rows and the total are rebuilt for each day, so every day slot appears in the
            // result even when nothing matches; such a day has a total of 0 and an empty list.
            var dayOrders = new List<BkrUnNestInvoiceModel>();

            // Null or empty orders yield seven empty days rather than an error.
            if (orders != null && orders.Count > 0)
            {
                // The whole order list is scanned again for each of the seven days, so rows within
                // a day follow invoice order first and then service order inside each invoice.
                foreach (var inv in orders)
                {
                    List<InvoiceService> services = inv.InvoiceServices ?? new List<InvoiceService>();

                    foreach (var eachService in services)
                    {
                        // Any status other than "dryCleaning" is used as a working status to match
                        // in the else branch.
                        if (status == "dryCleaning") // List only the dry cleaning services
                        {
                            // In dry-cleaning mode the service's WorkingStatus is not checked;
                            // only the service id decides.
                            if (eachService.ServiceId == "12") // only dry cleaning services
                            {
                                // Express services take their date from the service and other
                                // services from the invoice, so all non-express services of one
                                // invoice land on the same day.
                                string prodDueDate = GetProductionDate(eachService, inv);

                                // Comparison is plain string equality, so the week dates and the
                                // stored dates must be in the same text format; no date parsing
                                // happens here.
                                if (date.WeekDate == prodDueDate)
                                {
                                    // Every matching dry-cleaning service adds to the total,
                                    // including ones whose row is later dropped as a duplicate.
                                    // Example: an invoice with two non-express services billed 10
                                    // and 5 on the same day gives dayTotal 15 but only a single
                                    // row.
                                    double serviceBill = Convert.ToDouble(eachService.TotalBill);
                                    dayTotal += serviceBill;

                                    // Express services each get their own row, even when one
                                    // invoice has several of them.
                                    if (eachService.Express == "express")
                                    {
                                        // Express rows are tagged by the service's own due time
                                        // rather than the invoice's.
                                        string danger = CheckAlertNessOfOrder(prodDueDate, eachService.DueTime);

                                        var order = new BkrUnNestInvoiceModel()
                                        {
                                            invoiceId = inv.Id,
                                            cusId = inv.CusId,
                                            status = eachService.WorkingStatus,
                                            invStatus = inv.Status,
                                            totalBill = inv.TotalBill,
                                            customer = inv.Customer,
                                            dueDate = inv.DueDate,
                                            dueTime = inv.DueTime,
                                            prodDate = prodDueDate,
                                            completedNotification = inv.CompletedNotification,
                                            sDueDate = eachService.DueDate,
                                            sDueTime = eachService.DueTime,
                                            sProdDate = eachService.ProdDueDate,
                                            salesId = eachService.Id,
                                            expressNotification = eachService.ExpressNotification,
                                            serviceId = eachService.ServiceId,
                                            serviceTotal = eachService.TotalBill,
                                            express = eachService.Express,
                                            danger = danger
                                        };
                                        // Replaces the invoice total set in the initializer, so a
                                        // dry-cleaning row shows this service's bill instead of
                                        // the whole invoice's.
                                        order.totalBill = serviceBill;

                                        dayOrders.Add(order);
                                    }
                                    else
                                    {
                                        // Check if a non-express order with the same inv id was already added
                                        var sameInvoiceOrders = dayOrders.Where(e => e.invoiceId == inv.Id && e.express == "no").ToList();
                                        // Collapses non-express services: only the first one of an
                                        // invoice on this day becomes a row. A row counts as
                                        // already present only if its express value is exactly
                                        // "no".
                                        if (!sameInvoiceOrders.Any())
                                        {
                                            // Here the tag uses the invoice's due time, in line
                                            // with the invoice-level date that non-express
                                            // services take.
                                            string danger = CheckAlertNessOfOrder(prodDueDate, inv.DueTime);

                                            var order = new BkrUnNestInvoiceModel()
                                            {
                                                invoiceId = inv.Id,
                                                cusId = inv.CusId,
                                                status = eachService.WorkingStatus,
                                                invStatus = inv.Status,
                                                totalBill = inv.TotalBill,
                                                customer = inv.Customer,
                                                dueDate = inv.DueDate,
                                                dueTime = inv.DueTime,
                                                prodDate = prodDueDate,
                                                completedNotification = inv.CompletedNotification,
                                                sDueDate = eachService.DueDate,
                                                sDueTime = eachService.DueTime,
                                                sProdDate = eachService.ProdDueDate,
                                                salesId = eachService.Id,
                                                expressNotification = eachService.ExpressNotification,
                                                serviceId = eachService.ServiceId,
                                                serviceTotal = eachService.TotalBill,
                                                express = eachService.Express,
                                                danger = danger
                                            };
                                            // As in the express branch, the row carries the
                                            // service bill, so it shows the first service's amount
                                            // and not the sum of the collapsed services.
                                            order.totalBill = serviceBill;

                                            dayOrders.Add(order);
                                        }
                                    }
                                }
                            }
                        }
                        else // just normal orders
                        {
                            // Normal mode keeps only services whose working status equals status
                            // exactly.
                            if (eachService.WorkingStatus == status)
                            {
                                string prodDueDate = GetProductionDate(eachService, inv);

                                if (date.WeekDate == prodDueDate)
                                {
                                    // Avoid adding over the day total
                                    if (eachService.ServiceId != "11" && eachService.ServiceId != "12")
                                    {
                                        // Services with ids "11" and "12" still get rows but never
                                        // add to the day total. A null bill is skipped rather than
                                        // converted.
                                        if (eachService.TotalBill != null)
                                        {
                                            double serviceBill = Convert.ToDouble(eachService.TotalBill);
                                            dayTotal += serviceBill;
                                        }
                                    }

                                    // In normal mode, rows keep totalBill as the invoice total
                                    // from the initializer; unlike dry-cleaning mode, it is not
                                    // replaced by the service bill.
                                    if (eachService.Express == "express")
                                    {
                                        string danger = CheckAlertNessOfOrder(prodDueDate, eachService.DueTime);

                                        var order = new BkrUnNestInvoiceModel()
                                        {
                                            invoiceId = inv.Id,
                                            cusId = inv.CusId,
                                            status = eachService.WorkingStatus,
                                            invStatus = inv.Status,
                                            totalBill = inv.TotalBill,
                                            customer = inv.Customer,
                                            dueDate = inv.DueDate,
                                            dueTime = inv.DueTime,  
                                            prodDate = prodDueDate,
                                            completedNotification = inv.CompletedNotification,
                                            sDueDate = eachService.DueDate,
                                            sDueTime = eachService.DueTime,
                                            sProdDate = eachService.ProdDueDate,
                                            salesId = eachService.Id,
                                            expressNotification = eachService.ExpressNotification,
                                            serviceId = eachService.ServiceId,
                                            serviceTotal = eachService.TotalBill,
                                            express = eachService.Express,
                                            danger = danger
                                        };

                                        dayOrders.Add(order);
                                    }
                                    else
                                    {
                                        // Check if a non-express order with the same inv id was already added
                                        var sameInvoiceOrders = dayOrders.Where(e => e.invoiceId == inv.Id && e.express == "no").ToList();
                                        // Same collapse as in dry-cleaning mode: the first
                                        // non-express service of an invoice on this day stands for
                                        // the rest.
                                        if (!sameInvoiceOrders.Any())
                                        {
                                            // Normal mode tags the collapsed row by the service's
                                            // due time, not the invoice's.
                                            string danger = CheckAlertNessOfOrder(prodDueDate, eachService.DueTime);
                                            
                                            var order = new BkrUnNestInvoiceModel()
                                            {
                                                invoiceId = inv.Id,
                                                cusId = inv.CusId,
                                                status = eachService.WorkingStatus,
                                                invStatus = inv.Status,
                                                totalBill = inv.TotalBill,
                                                customer = inv.Customer,
                                                dueDate = inv.DueDate,
                                                dueTime = inv.DueTime,
                                                prodDate = prodDueDate,
                                                completedNotification = inv.CompletedNotification,
                                                sDueDate = eachService.DueDate,
                                                sDueTime = eachService.DueTime,
                                                sProdDate = eachService.ProdDueDate,
                                                salesId = eachService.Id,
                                                expressNotification = eachService.ExpressNotification,
                                                serviceId = eachService.ServiceId,
                                                serviceTotal = eachService.TotalBill,
                                                express = eachService.Express,
                                                danger = danger
                                            };

                                            dayOrders.Add(order);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // One entry per day in Sunday-to-Saturday order, with rDate holding the date string
            // exactly as given in weekDates.
            var dayOrder = new BkrWeekOrdersModel()
            {
                rDate = date.WeekDate,
                dayTotal = dayTotal,
                order = dayOrders
            };

            weekOrders.Add(dayOrder);
        }

        return weekOrders;
    }

    /// <summary>
    /// Checks the alert status of an order based on its production date and due time.
    /// </summary>
    /// <param name="prodDueDate">Production date of the order.</param>
    /// <param name="dueTime">Due time of the order.</param>
    /// <returns>The alert status of the order.</returns>
    public static string CheckAlertNessOfOrder(string prodDueDate, string dueTime)
    {
        // A prodDueDate that fails to parse ends in the catch and yields an empty string, which is
        // neither "over" nor "has_time".
        try
        {
            DateTime now = DateTime.Now;
            // DateTime.Parse follows the current culture, so the accepted date formats depend on
            // the machine's settings.
            DateTime prodDate = DateTime.Parse(prodDueDate);
            var dangerStatus = string.Empty;

            // Production date is already past
            if (now.Date > prodDate.Date)
            {
                // Move to danger to not completed
                dangerStatus = "over";
            }
            // If the dates are the same check if valid due date time
            else if (now.Date == prodDate.Date)
            {
                // Convert order due time to time only
                TimeSpan timeSpan;
                // On the production day itself, a due time that does not parse is treated as
                // "over".
                if (TimeSpan.TryParse(dueTime, out timeSpan))
                {
                    // Hours is the whole-hour part of the difference, truncated toward zero.
                    // Examples at 13:00: a due time of 17:30 leaves 4:30, so Hours is 4 and the
                    // result is "has_time"; 16:30 leaves 3:30, so Hours is 3 and the result is
                    // "over"; 12:00 gives -1 and "over".
                    int timeLeft = (timeSpan - now.TimeOfDay).Hours;

                    // So at least four whole hours must remain on the production day for the order
                    // to count as having time.
                    if (timeLeft > 3) // if greater than 3 hours
                    {
                        dangerStatus = "has_time";
                    }
                    else
                    {
                        dangerStatus = "over";
                    }
                }
                else
                {
                    dangerStatus = "over";
                }
            }
            // Now is earlier than the prod date
            // This is a valid order that has time
            else if (now < prodDate)
            {
                // Any later production day counts as having time, whatever the due time.
                dangerStatus = "has_time";
            }

            return dangerStatus;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets the production date of a service based on its express status and due date.
    /// </summary>
    /// <param name="service">The invoice service.</param>
    /// <param name="invoice">The invoice model.</param>
    /// <returns>The production date of the service.</returns>
    public static string GetProductionDate(InvoiceService service, InvoiceModel invoice)
    {
        try
        {
            string prodDate = string.Empty;

            // Only the exact value "express" picks the service-level dates; any other Express
            // value, including null, falls through to the invoice dates.
            if (service.Express == "express")
            {
                // Give prodDueDate priority
                if (service.ProdDueDate != null)
                {
                    // The date is returned as stored text without parsing, which is why
                    // ProcessOrdersOfWeek can match it against the week dates only by exact
                    // string.
                    prodDate = service.ProdDueDate ?? string.Empty;
                }
                else
                {
                    prodDate = service.DueDate ?? string.Empty;
                }
            }
            else
            {
                if (invoice.ProdDate != null)
                {
                    prodDate = invoice.ProdDate ?? string.Empty;
                }
                else
                {
                    // When both dates on the chosen level are null, an empty string comes back.
                    prodDate = invoice.DueDate ?? string.Empty;
                }
            }

            return prodDate;
        }
        catch
        {
            // Returns an empty string if reading the service or the invoice throws, for example
            // when either argument is null.
            return string.Empty;
        }
    }

    /// <summary>
    /// Sorts the week days and returns a list of BkrWeekDatesModel.
    /// </summary>
    /// <param name="weeks">The dictionary containing the dates of the week.</param>
    /// <returns>A list of BkrWeekDatesModel representing the sorted week days.</returns>
    public static List<BkrWeekDatesModel> GetSortedWeekDays(Dictionary<string, string> weeks)
    {
        // Always holds exactly seven entries, which gives ProcessOrdersOfWeek its seven day slots.
        var list = new List<BkrWeekDatesModel>();

        // The keys are read in Sunday-first order, whatever order the dictionary itself holds; any
        // missing key throws KeyNotFoundException.
        list.Add(new BkrWeekDatesModel() { WeekDate = weeks["sunday"] });
        list.Add(new BkrWeekDatesModel() { WeekDate = weeks["monday"] });
        list.Add(new BkrWeekDatesModel() { WeekDate = weeks["tuesday"] });
        list.Add(new BkrWeekDatesModel() { WeekDate = weeks["wednesday"] });
        list.Add(new BkrWeekDatesModel() { WeekDate = weeks["thursday"] });
        list.Add(new BkrWeekDatesModel() { WeekDate = weeks["friday"] });
        list.Add(new BkrWeekDatesModel() { WeekDate = weeks["saturday"] });

        return list;
    }

    /// <summary>
    /// Extracts invoice service based on the provided data.
    /// </summary>
    /// <param name="data">The invoice service data.</param>
    /// <param name="workingStatus">The working status.</param>
    /// <param name="reqType">The request type.</param>
    /// <returns>The extracted invoice service as a BkrOrderModel.</returns>
    public static BkrOrderModel ExtractInvoiceService(List<Dictionary<string, object>> data, string workingStatus, string reqType)
    {
        // For null data this model is returned with Invoice and OrderService left at the type's
        // defaults.
        var result = new BkrOrderModel();

        if (data != null)
        {
            // This fresh InvoiceModel becomes the result's Invoice when data is an empty list.
            var invoice = new InvoiceModel();
            var orderServices = new List<BkrOrderServiceModel>();

            foreach (var eachData in data)
            {
                // The "invoice" value must be a Dictionary<string, object>. A value of any other
                // type, or a missing key, becomes an empty dictionary and so an InvoiceModel with
                // default fields.
                var invoiceMap = (eachData.ContainsKey("invoice") ? eachData["invoice"] as Dictionary<string, object> : null) ?? new Dictionary<string, object>();

                // The JSON round trip maps the dictionary's keys onto InvoiceModel's properties by
                // Newtonsoft's rules instead of copying fields one by one.
                var jsonInvoice = JsonConvert.SerializeObject(invoiceMap);
                
                // Overwritten for every record, so result.Invoice ends up as the last record's
                // invoice, while matching services are collected from all records.
                invoice = JsonConvert.DeserializeObject<InvoiceModel>(jsonInvoice) ?? new InvoiceModel();
                var invoServices = invoice.InvoiceServices ?? new List<InvoiceService>();
                foreach (var service in invoServices)
                {
                    var workStat = service.WorkingStatus ?? string.Empty;
                    var req = service.Express ?? string.Empty;
                    var servId = service.ServiceId ?? string.Empty;
                    // The wanted service id comes from the record, not from the invoice. A missing
                    // or null "service_id" becomes an empty string, which matches only services
                    // whose id is null or empty.
                    var serviceId = eachData.ContainsKey("service_id")
                            ? eachData["service_id"]?.ToString() ?? ""
                            : "";

                    // All three values must match exactly, including case.
                    if (workStat == workingStatus && req == reqType && servId == serviceId)
                    {
                        var imageService = new ServiceModel();
                        // The picture comes from the record's "image" entry and is attached to
                        // every matching service of that record.
                        imageService.Picture = eachData.ContainsKey("image")
                                    ? eachData["image"]?.ToString() ?? ""
                                    : "";


                        var order = new BkrOrderServiceModel()
                        {
                            InvoiceService = service,
                            Service = imageService
                        };

                        orderServices.Add(order);
                    }
                }
            }

            result.Invoice = invoice;
            // Reversed so the last match comes first; for example, matches A, B, C are returned as
            // C, B, A.
            result.OrderService = orderServices.AsEnumerable().Reverse().ToList();
        }

        return result;
    }
}
