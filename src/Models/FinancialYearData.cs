using System.Collections.Generic;

namespace Welnovel.Models
{
    public class FinancialYearData
    {
        public List<FinancialYearModel> table { get; set; }
    }

    /// <summary>
    /// Local type in Welnovel.Models with a name like the System.Text.Json options class. Only
    /// code that reads these two properties sees them.
    /// </summary>
    internal class JsonSerializerOptions
    {
        public bool WriteIndented { get; set; }
        public object PropertyNamingPolicy { get; set; }
    }
}
