/*
 * Result envelope with a status flag, a message, an untyped data payload and a string error code.
 */
namespace Welnovel.Models
{
    public class HttpResultViewModel
    {
        public bool status { get; set; }
        public string message { get; set; }
        public object data { get; set; }
        public string errorCode { get; set; }
    }
}
