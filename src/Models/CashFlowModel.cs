/*
 * PeriodData pairs a period label with decimal inflow and outflow amounts, and RootObject wraps a
 * list of them. CashFlowModel separately holds client and year ids plus a document string and
 * tmonth.
 */
using System.Collections.Generic;

namespace Welnovel.Models
{
    public class PeriodData
    {
        public string period { get; set; }
        public decimal inflow { get; set; }
        public decimal outflow { get; set; }
    }

    public class RootObject
    {
        public List<PeriodData> data { get; set; }
    }

    public class CashFlowModel
    {
        public long ClientMasterId { get; set; }
        public long FinancialYearId { get; set; } = 0;
        public string JsonDocument { get; set; }
        public string tmonth { get; set; }
    }
}
