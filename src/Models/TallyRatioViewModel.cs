/*
 * Holds one client's figures as decimals. These are balances such as cash, bank, debtors,
 * creditors, sales, purchases, stock and profit or loss, followed by ratio and percentage fields.
 * Each record is tagged with tmonth and a financial year id.
 */
using System;

namespace Welnovel.Models
{
    public class TallyRatioViewModel
    {
        /// <summary>
        /// The id here is a long, while ClientModel and TallyRequestModel hold clientmasterid as an
        /// int.
        /// </summary>
        public long clientmasterid { get; set; }
        public Decimal workingcapital { get; set; }
        public Decimal cashinhand { get; set; }
        public Decimal bankaccounts { get; set; }
        public Decimal bankod { get; set; }
        public Decimal sundrydebtors { get; set; }
        public Decimal sundrydebtorsduetoday { get; set; }
        public Decimal sundrycreditors { get; set; }
        public Decimal sundrycreditorduetoday { get; set; }
        public Decimal salesaccounts { get; set; }
        public Decimal purchaseaccounts { get; set; }
        public Decimal stockinhand { get; set; }
        public Decimal nettprofit { get; set; }
        public Decimal nettloss { get; set; }
        /// <summary>
        /// These ratio and percentage fields are plain stored values, and the class derives none of
        /// them from the balances above.
        /// </summary>
        public Decimal workingcapitalturnover { get; set; }
        public Decimal inventoryturnover { get; set; }
        public Decimal currentratio { get; set; }
        public Decimal quickratio { get; set; }
        public Decimal debttoequityratio { get; set; }
        public Decimal grossprofitpercent { get; set; }
        public Decimal netprofitpercent { get; set; }
        public Decimal operatingcostpercent { get; set; }
        public Decimal receivablesturnoverdays { get; set; }
        public Decimal returnoninvestmentpercent { get; set; }
        public Decimal returnonworkingcapitalpercent { get; set; }
        public string tmonth { get; set; }
        /// <summary>
        /// Stays zero unless a caller sets it, like the year ids in the other models.
        /// </summary>
        public long financialyearid { get; set; } = 0;
    }
}
