/*
 * Turns XML text into JSON strings for several reports, and lists the months of a financial year.
 * GetCurrentFinancialYearMonths needs no XML; it reads dates from a FinancialYearModel and steps
 * one month at a time. Each other public method parses one XML document, reads fixed element names
 * from it, and serializes the rows it builds with Newtonsoft.Json. The two voucher parsers first
 * scrub the raw text with regular expressions so XDocument.Parse can load it, then take each
 * voucher's party amount and summed GST amount. ParsePartyContacts instead filters characters
 * through RemoveInvalidXmlChars and turns any failure into an empty array; no state is kept
 * between calls.
 */
using Welnovel.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Welnovel.Services
{
    public class TallyService
    {
        /// <summary>
        /// Returns an empty list when the start date is after today or after the end date. The
        /// dates are formatted without a culture argument, so month names and abbreviations follow
        /// the current culture.
        /// </summary>
        public List<FinancialMonth> GetCurrentFinancialYearMonths(FinancialYearModel _model)
        {
            List<FinancialMonth> months = new List<FinancialMonth>();
            DateTime today = DateTime.Today;

            DateTime finStartDate = _model.startdate;
            DateTime finEndDate = _model.enddate;

            // Walks month by month from the year start up to today or the year end, whichever
            // comes first, so a year that has not yet ended gives only the months so far. With a
            // start date of 1 Apr and a today of 15 Jun, this gives April, May and June. Because
            // AddMonths keeps the day, a start date on the 31st can clamp to the 30th and stay
            // there.
            for (DateTime current = finStartDate; current <= today && current <= finEndDate; current = current.AddMonths(1))
            {
                // Snaps to day 1 so each row covers a whole calendar month even when the year
                // starts mid-month; a start of 15 Apr still gives a row from 01-Apr to 30-Apr.
                DateTime monthStart = new DateTime(current.Year, current.Month, 1);
                // The first of the next month minus one day lands on the 28th, 29th, 30th or 31st
                // as the month requires.
                DateTime monthEnd = monthStart.AddMonths(1).AddDays(-1); // Last day of month

                months.Add(new FinancialMonth
                {
                    MonthNumber = current.Month,
                    MonthName = current.ToString("MMMM"),
                    StartDate = monthStart.ToString("dd-MMM-yyyy"),
                    EndDate = monthEnd.ToString("dd-MMM-yyyy"),
                    YearStartDate = finStartDate.ToString("dd-MMM-yyyy"),
                    YearEndDate = finEndDate.ToString("dd-MMM-yyyy"),
                });
            }

            return months;
        }

        // Parse XML and convert to required JSON format
        public string ConvertXmlToJson(string xml)
        {
            // Only direct children of the root are read. Periods and account blocks are paired by
            // position, so the nth DSPPERIOD goes with the nth DSPACCINFO and any surplus of
            // either is dropped. Malformed XML makes XDocument.Parse throw to the caller.
            var doc = XDocument.Parse(xml);
            var periods = doc.Root.Elements("DSPPERIOD").ToList();
            var accounts = doc.Root.Elements("DSPACCINFO").ToList();

            var dataList = new List<PeriodData>();

            for (int i = 0; i < periods.Count && i < accounts.Count; i++)
            {
                string rawPeriod = periods[i].Value.Trim();
                // A missing element anywhere along the path yields null, which leaves the matching
                // amount at zero.
                string inflowStr = accounts[i].Element("DSPDRAMT")?.Element("DSPDRAMTA")?.Value?.Trim();
                string outflowStr = accounts[i].Element("DSPCRAMT")?.Element("DSPCRAMTA")?.Value?.Trim();

                decimal inflow = 0;
                decimal outflow = 0;

                if (!string.IsNullOrWhiteSpace(inflowStr))
                {
                    // A failed parse sets inflow to zero. NumberStyles.Any with the invariant
                    // culture accepts signs and comma thousands separators, and Math.Abs turns a
                    // value such as -1,250.00 into 1250.00.
                    decimal.TryParse(inflowStr, NumberStyles.Any, CultureInfo.InvariantCulture, out inflow);
                    inflow = Math.Abs(inflow);
                }

                if (!string.IsNullOrWhiteSpace(outflowStr))
                {
                    // Same rule for the DSPCRAMTA value: unparsable text gives zero and a negative
                    // becomes positive.
                    decimal.TryParse(outflowStr, NumberStyles.Any, CultureInfo.InvariantCulture, out outflow);
                    outflow = Math.Abs(outflow);
                }
                dataList.Add(new PeriodData
                {
                    period = rawPeriod,
                    inflow = inflow,
                    outflow = outflow
                });
            }

            // Wrap into root
            var root = new RootObject { data = dataList };

            // Serialize to JSON
            return JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented);
        }

        public string ParseSalesVouchers(string xml)
        {
            // Removes character references to code point 4, in decimal or hex and with any leading
            // zeros, such as &#4; or &#x0004;. XML 1.0 forbids that character, so XDocument.Parse
            // would reject the reference.
            xml = Regex.Replace(
                    xml,
                    @"&#x?0*4;",
                    "",
                    RegexOptions.IgnoreCase);

            // Removes raw control characters below 0x20 except tab, line feed and carriage return,
            // for the same reason.
            xml = Regex.Replace(
                xml,
                @"[\x00-\x08\x0B\x0C\x0E-\x1F]",
                "");

            // Drops each UDF:*.LIST element together with its content, counting nested UDF .LIST
            // elements so that removal stops at the closing tag that matches the opening one; this
            // runs before parsing, so their namespace prefix never reaches XDocument.Parse.
            xml = Regex.Replace(
                xml,
                @"<UDF:[^>]+\.LIST\b(?>(?<open><UDF:[^>]+\.LIST\b)|(?<-open></UDF:[^>]+\.LIST>)|(?!</UDF:[^>]+\.LIST>)[\s\S])*?</UDF:[^>]+\.LIST>(?(open)(?!))",
                "",
                RegexOptions.IgnoreCase);

            // XML that is still malformed throws from here; this method does not catch it.
            // Descendants finds VOUCHER elements at any depth.
            var doc = XDocument.Parse(xml);
            var vouchers = doc.Descendants("VOUCHER");
            var result = new List<dynamic>();

            foreach (var voucher in vouchers)
            {
                string rawDate = voucher.Element("DATE")?.Value?.Trim();
                string formattedDate = "";

                // An eight-digit yyyyMMdd value is rewritten as dd-MMM-yyyy with the current
                // culture's month abbreviation. A missing date, or one in any other shape, leaves
                // an empty string.
                if (!string.IsNullOrWhiteSpace(rawDate) &&
                    DateTime.TryParseExact(rawDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate))
                {
                    formattedDate = parsedDate.ToString("dd-MMM-yyyy");
                }

                decimal totalAmount = 0;
                decimal taxAmount = 0;
                // The total is the AMOUNT of the first ledger entry whose trimmed LEDGERNAME
                // equals the voucher's trimmed PARTYLEDGERNAME. With no such entry, or an
                // unparsable amount, it stays zero.
                var totalAmountEntry = voucher.Elements("ALLLEDGERENTRIES.LIST")
                    .FirstOrDefault(x =>
                        x.Element("LEDGERNAME")?.Value?.Trim() ==
                        voucher.Element("PARTYLEDGERNAME")?.Value?.Trim());

                if (totalAmountEntry != null)
                {
                    decimal.TryParse(
                        totalAmountEntry.Element("AMOUNT")?.Value,
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out totalAmount);
                    // Stored as a magnitude, so an AMOUNT of -11800 reports 11800.
                    totalAmount = Math.Abs(totalAmount);
                }

                // Entries are picked by upper-casing the ledger name and looking for GST anywhere
                // in it, so names like Output CGST and IGST Payable both count.
                var gstEntries = voucher.Elements("ALLLEDGERENTRIES.LIST")
                    .Where(x =>
                    {
                        string name = x.Element("LEDGERNAME")?.Value?.ToUpper() ?? "";
                        return name.Contains("CGST") || name.Contains("SGST") ||
                               name.Contains("IGST") || name.Contains("GST");
                    });

                foreach (var gst in gstEntries)
                {
                    // Each match adds its absolute value, so entries of -900 and -900 give a tax
                    // of 1800. An entry whose AMOUNT fails to parse adds nothing.
                    decimal amt = 0;
                    decimal.TryParse(
                        gst.Element("AMOUNT")?.Value,
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out amt);

                    taxAmount += Math.Abs(amt); // sum all tax
                }

                // ExpandoObject gives the row lower-case keys, and Newtonsoft.Json writes them out
                // as they are; values from missing elements serialize as null.
                dynamic obj = new System.Dynamic.ExpandoObject();
                obj.partyledgername = voucher.Element("PARTYLEDGERNAME")?.Value?.Trim();
                obj.invoicedate = formattedDate;
                // duedate carries the same formatted voucher date as invoicedate.
                obj.duedate = formattedDate;
                obj.invoiceno = voucher.Element("VOUCHERNUMBER")?.Value?.Trim();
                obj.totalamount = totalAmount;
                obj.taxamount = taxAmount;

                result.Add(obj);
            }

            string json = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented);
            return json;
        }

        public string ParsePartyContacts(string xmlResponse)
        {
            try
            {
                // Invalid characters are removed before parsing, so stray control characters in
                // the response do not make the parse throw.
                string cleanedXml = RemoveInvalidXmlChars(xmlResponse);
                var xmlDoc = XDocument.Parse(cleanedXml);
                var partyContacts = new List<object>();

                foreach (var ledger in xmlDoc.Descendants("LEDGER"))
                {
                    string name = ledger.Attribute("NAME")?.Value?.Trim();
                    // Ledgers without a non-blank NAME attribute are skipped entirely.
                    if (string.IsNullOrEmpty(name)) continue;

                    string contactName = ledger.Element("CONTACTNAME")?.Value?.Trim() ?? "";
                    string mobile = ledger.Element("MOBILENUMBER")?.Value?.Trim() ?? "";
                    string telephone = ledger.Element("TELEPHONENUMBER")?.Value?.Trim() ?? "";
                    string email = ledger.Element("EMAIL")?.Value?.Trim() ?? "";

                    // When there is no contact name, the ledger name is used instead, so
                    // contactName is never empty in the output.
                    if (string.IsNullOrEmpty(contactName)) contactName = name;

                    partyContacts.Add(new
                    {
                        LedgerName = name,
                        ContactName = contactName,
                        MobileNumber = mobile,
                        TelephoneNumber = telephone,
                        Email = email
                    });
                }

                // The camel-case resolver turns LedgerName into ledgerName, MobileNumber into
                // mobileNumber, and so on for each property.
                return JsonConvert.SerializeObject(partyContacts, new JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                });
            }
            catch (Exception ex)
            {
                // Any failure, parse errors included, is written to the console and reported as an
                // empty array. Callers therefore cannot tell a failure from a response with no
                // ledgers.
                Console.WriteLine("Error parsing party contacts XML: " + ex.Message);
                return "[]"; // Empty JSON array on error
            }
        }

        /// <summary>
        /// Keeps only the characters XML 1.0 allows: tab, LF, CR, 0x20–0xD7FF, 0xE000–0xFFFD, and
        /// surrogates that form a pair. Null or empty input is returned unchanged. Only literal
        /// characters are filtered, so a character reference such as &amp;#4; passes through.
        /// </summary>
        private static string RemoveInvalidXmlChars(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

            // The check one character back keeps the low half of a valid pair; a lone high or low
            // surrogate fails both checks and is dropped.
            return new string(text.Where((c, i) =>
                c == 0x9 || c == 0xA || c == 0xD || // allowed control chars
                (c >= 0x20 && c <= 0xD7FF) ||
                (c >= 0xE000 && c <= 0xFFFD) ||
                char.IsSurrogatePair(text, i) || (i > 0 && char.IsSurrogatePair(text, i - 1)) // both halves of a pair
            ).ToArray());
        }

        public string ParsePurchaseVouchers(string xml)
        {
            // Remove control chars & UDF:.LIST wrappers
            xml = Regex.Replace(
                xml, @"&#x?0*4;", "",
                RegexOptions.IgnoreCase);
            xml = Regex.Replace(
                xml, @"[\x00-\x08\x0B\x0C\x0E-\x1F]", "");
            // This lazy pass ends each match at the first UDF .LIST closing tag. With nested lists
            // it can leave the outer closing tag behind, and the passes below clear what remains.
            xml = Regex.Replace(
                xml, @"<UDF:[^>]+\.LIST\b[\s\S]*?</UDF:[^>]+\.LIST>", "",
                RegexOptions.IgnoreCase);

            // remove simple UDF:*.LIST containers (even nested) — do repeated passes until no change
            string udfListPattern = @"<UDF:[^>]+\.LIST>(?:(?!<UDF:)[\s\S])*?</UDF:[^>]+\.LIST>";
            // The pattern only matches a UDF .LIST with no further UDF tag inside, so each pass
            // removes the innermost lists. The loop repeats until a pass changes nothing, so three
            // levels of nesting take three removing passes plus one that confirms.
            string prev;
            do
            {
                prev = xml;
                xml = Regex.Replace(xml, udfListPattern, "", RegexOptions.IgnoreCase);
            } while (xml != prev);

            // now strip any remaining UDF tags (non-LIST wrappers too)
            xml = Regex.Replace(xml, @"</?UDF:[^>]+>", "", RegexOptions.IgnoreCase);

            // An undeclared UDF: prefix would make XDocument.Parse throw. After the strip, only
            // the text of non-LIST UDF elements remains, merged into its parent element.
            var doc = XDocument.Parse(xml);
            var vouchers = doc.Descendants("VOUCHER");
            var result = new List<dynamic>();

            foreach (var voucher in vouchers)
            {
                // Parse date
                string rawDate = voucher.Element("DATE")?.Value?.Trim();
                string formattedDate = "";

                if (!string.IsNullOrWhiteSpace(rawDate) &&
                    DateTime.TryParseExact(rawDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate))
                {
                    formattedDate = parsedDate.ToString("dd-MMM-yyyy");
                }

                decimal totalAmount = 0;
                decimal taxAmount = 0;

                // Find matching ledger entry for party
                var totalAmountEntry = voucher.Elements("ALLLEDGERENTRIES.LIST")
                    .FirstOrDefault(x =>
                        x.Element("LEDGERNAME")?.Value?.Trim() == voucher.Element("PARTYLEDGERNAME")?.Value?.Trim());

                if (totalAmountEntry != null)
                {
                    decimal.TryParse(
                        totalAmountEntry.Element("AMOUNT")?.Value,
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out totalAmount);
                    totalAmount = Math.Abs(totalAmount);
                }

                // Sum GST entries
                var gstEntries = voucher.Elements("ALLLEDGERENTRIES.LIST")
                    .Where(x =>
                    {
                        string name = x.Element("LEDGERNAME")?.Value?.ToUpper() ?? "";
                        return name.Contains("CGST") || name.Contains("SGST") ||
                               name.Contains("IGST") || name.Contains("GST");
                    });

                foreach (var gst in gstEntries)
                {
                    decimal amt = 0;
                    decimal.TryParse(
                        gst.Element("AMOUNT")?.Value,
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out amt);

                    taxAmount += Math.Abs(amt); // sum all tax
                }

                // Construct JSON object
                dynamic obj = new System.Dynamic.ExpandoObject();
                // Extraction matches ParseSalesVouchers, but this row uses voucherdate and
                // voucherno and has no due date.
                obj.partyledgername = voucher.Element("PARTYLEDGERNAME")?.Value?.Trim();
                obj.voucherdate = formattedDate;
                obj.voucherno = voucher.Element("VOUCHERNUMBER")?.Value?.Trim();
                obj.totalamount = totalAmount;
                obj.taxamount = taxAmount;

                result.Add(obj);
            }

            string json = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented);
            return json;
        }

    }
}
