/*
 * Carries a tallyname with int client and company master ids.
 */
namespace Welnovel.Models
{
    public class ClientModel
    {
        public string tallyname { get; set; }
        public int clientmasterid { get; set; }
        public int companymasterid { get; set; }
    }
}
