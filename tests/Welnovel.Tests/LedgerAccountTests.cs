/*
 * Fetches one party's ledger for a year from the Tally server process run by the shared fixture.
 * It parses the voucher XML into rows, checks that the balances agree and renders the rows to a
 * PDF. A second test checks the error raised for a company that Tally has not loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuestPDF.Infrastructure;
using Welnovel.Models;
using Welnovel.Services;
using Xunit;

namespace Welnovel.Tests
{
    [Collection("Stand-ins")]
    public class LedgerAccountTests
    {
        /// <summary>
        /// The fixture argument is unused. It only ties the class to the collection whose processes
        /// these calls need.
        /// </summary>
        public LedgerAccountTests(StandIns standIns) { }

        [Fact]
        public async Task LedgerFromTallyPrintsToPdf()
        {
            var request = new TallyRequestModel { companyname = "Demo Traders", yearstartdate = "01-Apr-2026", yearenddate = "31-Mar-2027" };
            var ledger = await new TallyProgram().GetLedgerVouchers(request, "Sharma Stores");

            // Negative means debit. An opening debit of 20000 plus the debits, less the credits,
            // gives 18040, so the credits exceed the debits by 1960.
            Assert.Equal(-20000m, ledger.openingBalance);
            Assert.Equal(-18040m, ledger.closingBalance);

            var lines = LedgerVoucherParser.Parse(ledger.vouchers);
            Assert.Equal(new[] { "Sales", "State Bank", "Cash", "Sales", "Sales Returns", "State Bank" }, lines.Select(l => l.Particulars));
            Assert.Equal(new DateTime(2026, 4, 20), lines[1].Date);
            Assert.Equal("Receipt", lines[1].VchType);
            // The third row is a detail line of the voucher above it, so it has no date or voucher
            // type.
            Assert.Equal((null, null, 0m, 5000m), (lines[2].Date, lines[2].VchType, lines[2].Debit, lines[2].Credit));
            // The opening debit plus the debits, less the credits, is the closing debit.
            Assert.Equal(-ledger.closingBalance, -ledger.openingBalance + lines.Sum(l => l.Debit) - lines.Sum(l => l.Credit));

            // QuestPDF will not generate a document until a license type is set.
            QuestPDF.Settings.License = LicenseType.Professional;
            // A GUID file name keeps concurrent runs apart, and the finally block removes the file
            // even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                LedgerPdfBuilder.Generate("Demo Traders", "", "", "Sharma Stores", new DateTime(2026, 4, 1), new DateTime(2027, 3, 31),
                    ledger.openingBalance, lines, ledger.closingBalance, path);
                Assert.StartsWith("%PDF", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task LedgerOfACompanyNotLoadedStopsWithTallysMessage()
        {
            var request = new TallyRequestModel { companyname = "Unknown Books", yearstartdate = "01-Apr-2026", yearenddate = "31-Mar-2027" };
            var ex = await Assert.ThrowsAsync<Exception>(() => new TallyProgram().GetLedgerVouchers(request, "Sharma Stores"));
            // StartsWith is used because the message goes on with details from Tally.
            Assert.StartsWith("Company 'Unknown Books' is not open in Tally.", ex.Message);
        }
    }
}
