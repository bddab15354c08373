/*
 * Runs a full-year client sync from the Tally server process into the back office and checks what
 * was posted, reading the back office's console log through the shared fixture. A sync posts one
 * balance sheet per month, ratios per month plus one with tmonth 0 for the year, and ledger groups
 * per month and per year. That log covers every test in the collection, so the empty-sheet test
 * marks its request with an unused financial-year id.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Welnovel.Models;
using Xunit;

namespace Welnovel.Tests
{
    [Collection("Stand-ins")]
    public class SyncTests
    {
        /// <summary>
        /// The year the sync reads; its id comes back as FinancialYearId on the uploads.
        /// </summary>
        private static readonly FinancialYearModel Year2025 = new FinancialYearModel
        {
            financialyearid = 1,
            yearname = "2025-26",
            startdate = new DateTime(2025, 4, 1),
            enddate = new DateTime(2026, 3, 31)
        };

        private readonly StandIns _standIns;

        public SyncTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public async Task SyncUploadsEachMonthAndTheYearlyReportsOnce()
        {
            await new TallyProgram().ProcessClientData(1, "Demo Traders", Year2025);

            var balanceSheets = _standIns.Requests("/api/Job/CreateNewBalancesheet", atLeast: 12);
            // Months can arrive in any order, so they are sorted numerically before being compared
            // with 1 to 12.
            Assert.Equal(Enumerable.Range(1, 12).Select(m => m.ToString()), balanceSheets.Select(b => (string)b["tmonth"]).OrderBy(int.Parse));
            var april = balanceSheets.Single(b => (string)b["tmonth"] == "4");
            Assert.Equal(1, (long)april["ClientMasterId"]);
            Assert.Equal(1, (long)april["FinancialYearId"]);
            // This is compared as text, so the key order, the lower-case group names and the
            // two-decimal amounts must all match exactly.
            Assert.Equal(@"{""capital account"":-500000.00,""current liabilities"":-40000.00,""fixed assets"":320000.00,""current assets"":220000.00}",
                (string)april["JsonDocument"]);

            var ratios = _standIns.Requests("/api/Job/CreateRatioAnalysis", atLeast: 13);
            // Exactly 13 are expected: twelve months plus the yearly record, so a repeated post
            // fails here.
            Assert.Equal(13, ratios.Count);
            var yearRatios = Assert.Single(ratios, r => (string)r["tmonth"] == "0");
            Assert.Equal(-12500m, (decimal)yearRatios["nettprofit"]);
            Assert.Equal(3896550.24m, (decimal)yearRatios["currentratio"]);
            Assert.Equal(180000m, (decimal)yearRatios["workingcapital"]);
            Assert.Equal(45000m, (decimal)yearRatios["sundrydebtorsduetoday"]);
            Assert.Equal(30000m, (decimal)yearRatios["sundrycreditorduetoday"]);
            Assert.Equal(42m, (decimal)yearRatios["receivablesturnoverdays"]);

            var ledgers = _standIns.Requests("/api/Job/CreateNewLedger", atLeast: 62);
            // Assert.Single requires each group and month pair to be posted once.
            string Raw(string parentkey, string tmonth) =>
                (string)Assert.Single(ledgers, l => (string)l["parentkey"] == parentkey && (string)l["tmonth"] == tmonth)["JsonDocument"];
            JToken Document(string parentkey, string tmonth) => JToken.Parse(Raw(parentkey, tmonth));

            Assert.Equal(@"{""data"":[{""ledgername"":""Sharma Stores"",""ledgerbalance"":18040.00},{""ledgername"":""Gupta Traders"",""ledgerbalance"":15000.00}]}",
                Raw("SUNDRY_DEBTORS", "0"));
            Assert.Equal(12, ledgers.Count(l => (string)l["parentkey"] == "INDIRECT_EXPENSES" && (string)l["tmonth"] != "0"));
            Assert.Equal(60000m, (decimal)Document("INDIRECT_EXPENSES", "0")["data"][0]["ledgerbalance"]);
            Assert.Equal(8000m, (decimal)Document("DIRECT_EXPENSES", "4")["data"][0]["ledgerbalance"]);

            var sale = Document("SALES_ACCOUNTS", "4")[0];
            Assert.Equal("Sharma Stores", (string)sale["partyledgername"]);
            Assert.Equal(11800m, (decimal)sale["totalamount"]);
            Assert.Equal(1800m, (decimal)sale["taxamount"]);

            Assert.Equal(2, Document("CASH_FLOW", "0")["data"].Count());
            Assert.Equal(25000m, (decimal)Document("STOCK_IN_HAND", "0")[0]["stkvalue"]);
            Assert.Equal(62, ledgers.Count);
        }

        [Fact]
        public async Task SyncOfACompanyNotLoadedStopsWithTallysMessage()
        {
            var ex = await Assert.ThrowsAsync<Exception>(() => new TallyProgram().ProcessClientData(1, "Unknown Books", Year2025));
            // The whole message is fixed: the sync's own sentence followed by the detail the
            // server returned.
            Assert.Equal("Company 'Unknown Books' is not open in Tally. Details: Company Unknown Books is not loaded.", ex.Message);
        }

        [Fact]
        public async Task EmptyBalanceSheetIsNotUploaded()
        {
            string folder = Path.Combine(_standIns.TallyDataFolder, "Empty Books");
            Directory.CreateDirectory(folder);
            try
            {
                var request = new TallyRequestModel { companyname = "Empty Books", clientmasterid = 1, tmonth = "5", financialyearid = 99 };
                // For an empty company folder, the parse gives an empty object, and that result is
                // not posted.
                Assert.Equal("{}", await new TallyProgram().GetBalanceSheetParse(request));
                // With atLeast set to 0, the call returns at once without waiting. Id 99 tells
                // this request apart from the full sync's posts.
                Assert.DoesNotContain(_standIns.Requests("/api/Job/CreateNewBalancesheet", atLeast: 0), b => (long)b["FinancialYearId"] == 99);
            }
            finally
            {
                // Delete is not recursive, so the folder must still be empty.
                Directory.Delete(folder);
            }
        }
    }
}
