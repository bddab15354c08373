/*
 * Request parameters: a company name, period and year start and end dates as strings, tmonth, and
 * int client and financial year ids.
 */
namespace Welnovel.Models
{
    public class TallyRequestModel
    {
        public string companyname { get; set; }
        public string startdate { get; set; }
        public string enddate { get; set; }
        public string tmonth { get; set; }
        public string yearstartdate { get; set; }
        public string yearenddate { get; set; }
        public int clientmasterid { get; set; }
        public string startDate { get; set; }
        public int financialyearid { get; set; }
    }
}
