/*
 * Pulls reports and ledger lists from a running Tally instance through its XML-over-HTTP
 * interface, turns each into JSON, and hands it to LanberoApiService keyed by client, financial
 * year, month and a parent key. ProcessClientData drives the run: it checks that the company is
 * open, then loops over the year's months. Each month gets month-scoped pulls, and the first month
 * also triggers the year-scoped pulls. Every Get method builds an ENVELOPE request and posts it
 * through SendRequestToTally, which strips characters that XML 1.0 forbids. It then parses the
 * reply with XDocument or a TallyService helper and reads Tally's comma-grouped, Dr/Cr-suffixed
 * amounts with ParseRatioValue. Month results carry the request's tmonth, and year results use
 * "0".
 */
using Welnovel.Models;
using Welnovel.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Welnovel
{
    /// <summary>
    /// Only the endpoint field is instance state. Every method builds its own HttpClient,
    /// TallyService and LanberoApiService, so calls share nothing between them except tallyUrl.
    /// </summary>
    public class TallyProgram
    {
        /// <summary>
        /// Every request in this class is posted to this endpoint. The "port 9000" wording in
        /// VerifyCompanyAccess's error text assumes this same value.
        /// </summary>
        private string tallyUrl = "http://localhost:9000";
        public static bool SortDataAscending = true;

        /// <summary>
        /// Only GetBalanceSheetParse uses this. An empty name-to-amount dictionary serializes to
        /// "{}", which is what a balance sheet reply without any BSNAME/BSAMT pairs produces. The
        /// match is exact after trimming, so "{ }" or "[ ]" with inner spaces count as not empty.
        /// </summary>
        private static bool IsEmptyJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return true;
            var trimmed = json.Trim();
            return trimmed == "{}" || trimmed == "[]" || trimmed == "{\"data\":[]}";
        }

        /// <summary>
        /// Keeps only the characters that XML 1.0 allows, so XDocument.Parse does not reject
        /// control characters that can appear in ledger text. Both halves of a surrogate pair are
        /// kept, so characters outside the BMP stay; a lone half is removed.
        /// </summary>
        private static string RemoveInvalidXmlChars(string text)
        {
            // A null or empty input is handed back unchanged rather than turned into an empty
            // string.
            if (string.IsNullOrEmpty(text)) return text;
            return new string(text.Where((c, i) => c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD)
                || char.IsSurrogatePair(text, i) || (i > 0 && char.IsSurrogatePair(text, i - 1))).ToArray());
        }

        /// <summary>
        /// SecurityElement.Escape turns &lt;, &gt;, &amp;, quotes and apostrophes into entities, so
        /// a company name such as "A &amp; B" is sent as "A &amp;amp; B" and does not break the
        /// envelope.
        /// </summary>
        private static string EscapeXml(string value)
        {
            return SecurityElement.Escape(value);
        }

        /// <summary>
        /// Entry point for one company and one financial year. No exception is caught here, so a
        /// failure in any pull stops the loop, and the months after it are not processed.
        /// </summary>
        public async Task ProcessClientData(int clientMasterId, string tallyCompanyName, FinancialYearModel yearmodel)
        {
            // Runs before anything is fetched or stored, so a company that is not open throws here
            // and nothing is written for it.
            await VerifyCompanyAccess(tallyCompanyName);

            var tallyHelper = new TallyService();
            // Each month entry supplies its own start and end dates, a month number and the
            // enclosing year's bounds. All of these are copied into the per-month request below.
            var financialMonths = tallyHelper.GetCurrentFinancialYearMonths(yearmodel);

            // Ensures the year-scoped pulls run once per call. They reuse the first month's
            // request, taking its yearstartdate and yearenddate.
            bool syncedonce = false;

            foreach (var month in financialMonths)
            {
                // The dates go into the envelopes exactly as given. tmonth becomes the month
                // number as text, which the month-scoped pulls store as their tmonth.
                TallyRequestModel request = new TallyRequestModel
                {
                    companyname = tallyCompanyName,
                    clientmasterid = clientMasterId,
                    startdate = month.StartDate,
                    enddate = month.EndDate,
                    tmonth = month.MonthNumber.ToString(),
                    yearstartdate = month.YearStartDate,
                    yearenddate = month.YearEndDate,
                    financialyearid = yearmodel.financialyearid
                };

                // These month-scoped pulls run in this order for every month. The "M" flag makes
                // GetRatioAnalysis and GetLedgerDetailsParse use startdate and enddate and store
                // the month number.
                await GetRatioAnalysis(request, "M");
                await GetBalanceSheetParse(request);
                await GetProfitAndLossParse(request);
                await GetLedgerDetailsParse(request, "INDIRECT_EXPENSES", "Indirect Expenses", "M");
                await GetLedgerDetailsParse(request, "DIRECT_EXPENSES", "Direct Expenses", "M");
                await GetSalesAccount(request);
                await GetReceiptsAccount(request);

                // True only on the first pass through the loop.
                if (!syncedonce)
                {
                    LogService.Log("Performing yearly sync (once per company)");


                    // The same ratio and expense pulls as above, but with "Y", so they cover the
                    // whole year and are stored with tmonth "0".
                    await GetRatioAnalysis(request, "Y");
                    await GetLedgerDetailsParse(request, "INDIRECT_EXPENSES", "Indirect Expenses", "Y");
                    await GetLedgerDetailsParse(request, "DIRECT_EXPENSES", "Direct Expenses", "Y");

                    // These groups are pulled only once per year, never per month.
                    await GetLedgerDetailsParse(request, "SUNDRY_DEBTORS", "Sundry Debtors", "Y");
                    await GetLedgerDetailsParse(request, "SUNDRY_CREDITORS", "Sundry Creditors", "Y");
                    await GetLedgerDetailsParse(request, "BANK_ACCOUNTS", "Bank Accounts", "Y");
                    await GetLedgerDetailsParse(request, "CASH_IN_HAND", "Cash-in-hand", "Y");
                    await GetLedgerDetailsParse(request, "INDIRECT_INCOMES", "Indirect Incomes", "Y");
                    await GetLedgerDetailsParse(request, "SECURED_LOANS", "Secured Loans", "Y");
                    await GetLedgerDetailsParse(request, "UNSECURED_LOANS", "Unsecured Loans", "Y");
                    await GetLedgerDetailsParse(request, "PURCHASE_ACCOUNTS", "Purchase Accounts", "Y");

                    // These four read yearstartdate and yearenddate directly and store tmonth "0",
                    // so they need no flag.
                    await GetCashFlow(request);
                    await GetStockSummary(request);
                    await GetPartyContacts(request);
                    await GetInvestmentDetailsParse(request);


                    // Set only after every yearly call has returned. A throw before this point
                    // leaves the flag false, but the exception leaves the method anyway.
                    syncedonce = true;
                }
            }

            LogService.Log($"Finished processing all months for {tallyCompanyName}");

        }

        // Helper method to send XML requests to Tally
        private async Task<string> SendRequestToTally(string xmlRequest)
        {
            // Wraps the HTTP exchange. A non-success status makes EnsureSuccessStatusCode throw
            // HttpRequestException, which becomes the "Ensure Tally is open" message. A timeout
            // surfaces as TaskCanceledException, and any other exception passes through unchanged.
            try
            {
                // A fresh client per request, disposed when the exchange ends. Each Get method
                // therefore opens its own connection.
                using (var client = new HttpClient())
                {
                    // A report that takes longer than 30 seconds to return is abandoned and
                    // reported through the timeout branch below.
                    client.Timeout = TimeSpan.FromSeconds(30);
                    // The envelope is sent as UTF-8 with content type text/xml.
                    var content = new StringContent(xmlRequest, Encoding.UTF8, "text/xml");
                    var response = await client.PostAsync(tallyUrl, content);
                    response.EnsureSuccessStatusCode();
                    string rawResponse = await response.Content.ReadAsStringAsync();

                    // Sanitize
                    string cleanedResponse = RemoveInvalidXmlChars(rawResponse);
                    // Every caller receives the sanitized text. Running RemoveInvalidXmlChars
                    // again on it, as several callers do, leaves it unchanged.
                    return cleanedResponse;
                }
            }
            catch (HttpRequestException)
            {
                // No inner exception is kept, so a refused connection and an HTTP error status
                // produce the same message.
                throw new Exception("Ensure Tally is open and the company is loaded.");
            }
            catch (TaskCanceledException taskEx)
            {
                throw new Exception("Request to Tally timed out. Details: " + taskEx.Message);
            }
        }

        /// <summary>
        /// Tests access by asking Tally for a Balance Sheet covering a single day, today. Tally's
        /// reply is then scanned for error markers.
        /// </summary>
        private async Task VerifyCompanyAccess(string companyName)
        {
            // Local date in the compact yyyyMMdd form, used as both the from and to date.
            string testDate = DateTime.Now.ToString("yyyyMMdd");
            var xmlRequest = $@"
            <ENVELOPE>
            <HEADER>
                <VERSION>1</VERSION>
                <TALLYREQUEST>Export</TALLYREQUEST>
                <TYPE>Data</TYPE>
                <ID>Balance Sheet</ID>
            </HEADER>
            <BODY>
                <DESC>
                    <STATICVARIABLES>
                        <SVCURRENTCOMPANY>{EscapeXml(companyName)}</SVCURRENTCOMPANY>
                        <SVEXPORTFORMAT>XML</SVEXPORTFORMAT>
                       <SVFROMDATE TYPE=""Date"">{testDate}</SVFROMDATE>
                        <SVTODATE TYPE=""Date"">{testDate}</SVTODATE>
                    </STATICVARIABLES>
                </DESC>
            </BODY>
        </ENVELOPE>";

            string response = await SendRequestToTally(xmlRequest);

            // An empty body is treated as Tally not running.
            if (string.IsNullOrEmpty(response))
                throw new Exception("No response from Tally. Ensure Tally is running on port 9000.");

            // Plain text search: the tag checks are case-sensitive, and the two phrases are
            // matched ignoring case. Any one hit is treated as the company being unavailable.
            if (response.Contains("<LINEERROR") || response.Contains("<ERROR") || response.IndexOf("company not found", StringComparison.OrdinalIgnoreCase) >= 0 || response.IndexOf("not loaded", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Takes the text of the first ERROR or LINEERROR element. Without Singleline the
                // "." does not cross line breaks, so a message spread over several lines does not
                // match and the default text is used.
                var errorMatch = Regex.Match(response, @"<(?:LINE)?ERROR[^>]*>(.*?)</(?:LINE)?ERROR>", RegexOptions.IgnoreCase);
                string errorMsg = errorMatch.Success ? errorMatch.Groups[1].Value.Trim() : "Company is not open in Tally.";
                // Turns entities such as &amp; in Tally's message back into plain characters
                // before they go into the exception text.
                errorMsg = WebUtility.HtmlDecode(errorMsg);
                throw new Exception($"Company '{companyName}' is not open in Tally. Details: {errorMsg}");
            }

            // A reply that has no error markers passes if it contains either an opening
            // BALANCESHEET or ENVELOPE tag.
            if (!response.Contains("<BALANCESHEET") && !response.Contains("<ENVELOPE"))
            {
                throw new Exception($"Unexpected response from Tally for company '{companyName}'. It may not be open.");
            }
        }

        /// <summary>
        /// The "Ledger Vouchers" report of one ledger for the request's year, as Tally sends it,
        /// with the ledger's opening and closing balances; Tally writes a debit balance as a
        /// negative number.
        /// </summary>
        public async Task<(string vouchers, decimal openingBalance, decimal closingBalance)> GetLedgerVouchers(TallyRequestModel _request, string ledgerName)
        {
            // Checks access first, then makes two requests: the Ledger Vouchers report, which is
            // returned as raw text, and a one-ledger Ledgers collection, which supplies the
            // balances.
            await VerifyCompanyAccess(_request.companyname);

            var xmlRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Data</TYPE>
        <ID>Ledger Vouchers</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                <SVEXPORTFORMAT>XML</SVEXPORTFORMAT>
                <SVFROMDATE TYPE=""Date"">{_request.yearstartdate}</SVFROMDATE>
                <SVTODATE TYPE=""Date"">{_request.yearenddate}</SVTODATE>
                <LEDGERNAME>{EscapeXml(ledgerName)}</LEDGERNAME>
            </STATICVARIABLES>
        </DESC>
    </BODY>
</ENVELOPE>";

            // Returned without parsing, so callers get Tally's XML as sent, minus the removed
            // characters.
            string vouchers = await SendRequestToTally(xmlRequest);

            // Same Ledgers collection as GetLedgerDetailsParse, but the formula filter matches the
            // ledger's own name instead of its parent group.
            var balanceRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Collection</TYPE>
        <ID>Ledgers</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
                <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                <SVFROMDATE TYPE=""Date"">{_request.yearstartdate}</SVFROMDATE>
                <SVTODATE TYPE=""Date"">{_request.yearenddate}</SVTODATE>
            </STATICVARIABLES>
            <TDL>
                <TDLMESSAGE>
                    <COLLECTION NAME=""Ledgers"">
                        <TYPE>Ledger</TYPE>
                        <NATIVEMETHOD>Name</NATIVEMETHOD>
                        <NATIVEMETHOD>Parent</NATIVEMETHOD>
                        <NATIVEMETHOD>ClosingBalance</NATIVEMETHOD>
                        <NATIVEMETHOD>OpeningBalance</NATIVEMETHOD>
                        <FILTERS>Ledgerfilter</FILTERS>
                    </COLLECTION>
                    <SYSTEM TYPE=""Formulae"" NAME=""Ledgerfilter"">$Name=""{EscapeXml(ledgerName)}""</SYSTEM>
                </TDLMESSAGE>
            </TDL>
        </DESC>
    </BODY>
</ENVELOPE>";

            // If Tally returns no LEDGER element, ledger is null. Both balances then go through
            // ParseRatioValue(null) and come back as 0.
            var ledger = XDocument.Parse(await SendRequestToTally(balanceRequest)).Descendants("LEDGER").FirstOrDefault();
            // ParseRatioValue strips Cr/Dr and commas but keeps a leading minus. For example,
            // "-1,500.00" becomes -1500, which is the debit sign the summary describes.
            return (vouchers,
                ParseRatioValue(ledger?.Descendants("OPENINGBALANCE").FirstOrDefault()?.Value?.Trim()),
                ParseRatioValue(ledger?.Descendants("CLOSINGBALANCE").FirstOrDefault()?.Value?.Trim()));
        }

        /// <summary>
        /// Year-scoped stock pull stored under STOCK_IN_HAND. It returns the sanitized XML, not the
        /// JSON it built.
        /// </summary>
        public async Task<string> GetStockSummary(TallyRequestModel _request)
        {
            var xmlRequest = $@"
            
    <ENVELOPE>
        <HEADER>
            <VERSION>1</VERSION>
            <TALLYREQUEST>Export</TALLYREQUEST>
            <TYPE>Data</TYPE>
            <ID>Stock Summary</ID>
        </HEADER>
        <BODY>
            <DESC>
                <STATICVARIABLES>
                    <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                    <SVEXPORTFORMAT>XML</SVEXPORTFORMAT>
                   <SVFROMDATE TYPE=""Date"">{_request.yearstartdate}</SVFROMDATE>
                    <SVTODATE TYPE=""Date"">{_request.yearenddate}</SVTODATE>
                </STATICVARIABLES>
            </DESC>
        </BODY>
    </ENVELOPE>";

            string responseData = await SendRequestToTally(xmlRequest);
            // An empty reply writes a blank console line, stores nothing and returns null.
            if (string.IsNullOrEmpty(responseData))
            {
                Console.WriteLine(responseData);
                return null;
            }

            responseData = RemoveInvalidXmlChars(responseData);

            var doc = XDocument.Parse(responseData);
            var result = new List<object>();

            // The Stock Summary reply is read as a flat list of the root's direct children. Each
            // item is a DSPACCNAME element followed immediately by its DSPSTKINFO.
            var elements = doc.Root.Elements().ToList();

            // Stopping one short of the end keeps elements[i + 1] in range. A DSPACCNAME without a
            // DSPSTKINFO right after it is skipped.
            for (int i = 0; i < elements.Count - 1; i++)
            {
                if (elements[i].Name == "DSPACCNAME" && elements[i + 1].Name == "DSPSTKINFO")
                {
                    var stockCl = elements[i + 1].Element("DSPSTKCL");
                    // Commas are removed before parsing with the invariant culture. A missing or
                    // unparsable rate leaves rate at 0.
                    decimal.TryParse(
    stockCl?.Element("DSPCLRATE")?.Value?.Replace(",", "").Trim(),
    NumberStyles.Any,
    CultureInfo.InvariantCulture,
    out decimal rate
);

                    // Closing amount, parsed the same way. A failed parse gives 0.
                    decimal.TryParse(
    stockCl?.Element("DSPCLAMTA")?.Value?.Replace(",", "").Trim(),
    NumberStyles.Any,
    CultureInfo.InvariantCulture,
    out decimal value
);

                    // Quantity stays as Tally's text, units included. The amount's sign is
                    // flipped, so a DSPCLAMTA of "-5,000.00" is stored as 5000.
                    result.Add(new
                    {
                        stkItemName = elements[i].Element("DSPDISPNAME")?.Value.Trim(),
                        stkquantity = stockCl?.Element("DSPCLQTY")?.Value.Trim(),
                        stkrate = rate,
                        stkvalue = value * -1
                    });
                }
            }


            // The anonymous property names already start in lower case, so the camel-case resolver
            // leaves them as written.
            string json = JsonConvert.SerializeObject(result, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });


            var lanberoApi = new LanberoApiService();

            // Stock is stored once per year, with tmonth "0" and parent key STOCK_IN_HAND.
            var ledgerDataModel = new LedgerData
            {
                tmonth = "0",
                ClientMasterId = _request.clientmasterid,
                FinancialYearId = _request.financialyearid,
                parentkey = "STOCK_IN_HAND",
                JsonDocument = json
            };


            await lanberoApi.CreateLedgerAsync(ledgerDataModel);
            return responseData;


        }

        /// <summary>
        /// A datedef of "Y" selects the year bounds. Any other value selects the month bounds and,
        /// below, stores the month number.
        /// </summary>
        public async Task<string> GetRatioAnalysis(TallyRequestModel _request, string datedef)
        {
            var startdate = datedef == "Y" ? _request.yearstartdate : _request.startdate;
            var enddate = datedef == "Y" ? _request.yearenddate : _request.enddate;

            var xmlRequest = $@"
    <ENVELOPE>
        <HEADER>
            <VERSION>1</VERSION>
            <TALLYREQUEST>Export</TALLYREQUEST>
            <TYPE>Data</TYPE>
            <ID>Ratio Analysis</ID>
        </HEADER>
        <BODY>
            <DESC>
                <STATICVARIABLES>
                    <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                    <SVEXPORTFORMAT>XML</SVEXPORTFORMAT>
                   <SVFROMDATE TYPE=""Date"">{startdate}</SVFROMDATE>
                    <SVTODATE TYPE=""Date"">{enddate}</SVTODATE>
                </STATICVARIABLES>
            </DESC>
        </BODY>
    </ENVELOPE>";

            string responseData = await SendRequestToTally(xmlRequest);
            if (string.IsNullOrEmpty(responseData)) return null;
            responseData = RemoveInvalidXmlChars(responseData);

            var doc = XDocument.Parse(responseData);
            var model = new TallyRatioViewModel();

            // All descendants are flattened in document order. A ratio is then any RATIONAME
            // element immediately followed by a RATIOVALUE element.
            var nodes = doc.Descendants().ToList();

            for (int i = 0; i < nodes.Count - 1; i++)
            {
                if (nodes[i].Name.LocalName == "RATIONAME" && nodes[i + 1].Name.LocalName == "RATIOVALUE")
                {
                    // Names are trimmed and lower-cased, then matched exactly against the cases
                    // below. A name that matches no case is ignored, and its model field keeps its
                    // default.
                    string name = nodes[i].Value.Trim().ToLower();
                    string value = nodes[i + 1].Value.Trim();

                    // Parsed once before the switch, so "Dr"/"Cr", commas, "%" and "days" are
                    // already gone from parsedValue. Only the nett profit case looks back at the
                    // raw text.
                    decimal parsedValue = ParseRatioValue(value);

                    switch (name)
                    {
                        case "working capital": model.workingcapital = parsedValue; break;
                        case "cash-in-hand": model.cashinhand = parsedValue; break;
                        case "bank accounts": model.bankaccounts = parsedValue; break;
                        case "bank od a/c": model.bankod = parsedValue; break;
                        case "sundry debtors": model.sundrydebtors = parsedValue; break;
                        // The "(due till today)" label carries no party type of its own. Two nodes
                        // back, past the previous RATIOVALUE, is the preceding RATIONAME, which
                        // decides between debtors and creditors. If that name contains neither
                        // word, the value is dropped.
                        case "(due till today)":
                            var prev = nodes[i - 2].Value.ToLower();
                            if (prev.Contains("debtors")) model.sundrydebtorsduetoday = parsedValue;
                            else if (prev.Contains("creditors")) model.sundrycreditorduetoday = parsedValue;
                            break;
                        case "sundry creditors": model.sundrycreditors = parsedValue; break;
                        case "sales accounts": model.salesaccounts = parsedValue; break;
                        case "purchase accounts": model.purchaseaccounts = parsedValue; break;
                        case "stock-in-hand": model.stockinhand = parsedValue; break;
                        case "nett profit":
                            // The ratio value still has its suffix here, so Dr marks a loss and
                            // the profit is stored as a negative. For example, "1,200.00 Dr" is
                            // stored as -1200 and "1,200.00 Cr" as 1200.
                            bool isDr = value.EndsWith("Dr", StringComparison.OrdinalIgnoreCase);

                            if (isDr)
                            {
                                model.nettprofit = -Math.Abs(parsedValue); // negative
                            }
                            else
                            {
                                model.nettprofit = parsedValue; // includes Cr or plain number
                            }
                            break;
                        // Stored as a positive magnitude whatever the sign Tally wrote, so
                        // "-350.00" and "350.00" both give 350.
                        case "nett loss": model.nettloss = Math.Abs(parsedValue); break;
                        case "wkg. capital turnover": model.workingcapitalturnover = parsedValue; break;
                        case "inventory turnover": model.inventoryturnover = parsedValue; break;
                        case "current ratio": model.currentratio = parsedValue; break;
                        case "quick ratio": model.quickratio = parsedValue; break;
                        case "debt/equity ratio": model.debttoequityratio = parsedValue; break;
                        case "gross profit %": model.grossprofitpercent = parsedValue; break;
                        // Percent ratios arrive with "%" already stripped, so "12.5 %" is stored
                        // as 12.5.
                        case "nett profit %":
                            model.netprofitpercent = parsedValue;

                            break;
                        case "operating cost %": model.operatingcostpercent = parsedValue; break;
                        // "days" is stripped by ParseRatioValue, so "45 days" is stored as 45.
                        case "recv. turnover in days": model.receivablesturnoverdays = parsedValue; break;
                        case "return on investment %":
                            model.returnoninvestmentpercent = parsedValue;

                            break;
                        case "return on wkg. capital %": model.returnonworkingcapitalpercent = parsedValue; break;
                    }
                }
            }

            // The identifiers are copied onto the model only after parsing, so the model sent to
            // CreateRatioAnalysisAsync always carries the request's client and year.
            var lanberoApi = new LanberoApiService();
            model.clientmasterid = _request.clientmasterid;
            // Month pulls keep the month number, and yearly pulls use "0", the same convention as
            // the ledger pulls.
            model.tmonth = datedef == "M" ? _request.tmonth : "0";
            model.financialyearid = _request.financialyearid;
            await lanberoApi.CreateRatioAnalysisAsync(model);

            return responseData;
        }

        /// <summary>
        /// Month-scoped Profit and Loss pull. It stores a JSON object that maps each lower-cased
        /// account name to its amount and returns that JSON.
        /// </summary>
        public async Task<string> GetProfitAndLossParse(TallyRequestModel _request)
        {
            var xmlRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Data</TYPE>
        <ID>Profit and Loss</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
              <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                    <SVEXPORTFORMAT>XML</SVEXPORTFORMAT>
                   <SVFROMDATE TYPE=""Date"">{_request.startdate}</SVFROMDATE>
                    <SVTODATE TYPE=""Date"">{_request.enddate}</SVTODATE>
                <SVEXPORTFORMAT>XML</SVEXPORTFORMAT>
                <SVREPORTNAME>Profit and Loss</SVREPORTNAME>
            </STATICVARIABLES>
        </DESC>
    </BODY>
</ENVELOPE>";

            string responseData = await SendRequestToTally(xmlRequest);
            if (string.IsNullOrEmpty(responseData)) return null;
            responseData = RemoveInvalidXmlChars(responseData);

            var doc = XDocument.Parse(responseData);

            var profitLossItems = new Dictionary<string, decimal>();

            // Each DSPACCNAME anywhere in the document is a candidate line. Its name comes from
            // the first DSPDISPNAME inside it.
            var accNameElems = doc.Descendants("DSPACCNAME").ToList();

            foreach (var accNameElem in accNameElems)
            {
                var dispNameElem = accNameElem.Descendants("DSPDISPNAME").FirstOrDefault();
                if (dispNameElem == null) continue;

                string dispName = dispNameElem.Value.Trim().ToLower();

                // Takes the first PLAMT sibling that comes after the name element, not only an
                // adjacent one. A line without a following PLAMT is skipped.
                var plAmtElem = accNameElem.ElementsAfterSelf("PLAMT").FirstOrDefault();
                if (plAmtElem == null) continue;

                // A PLAMT without a BSMAINAMT is skipped entirely, even when it holds a PLSUBAMT.
                var mainAmtElem = plAmtElem.Descendants("BSMAINAMT").FirstOrDefault();
                if (mainAmtElem == null) continue;

                string valueStr = mainAmtElem.Value.Trim();

                // A blank main amount falls back to PLSUBAMT. If that is missing or blank too, the
                // line is skipped rather than stored as 0.
                if (string.IsNullOrEmpty(valueStr))
                {
                    var subAmtElem = plAmtElem.Descendants("PLSUBAMT").FirstOrDefault();
                    if (subAmtElem != null)
                        valueStr = subAmtElem.Value.Trim();

                    if (string.IsNullOrEmpty(valueStr))
                        continue;
                }

                // For example, "12,400.00 Cr" becomes 12400. A leading minus from Tally is kept.
                decimal amount = ParseRatioValue(valueStr);

                // A name that appears twice keeps the amount of its last occurrence.
                profitLossItems[dispName] = amount;
            }


            // The keys are already lower-cased, so the camel-case resolver leaves them as they
            // are.
            string json = JsonConvert.SerializeObject(profitLossItems, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });


            // Stored even when no lines were found, in which case JsonDocument is "{}".
            var parsedModel = new ProfitLossData
            {
                tmonth = _request.tmonth,
                ClientMasterId = _request.clientmasterid,
                FinancialYearId = _request.financialyearid,
                JsonDocument = json,
            };

            var lanberoApi = new LanberoApiService();
            await lanberoApi.CreateProfitLossAsync(parsedModel);

            return json;
        }

        /// <summary>
        /// Month-scoped Balance Sheet pull. Unlike the Profit and Loss pull, it skips saving when
        /// nothing was parsed.
        /// </summary>
        public async Task<string> GetBalanceSheetParse(TallyRequestModel _request)
        {
            var xmlRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Data</TYPE>
        <ID>Balance Sheet</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
              <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                    <SVEXPORTFORMAT>XML</SVEXPORTFORMAT>
                   <SVFROMDATE TYPE=""Date"">{_request.startdate}</SVFROMDATE>
                    <SVTODATE TYPE=""Date"">{_request.enddate}</SVTODATE>
                <SVEXPORTFORMAT>XML</SVEXPORTFORMAT>
                <SVREPORTNAME>Balance Sheet</SVREPORTNAME>
            </STATICVARIABLES>
        </DESC>
    </BODY>
</ENVELOPE>";

            string responseData = await SendRequestToTally(xmlRequest);
            if (string.IsNullOrEmpty(responseData)) return null;


            // Two passes run here. RemoveInvalidXmlChars keeps valid surrogate pairs, but the
            // filter after it keeps only the listed ranges. Surrogate halves fall outside those
            // ranges, so characters beyond the BMP do not survive this method.
            responseData = RemoveInvalidXmlChars(responseData);

            // Remove invalid XML characters
            responseData = new string(responseData.Where(c =>
                c == 0x9 || // Tab
                c == 0xA || // Line feed
                c == 0xD || // Carriage return
                (c >= 0x20 && c <= 0xD7FF) ||
                (c >= 0xE000 && c <= 0xFFFD)
            ).ToArray());

            var doc = XDocument.Parse(responseData);
            var result = new Dictionary<string, decimal>();
            // Like the stock summary, the reply is read as a flat sequence of root children. Each
            // BSNAME is followed directly by its BSAMT.
            var elements = doc.Root.Elements().ToList();

            for (int i = 0; i < elements.Count - 1; i++)
            {
                if (elements[i].Name.LocalName == "BSNAME" && elements[i + 1].Name.LocalName == "BSAMT")
                {
                    // Get Display Name
                    var displayName = elements[i].Descendants("DSPDISPNAME").FirstOrDefault()?.Value?.Trim().ToLower();

                    // Get Main Amount or fallback
                    string valueStr = elements[i + 1].Element("BSMAINAMT")?.Value;
                    // A blank main amount falls back to BSSUBAMT.
                    if (string.IsNullOrWhiteSpace(valueStr))
                        valueStr = elements[i + 1].Element("BSSUBAMT")?.Value;

                    decimal value = 0m;
                    if (!string.IsNullOrWhiteSpace(valueStr))
                    {
                        // Parsed directly instead of through ParseRatioValue. With
                        // NumberStyles.Any and the invariant culture, "1,234.50" gives 1234.5 and
                        // "(500)" gives -500. A value with a Dr/Cr suffix fails and stays 0.
                        decimal.TryParse(valueStr, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
                    }

                    // Lines whose display name is missing or blank are dropped. Repeated names
                    // keep their last amount.
                    if (!string.IsNullOrWhiteSpace(displayName))
                    {
                        result[displayName] = value;
                    }
                }
            }

            // Default settings, so the lower-cased names are written as the keys unchanged.
            string json = JsonConvert.SerializeObject(result);

            var parsedModel = new BalanceSheetData
            {
                tmonth = _request.tmonth,
                ClientMasterId = _request.clientmasterid,
                FinancialYearId = _request.financialyearid,
                JsonDocument = json
            };

            var lanberoApi = new LanberoApiService();
            // Checked after the model is built. An empty result returns "{}" and nothing is
            // stored.
            if (IsEmptyJson(json))
            {
                Console.WriteLine($" JSON empty for {_request.companyname}");
                return json; // skip saving entirely
            }

            await lanberoApi.CreateNewBalancesheetAsync(parsedModel);

            return json;
        }

        /// <summary>
        /// Pulls the ledgers of one Tally group and stores them as {"data":[{ledgername,
        /// ledgerbalance}]}, largest balance first. parentkey is the stored key, and parentvalue is
        /// the group name Tally matches on.
        /// </summary>
        public async Task<string> GetLedgerDetailsParse(TallyRequestModel _request, string parentkey, string parentvalue, string datedef)
        {
            var startdate = datedef == "Y" ? _request.yearstartdate : _request.startdate;
            var enddate = datedef == "Y" ? _request.yearenddate : _request.enddate;
            // Filled by one of the two branches below. Each branch inserts parentvalue into the
            // envelope as given.
            string xmlRequest = "";
            // Debtors and creditors use CHILDOF with BELONGSTO, which pulls in ledgers from nested
            // sub-groups. The other groups match only ledgers whose direct parent is the group.
            if (parentkey == "SUNDRY_DEBTORS" || parentkey == "SUNDRY_CREDITORS")
            {
                // CHILDOF names the group, and BELONGSTO Yes widens the match to ledgers in its
                // sub-groups.
                xmlRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Collection</TYPE>
        <ID>Ledgers</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
                <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                <SVFROMDATE TYPE=""Date"">{startdate}</SVFROMDATE>
                <SVTODATE TYPE=""Date"">{enddate}</SVTODATE>
            </STATICVARIABLES>
            <TDL>
                <TDLMESSAGE>
                    <COLLECTION NAME=""Ledgers"">
                        <TYPE>Ledger</TYPE>
        <CHILDOF>{parentvalue}</CHILDOF>
   <BELONGSTO>Yes</BELONGSTO>
                        <NATIVEMETHOD>Name</NATIVEMETHOD>
                        <NATIVEMETHOD>Parent</NATIVEMETHOD>
                        <NATIVEMETHOD>ClosingBalance</NATIVEMETHOD>
                     <NATIVEMETHOD>OpeningBalance</NATIVEMETHOD>
    
                   
                    </COLLECTION>
               
                </TDLMESSAGE>
            </TDL>
        </DESC>
    </BODY>
</ENVELOPE>";
            }
            else
            {
                // The formula compares each ledger's Parent with the group name exactly, so only
                // direct members are returned.
                xmlRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Collection</TYPE>
        <ID>Ledgers</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
                <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                <SVFROMDATE TYPE=""Date"">{startdate}</SVFROMDATE>
                <SVTODATE TYPE=""Date"">{enddate}</SVTODATE>
            </STATICVARIABLES>
            <TDL>
                <TDLMESSAGE>
                    <COLLECTION NAME=""Ledgers"">
                        <TYPE>Ledger</TYPE>
                        <NATIVEMETHOD>Name</NATIVEMETHOD>
                        <NATIVEMETHOD>Parent</NATIVEMETHOD>
                        <NATIVEMETHOD>ClosingBalance</NATIVEMETHOD>
                     <NATIVEMETHOD>OpeningBalance</NATIVEMETHOD>
      
                        <FILTERS>Ledgerfilter</FILTERS>
                    </COLLECTION>
                    <SYSTEM TYPE=""Formulae"" NAME=""Ledgerfilter"">$Parent=""{parentvalue}""</SYSTEM>
                </TDLMESSAGE>
            </TDL>
        </DESC>
    </BODY>
</ENVELOPE>";
            }

            string responseData = await SendRequestToTally(xmlRequest);
            if (string.IsNullOrEmpty(responseData)) return null;

            // Clean invalid XML characters
            responseData = RemoveInvalidXmlChars(responseData);
            // The reply was already sanitized once in SendRequestToTally. The second pass above
            // changes nothing.
            var doc = XDocument.Parse(responseData);
            var result = new
            {
                data = doc.Descendants("LEDGER")
                .Select(ledgerElem =>
                {
                    // The ledger name comes from the NAME attribute. Entries without one are
                    // removed by the Where below.
                    string ledgerName = ledgerElem.Attribute("NAME")?.Value?.Trim();

                    var closingBalanceElem = ledgerElem.Descendants("CLOSINGBALANCE").FirstOrDefault();
                    string balanceStr = closingBalanceElem?.Value?.Trim();

                    // A missing CLOSINGBALANCE parses to 0, so the ledger is still listed, with
                    // balance 0.
                    decimal balance = ParseRatioValue(balanceStr);
                    // For these keys the sign is flipped, so Tally's negative debit figures come
                    // out positive. For example, a debtor's "-15,000.00" becomes 15000 and a
                    // credit balance of 800 becomes -800.
                    if (parentkey == "SUNDRY_DEBTORS" || parentkey == "SUNDRY_CREDITORS"
                        || parentkey == "BANK_ACCOUNTS" || parentkey == "CASH_IN_HAND" || parentkey == "LOANS_LIABILITY" || parentkey == "INDIRECT_EXPENSES" || parentkey == "DIRECT_EXPENSES")
                    {


                        balance = balance * -1;
                    }
                    // Bank and cash ledgers then lose their sign. Both 800 and -800 are stored as
                    // 800.
                    if (parentkey == "BANK_ACCOUNTS" || parentkey == "CASH_IN_HAND")
                    {
                        balance = Math.Abs(balance);
                    }
                    return new
                    {
                        ledgername = ledgerName,
                        ledgerbalance = balance
                    };
                })
                .Where(x => !string.IsNullOrEmpty(x.ledgername))
                .ToList()
            };

            // Descending by balance puts the largest figure first. OrderByDescending is stable, so
            // ties keep Tally's order.
            var sortedData = result.data.OrderByDescending(x => x.ledgerbalance).ToList();

            var sortedResult = new
            {
                data = sortedData
            };
            string json = JsonConvert.SerializeObject(sortedResult, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });



            // Month pulls store the month number, and yearly ones store "0", matching
            // GetRatioAnalysis.
            var ledgerDataModel = new LedgerData
            {
                tmonth = datedef == "M" ? _request.tmonth : "0",
                ClientMasterId = _request.clientmasterid,
                FinancialYearId = _request.financialyearid,
                parentkey = parentkey,
                JsonDocument = json
            };

            var lanberoApi = new LanberoApiService();
            await lanberoApi.CreateLedgerAsync(ledgerDataModel);

            return json;
        }

        /// <summary>
        /// Year-scoped Cash Flow pull. TallyService.ConvertXmlToJson turns the whole reply into the
        /// stored JSON, and the raw XML is returned.
        /// </summary>
        public async Task<string> GetCashFlow(TallyRequestModel _request)
    {
        var xmlRequest = $@"
    <ENVELOPE>
        <HEADER>
            <VERSION>1</VERSION>
            <TALLYREQUEST>Export</TALLYREQUEST>
            <TYPE>Data</TYPE>
            <ID>Cash Flow</ID>
        </HEADER>
        <BODY>
            <DESC>
                <STATICVARIABLES>
                    <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                    <SVEXPORTFORMAT>XML</SVEXPORTFORMAT>
                    <SVFROMDATE TYPE=""Date"">{_request.yearstartdate}</SVFROMDATE>
                    <SVTODATE TYPE=""Date"">{_request.yearenddate}</SVTODATE>
                </STATICVARIABLES>
            </DESC>
        </BODY>
    </ENVELOPE>";

        string responseData = await SendRequestToTally(xmlRequest);
        // An empty reply stores nothing and returns null.
        if (string.IsNullOrEmpty(responseData)) return null;

        var _service = new TallyService();
        string data = _service.ConvertXmlToJson(responseData);


        // Stored once per year under CASH_FLOW with tmonth "0".
        var ledgerDataModel = new LedgerData
        {
            tmonth = "0",
            ClientMasterId = _request.clientmasterid,
            FinancialYearId = _request.financialyearid,
            parentkey = "CASH_FLOW",
            JsonDocument = data
        };

        var lanberoApi = new LanberoApiService();
        await lanberoApi.CreateLedgerAsync(ledgerDataModel);

        return responseData;
    }

    /// <summary>
    /// Month-scoped pull of vouchers whose type name is "Sales". The FETCH list asks for header
    /// fields plus every ledger and inventory entry line.
    /// </summary>
    public async Task<string> GetSalesAccount(TallyRequestModel _request)
    {
        var xmlRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Collection</TYPE>
        <ID>Sales Voucher Collection</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
                <SVFROMDATE TYPE=""Date"">{_request.startdate}</SVFROMDATE>
                <SVTODATE TYPE=""Date"">{_request.enddate}</SVTODATE>
            </STATICVARIABLES>
            <TDL>
                <TDLMESSAGE>
                    <COLLECTION NAME=""Sales Voucher Collection"">
                        <TYPE>Voucher</TYPE>
                        <FILTERS>SalesVoucherFilter</FILTERS>
                        <FETCH>DATE,GUID,MASTERID,VOUCHERNUMBER,VOUCHERTYPENAME,PARTYLEDGERNAME,NARRATION,REFERENCE,ALLLEDGERENTRIES.LIST.*,INVENTORYENTRIES.LIST.*</FETCH>
                    </COLLECTION>
                    <SYSTEM TYPE=""Formulae"" NAME=""SalesVoucherFilter"">$VoucherTypeName = ""Sales""</SYSTEM>
                </TDLMESSAGE>
            </TDL>
        </DESC>
    </BODY>
</ENVELOPE>";

        string responseData = await SendRequestToTally(xmlRequest);
        if (string.IsNullOrEmpty(responseData)) return null;

        var _service = new TallyService();
        // TallyService.ParseSalesVouchers builds the stored JSON from the raw reply. This method
        // returns the XML, not that JSON.
        string data = _service.ParseSalesVouchers(responseData);


        // Stored per month under SALES_ACCOUNTS.
        var ledgerDataModel = new LedgerData
        {
            tmonth = _request.tmonth,
            ClientMasterId = _request.clientmasterid,
            FinancialYearId = _request.financialyearid,
            parentkey = "SALES_ACCOUNTS",
            JsonDocument = data
        };

        var lanberoApi = new LanberoApiService();
        await lanberoApi.CreateLedgerAsync(ledgerDataModel);


        return responseData;


    }


    /// <summary>
    /// Year-scoped pull of ledgers whose Parent is Sundry Debtors or Sundry Creditors, along with
    /// their contact fields. The reply goes to TallyService.ParsePartyContacts.
    /// </summary>
    public async Task<string> GetPartyContacts(TallyRequestModel _request)
    {
            var xmlRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Collection</TYPE>
        <ID>LedgersWithContacts</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
                <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                <SVFROMDATE TYPE=""Date"">{_request.yearstartdate}</SVFROMDATE>
                <SVTODATE TYPE=""Date"">{_request.yearenddate}</SVTODATE>
            </STATICVARIABLES>
            <TDL>
                <TDLMESSAGE>
                    <COLLECTION NAME=""LedgersWithContacts"">
                        <TYPE>Ledger</TYPE>
                        <NATIVEMETHOD>Name</NATIVEMETHOD>
                        <NATIVEMETHOD>Parent</NATIVEMETHOD>
                        <NATIVEMETHOD>ContactName</NATIVEMETHOD>
                        
                        <NATIVEMETHOD>CONTACTDETAILS.PHONENUMBER</NATIVEMETHOD>
                        
                        <NATIVEMETHOD>MobileNumber</NATIVEMETHOD>
                        <NATIVEMETHOD>TelephoneNumber</NATIVEMETHOD>
                        <NATIVEMETHOD>Email</NATIVEMETHOD>
                        <FILTER>ContactLedgerFilter</FILTER>
                    </COLLECTION>
                    <SYSTEM TYPE=""Formulae"" NAME=""ContactLedgerFilter"">
                        $Parent = ""Sundry Debtors"" OR $Parent = ""Sundry Creditors""
                    </SYSTEM>
                </TDLMESSAGE>
            </TDL>
        </DESC>
    </BODY>
</ENVELOPE>";

        string responseData = await SendRequestToTally(xmlRequest);
        if (string.IsNullOrEmpty(responseData)) return null;


        var _service = new TallyService();
        string data = _service.ParsePartyContacts(responseData);


        // Stored once per year under PARTY_CONTACTS with tmonth "0".
        var ledgerDataModel = new LedgerData
        {
            tmonth = "0",
            ClientMasterId = _request.clientmasterid,
            FinancialYearId = _request.financialyearid,
            parentkey = "PARTY_CONTACTS",
            JsonDocument = data
        };

        var lanberoApi = new LanberoApiService();
        await lanberoApi.CreateLedgerAsync(ledgerDataModel);


        return responseData;

    }

    /// <summary>
    /// Month-scoped pull of vouchers whose type name is "Receipt". It reuses the sales collection's
    /// name and formula name, and fetches ledger entries but not inventory entries.
    /// </summary>
    public async Task<string> GetReceiptsAccount(TallyRequestModel _request)
    {
        var xmlRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Collection</TYPE>
        <ID>Sales Voucher Collection</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVCURRENTCOMPANY>{EscapeXml(_request.companyname)}</SVCURRENTCOMPANY>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
                <SVFROMDATE TYPE=""Date"">{_request.startdate}</SVFROMDATE>
                <SVTODATE TYPE=""Date"">{_request.enddate}</SVTODATE>
            </STATICVARIABLES>
            <TDL>
                <TDLMESSAGE>
                    <COLLECTION NAME=""Sales Voucher Collection"">
                        <TYPE>Voucher</TYPE>
                        <FILTERS>SalesVoucherFilter</FILTERS>
                        <FETCH>DATE,GUID,MASTERID,VOUCHERNUMBER,VOUCHERTYPENAME,PARTYLEDGERNAME,NARRATION,REFERENCE,ALLLEDGERENTRIES.LIST</FETCH>
                    </COLLECTION>
                    <SYSTEM TYPE=""Formulae"" NAME=""SalesVoucherFilter"">$VoucherTypeName = ""Receipt""</SYSTEM>


                </TDLMESSAGE>
            </TDL>
        </DESC>
    </BODY>
</ENVELOPE>";

        string responseData = await SendRequestToTally(xmlRequest);
        if (string.IsNullOrEmpty(responseData)) return null;

        var _service = new TallyService();
        // The stored JSON is built by TallyService.ParsePurchaseVouchers from the raw reply.
        string data = _service.ParsePurchaseVouchers(responseData);


        // Stored per month under RECEIPTS.
        var ledgerDataModel = new LedgerData
        {
            tmonth = _request.tmonth,
            ClientMasterId = _request.clientmasterid,
            FinancialYearId = _request.financialyearid,
            parentkey = "RECEIPTS",
            JsonDocument = data
        };

        var lanberoApi = new LanberoApiService();
        await lanberoApi.CreateLedgerAsync(ledgerDataModel);


        return responseData;


    }

    /// <summary>
    /// Year-scoped list of ledgers whose direct Parent is Investments, built and sorted like
    /// GetLedgerDetailsParse.
    /// </summary>
    public async Task<string> GetInvestmentDetailsParse(TallyRequestModel request)
    {
        var startdate = request.yearstartdate;
        var enddate = request.yearenddate;

        var xmlRequest = $@"
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Collection</TYPE>
        <ID>Ledgers</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
                <SVCURRENTCOMPANY>{EscapeXml(request.companyname)}</SVCURRENTCOMPANY>
                <SVFROMDATE TYPE=""Date"">{startdate}</SVFROMDATE>
                <SVTODATE TYPE=""Date"">{enddate}</SVTODATE>
            </STATICVARIABLES>
            <TDL>
                <TDLMESSAGE>
                    <COLLECTION NAME=""Ledgers"">
                        <TYPE>Ledger</TYPE>
                        <NATIVEMETHOD>Name</NATIVEMETHOD>
                        <NATIVEMETHOD>Parent</NATIVEMETHOD>
                        <NATIVEMETHOD>ClosingBalance</NATIVEMETHOD>
                        <NATIVEMETHOD>OpeningBalance</NATIVEMETHOD>
                        <FILTERS>Ledgerfilter</FILTERS>
                    </COLLECTION>
                    <SYSTEM TYPE=""Formulae"" NAME=""Ledgerfilter"">$Parent=""Investments""</SYSTEM>
                </TDLMESSAGE>
            </TDL>
        </DESC>
    </BODY>
</ENVELOPE>";

        string responseData = await SendRequestToTally(xmlRequest);
        if (string.IsNullOrEmpty(responseData)) return null;

        // Clean invalid XML characters
        responseData = RemoveInvalidXmlChars(responseData);
        var doc = XDocument.Parse(responseData);
        var result = new
        {
            data = doc.Descendants("LEDGER")
                .Select(ledgerElem =>
                {
                    // Ledgers without a NAME attribute are dropped by the Where below.
                    string ledgerName = ledgerElem.Attribute("NAME")?.Value?.Trim();

                    var closingBalanceElem = ledgerElem.Descendants("CLOSINGBALANCE").FirstOrDefault();
                    string balanceStr = closingBalanceElem?.Value?.Trim();

                    // A missing closing balance becomes 0.
                    decimal balance = ParseRatioValue(balanceStr);
                   
                    
                        // Every investment balance is sign-flipped, with no absolute value
                        // applied. A Tally figure of "-2,500.00" is stored as 2500, and a positive
                        // one becomes negative.
                        balance = balance * -1;
                    
                    
                    return new
                    {
                        ledgername = ledgerName,
                        ledgerbalance = balance
                    };
                })
                .Where(x => !string.IsNullOrEmpty(x.ledgername))
                .ToList()
        };

        // Largest flipped balance first.
        var sortedData = result.data.OrderByDescending(x => x.ledgerbalance).ToList();

        var sortedResult = new
        {
            data = sortedData
        };
        string json = JsonConvert.SerializeObject(sortedResult, new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        });

        // Stored once per year under INVESTMENTS_DETAILS with tmonth "0".
        var ledgerDataModel = new LedgerData
        {
            tmonth = "0",
            ClientMasterId = request.clientmasterid,
            FinancialYearId = request.financialyearid,
            parentkey = "INVESTMENTS_DETAILS",
            JsonDocument = json
        };

        var lanberoApi = new LanberoApiService();

        await lanberoApi.CreateLedgerAsync(ledgerDataModel);


        return json;
    }


    /// <summary>
    /// Turns Tally's display text into a decimal. Blank or unparsable input gives 0 instead of an
    /// exception, so a missing field reads as zero.
    /// </summary>
    private static decimal ParseRatioValue(string value)
        {
            // Null, empty or whitespace-only text is read as 0.
            if (string.IsNullOrWhiteSpace(value)) return 0;

            try
            {
                // Remove unwanted characters
                value = value.Replace(",", "").Replace("%", "").Replace("days", "").Trim();

                // Handle number:number patterns like "3896550.24:1"
                if (value.Contains(":"))
                {
                    // For ratio text the part before the first colon is kept. For example,
                    // "3896550.24:1" gives 3896550.24, and an unparsable left part gives 0.
                    var parts = value.Split(':');
                    if (parts.Length > 0 && decimal.TryParse(parts[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal left))
                        return left;

                    return 0;
                }

                // Case-sensitive removal of Cr/Dr anywhere in the text. "1,200.00 Dr" has already
                // lost its comma and becomes 1200, so the debit or credit side is lost here.
                value = value.Replace("Cr", "").Replace("Dr", "").Trim();

                // NumberStyles.Any with the invariant culture keeps a leading minus and reads
                // parentheses as negative, so "(450)" gives -450. Text that is still non-numeric
                // gives 0.
                if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result))
                {


                    return result;
                }

                return 0;
            }
            catch
            {
                // Any exception during the clean-up is also read as 0.
                return 0;
            }
        }
    }
}
