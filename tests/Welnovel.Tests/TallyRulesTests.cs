/*
 * Checks TallyService's conversions with no processes running. It covers the months of a financial
 * year and turns Tally XML for cash flow, purchase vouchers and party contacts into JSON.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Welnovel.Models;
using Welnovel.Services;
using Xunit;

namespace Welnovel.Tests
{
    public class TallyRulesTests
    {
        private readonly TallyService _service = new TallyService();

        [Fact]
        public void MonthsRunToTodayOrTheYearEnd()
        {
            // The year starts on the first of the month two months back. The year in progress then
            // covers that month, the next and the current one: three months, none after today.
            var start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-2);
            var inProgress = _service.GetCurrentFinancialYearMonths(new FinancialYearModel { startdate = start, enddate = start.AddYears(1).AddDays(-1) });
            Assert.Equal(3, inProgress.Count);
            Assert.Equal(DateTime.Today.Month, inProgress.Last().MonthNumber);

            var ended = _service.GetCurrentFinancialYearMonths(new FinancialYearModel { startdate = new DateTime(2024, 4, 1), enddate = new DateTime(2025, 3, 31) });
            Assert.Equal(12, ended.Count);
            // Index 10 counts from an April start to February. That month's end is its last day,
            // 28 in a non-leap year, both in dd-MMM-yyyy form.
            Assert.Equal("01-Feb-2025", ended[10].StartDate);
            Assert.Equal("28-Feb-2025", ended[10].EndDate);
            // Every month also carries the whole year's bounds.
            Assert.All(ended, m => Assert.Equal(("01-Apr-2024", "31-Mar-2025"), (m.YearStartDate, m.YearEndDate)));
        }

        [Fact]
        public void CashFlowPairsPeriodsWithAccountsAsMagnitudes()
        {
            var json = JObject.Parse(_service.ConvertXmlToJson(@"<ENVELOPE>
  <DSPPERIOD>Apr</DSPPERIOD>
  <DSPACCINFO><DSPDRAMT><DSPDRAMTA>-1200.50</DSPDRAMTA></DSPDRAMT><DSPCRAMT><DSPCRAMTA>800</DSPCRAMTA></DSPCRAMT></DSPACCINFO>
  <DSPPERIOD>May</DSPPERIOD>
  <DSPACCINFO><DSPDRAMT><DSPDRAMTA></DSPDRAMTA></DSPDRAMT></DSPACCINFO>
  <DSPPERIOD>Jun</DSPPERIOD>
</ENVELOPE>"));
            var data = (JArray)json["data"];
            // Each period pairs with the account block that follows it. The trailing period has no
            // block and is dropped.
            Assert.Equal(2, data.Count);
            // Amounts are made positive, so a debit of -1200.50 becomes an inflow of 1200.50.
            Assert.Equal(("Apr", 1200.50m, 800m), ((string)data[0]["period"], (decimal)data[0]["inflow"], (decimal)data[0]["outflow"]));
            // An empty or missing amount reads as zero.
            Assert.Equal(("May", 0m, 0m), ((string)data[1]["period"], (decimal)data[1]["inflow"], (decimal)data[1]["outflow"]));
        }

        [Fact]
        public void PurchaseVouchersDropUdfListsAndSumGst()
        {
            // The UDF prefix has no namespace declaration, yet the voucher still parses.
            var json = JArray.Parse(_service.ParsePurchaseVouchers(@"<ENVELOPE>
 <VOUCHER>
  <DATE>20250405</DATE><VOUCHERNUMBER>P-9</VOUCHERNUMBER><PARTYLEDGERNAME>Steel Suppliers</PARTYLEDGERNAME>
  <ALLLEDGERENTRIES.LIST><LEDGERNAME>Steel Suppliers</LEDGERNAME><AMOUNT>5900.00</AMOUNT>
   <UDF:OUTER.LIST DESC=""`Outer`""><UDF:INNER.LIST DESC=""`Inner`""><UDF:NOTE>x</UDF:NOTE></UDF:INNER.LIST></UDF:OUTER.LIST>
  </ALLLEDGERENTRIES.LIST>
  <ALLLEDGERENTRIES.LIST><LEDGERNAME>Input IGST</LEDGERNAME><AMOUNT>-900.00</AMOUNT></ALLLEDGERENTRIES.LIST>
  <UDF:REMARK DESC=""`Remark`"">checked</UDF:REMARK>
 </VOUCHER>
</ENVELOPE>"));
            var voucher = Assert.Single(json);
            // The yyyyMMdd date comes back in dd-MMM-yyyy form.
            Assert.Equal("05-Apr-2025", (string)voucher["voucherdate"]);
            Assert.Equal("P-9", (string)voucher["voucherno"]);
            Assert.Equal(5900m, (decimal)voucher["totalamount"]);
            // The tax ledger's -900 is reported as 900.
            Assert.Equal(900m, (decimal)voucher["taxamount"]);
        }

        [Fact]
        public void PartyContactsFallBackToTheLedgerNameAndMalformedXmlGivesAnEmptyList()
        {
            var json = JArray.Parse(_service.ParsePartyContacts(
                "<ENVELOPE><LEDGER NAME=\"Gupta Traders\"><MOBILENUMBER>98000\u0001</MOBILENUMBER></LEDGER><LEDGER><CONTACTNAME>Nobody</CONTACTNAME></LEDGER></ENVELOPE>"));
            // The second ledger has a contact name but no NAME attribute, and it gives no contact.
            var contact = Assert.Single(json);
            Assert.Equal("Gupta Traders", (string)contact["contactName"]);
            // The control character is stripped from the number.
            Assert.Equal("98000", (string)contact["mobileNumber"]);

            // Unclosed XML gives an empty JSON array rather than an exception.
            Assert.Equal("[]", _service.ParsePartyContacts("<ENVELOPE><LEDGER>"));
        }
    }
}
