/*
 * Username and password input, paired with a response whose nullable status can stay unset
 * alongside a message and untyped data.
 */
namespace Welnovel.Models
{
    public class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class LoginResponse
    {
        public bool? status { get; set; }
        public string message { get; set; }
        public object data { get; set; }
    }
}
