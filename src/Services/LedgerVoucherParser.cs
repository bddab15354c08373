/*
 * Turns a flat XML voucher listing, whose root holds a sequence of sibling DSPVCH elements, into
 * LedgerLine rows. Parse loads the text and returns the rows that RebuildWithExplodedRows builds
 * in one in-order pass over the root's children. Each element in that pass updates running state
 * (date, type, account, amounts, debit or credit side) that later rows read. Element order
 * therefore matters: a date starts a voucher, a credit amount closes a main ledger entry, and
 * explosion values after it become split lines of that entry. ParseDec turns every amount string
 * into a decimal, falling back to zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Welnovel.Services
{
    public static class LedgerVoucherParser
    {
        public static List<LedgerLine> Parse(string xml)
        {
            var doc = new XmlDocument();
            // LoadXml throws on malformed text, and nothing here catches it, so callers receive
            // the exception.
            doc.LoadXml(xml);

            var lines = new List<LedgerLine>();

            // The root's children, in document order
            var root = doc.DocumentElement;

            DateTime? currentDate = null;
            string currentType = null;
            string mainAccount = null;
            decimal mainDr = 0;
            decimal mainCr = 0;
            bool mainRowPending = false;

            void FlushMain()
            {
                if (mainRowPending)
                {
                    lines.Add(new LedgerLine
                    {
                        Date = currentDate,
                        VchType = currentType,
                        Particulars = mainAccount,
                        Debit = Math.Abs(mainDr),
                        Credit = Math.Abs(mainCr)
                    });
                    mainRowPending = false;
                }
            }

            foreach (XmlNode node in root.ChildNodes)
            {
                switch (node.Name)
                {
                    case "DSPVCHDATE":
                        if (!string.IsNullOrWhiteSpace(node.InnerText))
                        {
                            FlushMain();
                            currentDate = DateTime.TryParse(node.InnerText, out var dt) ? dt : (DateTime?)null;
                        }
                        break;
                    case "DSPVCHLEDACCOUNT":
                        mainAccount = node.InnerText;
                        break;
                    case "DSPVCHTYPE":
                        currentType = node.InnerText;
                        break;
                    case "DSPVCHDRAMT":
                        mainDr = ParseDec(node.InnerText);
                        break;
                    case "DSPVCHCRAMT":
                        mainCr = ParseDec(node.InnerText);
                        mainRowPending = (mainAccount != "(as per details)");
                        break;
                }
            }

            FlushMain();
            return RebuildWithExplodedRows(doc);
        }

        /// <summary>
        /// Emits one row per main ledger entry, except placeholder entries, and one row per
        /// explosion value, all in document order.
        /// </summary>
        private static List<LedgerLine> RebuildWithExplodedRows(XmlDocument doc)
        {
            var allLines = new List<LedgerLine>();

            DateTime? currentDate = null;
            string currentType = null;
            string mainAccount = null;
            decimal mainDr = 0;
            decimal mainCr = 0;
            // Records which side the current entry's amount was on: true for debit, false for
            // credit, and null when neither amount was non-blank. Explosion rows inherit this
            // side.
            bool? mainDrWins = null;
            string currentExpAcc = null;
            // Only the first row emitted after each date carries the date and voucher type. Later
            // rows of the same voucher leave both null.
            bool isFirstInVoucher = true;

            var children = doc.DocumentElement.ChildNodes.Cast<XmlNode>().ToList();

            for (int i = 0; i < children.Count; i++)
            {
                var node = children[i];
                switch (node.Name)
                {
                    case "DSPVCHDATE":
                        // Blank date elements are skipped, so the rows that follow stay in the
                        // current voucher. A non-blank but unparseable date still starts a new
                        // voucher, with a null date.
                        if (!string.IsNullOrWhiteSpace(node.InnerText))
                        {
                            currentDate = DateTime.TryParse(node.InnerText, out var dt) ? dt : (DateTime?)null;
                            isFirstInVoucher = true;
                        }
                        break;
                    case "DSPVCHLEDACCOUNT":
                        mainAccount = node.InnerText;
                        // A new account starts a fresh entry, so amounts and side from the
                        // previous entry cannot leak into it.
                        mainDr = 0; mainCr = 0; mainDrWins = null;
                        break;
                    case "DSPVCHTYPE":
                        currentType = node.InnerText;
                        break;
                    case "DSPVCHDRAMT":
                        if (!string.IsNullOrWhiteSpace(node.InnerText))
                        {
                            mainDr = ParseDec(node.InnerText);
                            mainDrWins = true;
                        }
                        break;
                    case "DSPVCHCRAMT":
                        if (!string.IsNullOrWhiteSpace(node.InnerText))
                        {
                            mainCr = ParseDec(node.InnerText);
                            // This element is read after the debit element, so when both amounts
                            // are non-blank the credit side wins.
                            mainDrWins = false;
                        }

                        // Flush main row right here after amounts are read
                        if (mainAccount != "(as per details)")
                        {
                            allLines.Add(new LedgerLine
                            {
                                Date = isFirstInVoucher ? currentDate : null,
                                VchType = isFirstInVoucher ? currentType : null,
                                Particulars = mainAccount,
                                Debit = Math.Abs(mainDr),
                                Credit = Math.Abs(mainCr)
                            });
                            isFirstInVoucher = false;
                        }
                        break;
                    case "DSPVCHEXPLACCOUNT":
                        // This is not cleared per voucher, so a value with no account element
                        // before it reuses the last name seen.
                        currentExpAcc = node.InnerText;
                        break;
                    case "DSPVCHEXPLVALUE":
                        var drStr = node.SelectSingleNode("DSPVCHEXPLDRAMTEXCELEXPORT")?.InnerText;
                        var crStr = node.SelectSingleNode("DSPVCHEXPLCRAMTEXCELEXPORT")?.InnerText;
                        var drVal = ParseDec(drStr);
                        var crVal = ParseDec(crStr);

                        // For example, a debit export of "-1000.00" gives 1000. If the debit is
                        // blank or zero, the credit value is used instead.
                        var amt = Math.Abs(drVal != 0 ? drVal : crVal);

                        allLines.Add(new LedgerLine
                        {
                            Date = isFirstInVoucher ? currentDate : null,
                            VchType = isFirstInVoucher ? currentType : null,
                            Particulars = currentExpAcc,
                            Debit = mainDrWins == true ? amt : 0,
                            Credit = mainDrWins == false ? amt : 0
                        });
                        isFirstInVoucher = false;
                        break;
                }
            }

            return allLines;
        }

        private static decimal ParseDec(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            // NumberStyles.Any with the invariant culture reads "1,234.50" as 1234.50 and "(250)"
            // as -250. Text that fails to parse becomes 0, which callers cannot tell apart from a
            // real zero.
            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0;
        }
    }
}
