/*
 * Renders a ledger account as a single-table A4 PDF with QuestPDF and writes it to outputPath.
 * LedgerLine holds one voucher row. Generate first totals the voucher amounts plus the opening
 * balance on each side, then lays out the header, opening row, voucher rows, totals, closing
 * balance and a grand total. A negative opening balance counts as debit, and the side with the
 * larger total decides where the closing balance is printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Welnovel.Services
{
    public class LedgerLine
    {
        public DateTime? Date { get; set; }
        public string VchType { get; set; }
        public string Particulars { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
    }

    public static class LedgerPdfBuilder
    {
        public static void Generate(
            string companyName, string address1, string address2,
            string ledgerName, DateTime fromDate, DateTime toDate,
            decimal openingBalance, List<LedgerLine> voucherLines,
            decimal closingBalance, string outputPath)
        {
            // Normal side of the opening balance
            bool openingIsDebit = openingBalance < 0;
            // Example: opening -500, lines with debits 200 and credits 300: openingIsDebit is
            // true, totalDebit = 200 + 500 = 700, totalCredit = 300 + 0 = 300.
            decimal totalDebit = voucherLines.Sum(l => l.Debit) + (openingIsDebit ? Math.Abs(openingBalance) : 0);
            // A zero or positive opening adds to credits; a null voucherLines throws here, before
            // any PDF is created.
            decimal totalCredit = voucherLines.Sum(l => l.Credit) + (!openingIsDebit ? openingBalance : 0);

            // With the example, 700 > 300, so the closing balance goes on the credit side as "By
            // Closing Balance" and both grand totals show 700; closingBalance itself is passed in,
            // not derived from these totals.
            bool closingInCredit = totalDebit > totalCredit;
            decimal grandTotal = Math.Max(totalDebit, totalCredit);

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(30);
                    page.DefaultTextStyle(x => x.FontSize(9));

                    page.Header().Column(col =>
                    {
                        col.Item().AlignCenter().Text(companyName).FontSize(12).Bold();
                        col.Item().AlignCenter().Text(address1);
                        col.Item().AlignCenter().Text(address2);
                        col.Item().PaddingTop(5).AlignCenter().Text("Ledger Account").Bold();
                        col.Item().AlignCenter().Text(ledgerName);
                        col.Item().AlignCenter().Text($"{fromDate:d-MMM-yy} to {toDate:d-MMM-yy}");
                    });

                    page.Content().Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            c.RelativeColumn(1.2f); // Date
                            c.RelativeColumn(3f);   // Particulars
                            c.RelativeColumn(1.3f); // Vch Type
                            c.RelativeColumn(1.3f); // Debit
                            c.RelativeColumn(1.3f); // Credit
                        });

                        // Header
                        table.Header(h =>
                        {
                            h.Cell().Text("Date").Bold();
                            h.Cell().Text("Particulars").Bold();
                            h.Cell().Text("Vch Type").Bold();
                            h.Cell().AlignRight().Text("Debit").Bold();
                            h.Cell().AlignRight().Text("Credit").Bold();
                        });

                        // Opening balance: "To" or "By" determined by normal side
                        table.Cell().Text(fromDate.ToString("d-MMM-yy"));
                        table.Cell().Text(openingIsDebit ? "To Opening Balance" : "By Opening Balance");
                        table.Cell().Text("");
                        // Math.Abs drops the sign, so an opening of -500 shows 500.00 under Debit;
                        // N2 formats with the current culture, two decimals and group separators.
                        table.Cell().AlignRight().Text(openingIsDebit ? Math.Abs(openingBalance).ToString("N2") : "");
                        table.Cell().AlignRight().Text(!openingIsDebit ? openingBalance.ToString("N2") : "");

                        // Voucher lines
                        foreach (var line in voucherLines)
                        {
                            // A line with Debit 0 falls to the credit side, so one with both
                            // amounts zero prints 0.00 under Credit, and one with both positive
                            // shows only its debit.
                            bool isDebit = line.Debit > 0;
                            table.Cell().Text(line.Date?.ToString("d-MMM-yy") ?? "");
                            // A null Particulars concatenates as empty, leaving just "To " or "By
                            // ".
                            table.Cell().Text((isDebit ? "To " : "By ") + line.Particulars);
                            table.Cell().Text(line.VchType ?? "");
                            table.Cell().AlignRight().Text(isDebit ? line.Debit.ToString("N2") : "");
                            table.Cell().AlignRight().Text(!isDebit ? line.Credit.ToString("N2") : "");
                        }

                        // Total row
                        table.Cell().ColumnSpan(3).Text("");
                        // These are the totals before the closing balance, so the two columns can
                        // differ; the closing row below fills the gap.
                        table.Cell().AlignRight().BorderTop(1).Text(totalDebit.ToString("N2"));
                        table.Cell().AlignRight().BorderTop(1).Text(totalCredit.ToString("N2"));

                        // Closing balance line (placed after total as the book does)
                        table.Cell().Text(""); // Date
                        table.Cell().Text(closingInCredit ? "By Closing Balance" : "To Closing Balance");
                        table.Cell().Text(""); // Vch Type
                        // closingBalance is printed as an absolute value on the side opposite the
                        // larger total, whatever its own sign.
                        table.Cell().AlignRight().Text(!closingInCredit ? Math.Abs(closingBalance).ToString("N2") : "");
                        table.Cell().AlignRight().Text(closingInCredit ? Math.Abs(closingBalance).ToString("N2") : "");

                        // Grand total row (double‑underlined)
                        table.Cell().ColumnSpan(3).Text("");
                        // The larger total is repeated in both columns, so it matches the rows
                        // above only when closingBalance equals the difference of the two totals.
                        table.Cell().AlignRight().BorderTop(1).BorderBottom(1).Text(grandTotal.ToString("N2")).Bold();
                        table.Cell().AlignRight().BorderTop(1).BorderBottom(1).Text(grandTotal.ToString("N2")).Bold();
                    });

                    // QuestPDF fills in the page number at render time on each generated page.
                    page.Footer().AlignCenter().Text(x => x.CurrentPageNumber());
                });
            })
            .GeneratePdf(outputPath);
        }
    }
}
