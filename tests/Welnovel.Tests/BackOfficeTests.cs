/*
 * Exercises the back-office web API through the client services, against the process that the
 * shared StandIns fixture starts. It covers sign-in, a company's client list, the client limit and
 * the financial years. The collection attribute makes xUnit build that fixture before this class.
 * All tests share its data, so clients added by the limit test stay visible to later calls.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Welnovel.Services;
using Xunit;

namespace Welnovel.Tests
{
    [Collection("Stand-ins")]
    public class BackOfficeTests
    {
        /// <summary>
        /// This is read when the class is constructed, which is after the fixture has pointed
        /// ApiBaseUrl at its free local port.
        /// </summary>
        private readonly string _apiBaseUrl = Properties.Settings.Default.ApiBaseUrl;
        private readonly StandIns _standIns;

        public BackOfficeTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public async Task LogInTakesTheRightPasswordOnly()
        {
            using (var authService = new AuthService(_apiBaseUrl))
            {
                var ok = await authService.LoginAsync("admin", "admin123");
                Assert.True(ok.status);
                // A successful login carries the company record in data as a JObject, and the
                // seeded user belongs to company 1.
                Assert.Equal(1, ((JObject)ok.data)["companymasterid"].Value<int>());

                var refused = await authService.LoginAsync("admin", "wrong");
                Assert.False(refused.status);
                Assert.Equal("Wrong user name or password.", refused.message);
            }
        }

        [Fact]
        public async Task ClientListHasTheCompanysClients()
        {
            var clients = await new CompanyService().LoadCompanyListAsync(1);
            Assert.Contains(clients, c => c.tallyname == "Demo Traders" && c.clientmasterid == 1 && c.companymasterid == 1);
            // Company 2 has no seeded clients, so the list comes back empty rather than null.
            Assert.Empty(await new CompanyService().LoadCompanyListAsync(2));
        }

        [Fact]
        public async Task AddingClientsStopsAtTheCompanysLimit()
        {
            var companyService = new CompanyService();
            using (var authService = new AuthService(_apiBaseUrl))
            {
                // The seed holds one client of a limit of three.
                foreach (var name in new[] { "North Stores", "South Stores" })
                {
                    // The check runs before each add, so it must still pass with two clients of
                    // three.
                    Assert.True(await companyService.CheckCompanyClientLimitAsync(1));
                    var created = await authService.CreateCompanyAndUserAsync("admin", "admin123", name, 1);
                    Assert.True(created.status, created.message);
                    Assert.Contains(await companyService.LoadCompanyListAsync(1), c => c.tallyname == name);
                }
                // Reads the back office's console log of accepted client-creation posts, waiting
                // up to about five seconds for both of them. Each post must carry the caller's
                // credentials.
                Assert.All(_standIns.Requests("/api/Client/CreateNewClient", atLeast: 2),
                    r => Assert.Equal(("admin", "admin123"), ((string)r["Username"], (string)r["Password"])));

                // Three clients now fill the limit, so the check fails and the create call reports
                // failure without adding a row.
                Assert.False(await companyService.CheckCompanyClientLimitAsync(1));
                var refused = await authService.CreateCompanyAndUserAsync("admin", "admin123", "East Stores", 1);
                Assert.False(refused.status);
                Assert.DoesNotContain(await companyService.LoadCompanyListAsync(1), c => c.tallyname == "East Stores");
            }
        }

        [Fact]
        public async Task FinancialYearsFlagTheCurrentOne()
        {
            var years = await new FinancialYearService(_apiBaseUrl).LoadFinancialYearsAsync();
            Assert.Equal(new[] { "2025-26", "2026-27" }, years.Select(y => y.yearname));
            var current = Assert.Single(years, y => y.iscurrentyear);
            Assert.Equal("2026-27", current.yearname);
            Assert.Equal(new System.DateTime(2026, 4, 1), current.startdate);
        }
    }
}
