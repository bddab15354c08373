/*
 * Parses a hand-written voucher envelope with LedgerVoucherParser and writes the rows to a PDF. It
 * needs no fixture processes, since nothing here calls out.
 */
using System;
using System.IO;
using QuestPDF.Infrastructure;
using Welnovel.Services;
using Xunit;

namespace Welnovel.Tests
{
    public class LedgerPdfTests
    {
        /// <summary>
        /// Holds two vouchers: a sale with a negative debit amount, and a receipt whose account
        /// reads "(as per details)", with its split into two accounts given in the explanation
        /// tags.
        /// </summary>
        private const string Vouchers = @"<ENVELOPE>
  <DSPVCHDATE>1-Apr-2026</DSPVCHDATE>
  <DSPVCHLEDACCOUNT>Sales</DSPVCHLEDACCOUNT>
  <DSPVCHTYPE>Sales</DSPVCHTYPE>
  <DSPVCHDRAMT>-1180.00</DSPVCHDRAMT>
  <DSPVCHCRAMT></DSPVCHCRAMT>
  <DSPVCHDATE>5-Apr-2026</DSPVCHDATE>
  <DSPVCHLEDACCOUNT>(as per details)</DSPVCHLEDACCOUNT>
  <DSPVCHTYPE>Receipt</DSPVCHTYPE>
  <DSPVCHDRAMT></DSPVCHDRAMT>
  <DSPVCHCRAMT>1000.00</DSPVCHCRAMT>
  <DSPVCHEXPLACCOUNT>Cash</DSPVCHEXPLACCOUNT>
  <DSPVCHEXPLVALUE><DSPVCHEXPLDRAMTEXCELEXPORT></DSPVCHEXPLDRAMTEXCELEXPORT><DSPVCHEXPLCRAMTEXCELEXPORT>-600.00</DSPVCHEXPLCRAMTEXCELEXPORT></DSPVCHEXPLVALUE>
  <DSPVCHEXPLACCOUNT>Bank</DSPVCHEXPLACCOUNT>
  <DSPVCHEXPLVALUE><DSPVCHEXPLDRAMTEXCELEXPORT></DSPVCHEXPLDRAMTEXCELEXPORT><DSPVCHEXPLCRAMTEXCELEXPORT>-400.00</DSPVCHEXPLCRAMTEXCELEXPORT></DSPVCHEXPLVALUE>
</ENVELOPE>";

        [Fact]
        public void ParsesDetailRowsAndWritesPdf()
        {
            var lines = LedgerVoucherParser.Parse(Vouchers);

            // The receipt becomes one row per detail account, so two vouchers give three lines.
            Assert.Equal(3, lines.Count);
            // The debit of -1180.00 is stored as its magnitude, 1180.
            Assert.Equal(("Sales", 1180m, 0m), (lines[0].Particulars, lines[0].Debit, lines[0].Credit));
            Assert.Equal(new DateTime(2026, 4, 5), lines[1].Date);
            Assert.Equal("Receipt", lines[1].VchType);
            Assert.Equal(("Cash", 0m, 600m), (lines[1].Particulars, lines[1].Debit, lines[1].Credit));
            // Only the first detail row keeps the voucher's date and type.
            Assert.Null(lines[2].Date);
            Assert.Null(lines[2].VchType);
            Assert.Equal(("Bank", 0m, 400m), (lines[2].Particulars, lines[2].Debit, lines[2].Credit));

            QuestPDF.Settings.License = LicenseType.Professional;
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                LedgerPdfBuilder.Generate("Demo Traders", "", "", "Customer A", new DateTime(2026, 4, 1), new DateTime(2027, 3, 31),
                    -500m, lines, 680m, path);
                var bytes = File.ReadAllBytes(path);
                // Every PDF starts with the ASCII signature %PDF.
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
