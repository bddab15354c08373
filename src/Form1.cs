/*
 * Drives the main window. A successful login stores the company master id that later client calls
 * send, then fills the client and year lists. Adding a client, syncing and printing a ledger all
 * work from those lists. Client calls go through one shared CompanyService, while login and client
 * creation each open and dispose their own AuthService. Sync and ledger printing build a fresh
 * TallyProgram on each click. Every handler shows its outcome, including any exception's message,
 * in the status label.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Welnovel.Models;
using Welnovel.Services;

namespace Welnovel
{
    /// <summary>
    /// The main window: log in to the back office, see the company's clients and financial years,
    /// add a client by its Tally company name, sync a client's year from Tally and print a ledger
    /// account to PDF.
    /// </summary>
    public partial class Form1 : Form
    {
        private readonly string _apiBaseUrl = Properties.Settings.Default.ApiBaseUrl;
        private readonly CompanyService _companyService = new CompanyService();
        /// <summary>
        /// Zero until a successful login, and it stays zero if the login reply's data has no
        /// companymasterid. Client loading, the limit check and client creation all send it as it
        /// is.
        /// </summary>
        private int _companyMasterId;

        public Form1()
        {
            InitializeComponent();
        }

        private async void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                LoginResponse response;
                using (var authService = new AuthService(_apiBaseUrl))
                    response = await authService.LoginAsync(txtUserName.Text, txtPassword.Text);

                // Any status other than true stops here with the server's message and leaves both
                // lists as they were.
                if (response.status != true)
                {
                    lblStatus.Text = response.message;
                    return;
                }

                // The id is read only when data is a JSON object. For example, {"companymasterid":
                // 7} gives 7, while missing data, a non-object or an absent key gives 0.
                _companyMasterId = (response.data as JObject)?["companymasterid"]?.Value<int>() ?? 0;
                // Clients load before the years, so if loading clients fails, the years are never
                // fetched and the catch shows the error.
                await LoadClientsAsync();

                var years = await new FinancialYearService(_apiBaseUrl).LoadFinancialYearsAsync();
                cmbYears.DataSource = years;
                // Selects the year flagged iscurrentyear. If no year is flagged, FirstOrDefault
                // gives null and null is what gets assigned.
                cmbYears.SelectedItem = years.FirstOrDefault(y => y.iscurrentyear);
                lblStatus.Text = response.message;
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
        }

        private async Task LoadClientsAsync()
        {
            cmbClients.DataSource = await _companyService.LoadCompanyListAsync(_companyMasterId);
        }

        private async void btnAddClient_Click(object sender, EventArgs e)
        {
            try
            {
                // The limit is checked first, so a full company gets a local message and no create
                // request is sent. When room is left, the create call's own reply still decides
                // the result.
                if (!await _companyService.CheckCompanyClientLimitAsync(_companyMasterId))
                {
                    lblStatus.Text = "The company's client limit is reached.";
                    return;
                }

                LoginResponse response;
                using (var authService = new AuthService(_apiBaseUrl))
                    response = await authService.CreateCompanyAndUserAsync(txtUserName.Text, txtPassword.Text, txtCompanyName.Text, _companyMasterId);

                lblStatus.Text = response.message;
                // Only a successful creation reloads the list, which makes the new client
                // selectable.
                if (response.status == true) await LoadClientsAsync();
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
        }

        private async void btnSync_Click(object sender, EventArgs e)
        {
            if (!SelectedClientAndYear(out var client, out var year)) return;

            // The button stays disabled for the whole sync so that a second click can't start an
            // overlapping run. The finally block re-enables it even when the sync throws.
            btnSync.Enabled = false;
            lblStatus.Text = $"Syncing {client.tallyname} for {year.yearname}...";
            try
            {
                await new TallyProgram().ProcessClientData(client.clientmasterid, client.tallyname, year);
                lblStatus.Text = $"Sync of {client.tallyname} for {year.yearname} finished.";
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
            finally
            {
                btnSync.Enabled = true;
            }
        }

        private async void btnLedgerPdf_Click(object sender, EventArgs e)
        {
            if (!SelectedClientAndYear(out var client, out var year)) return;

            string path;
            // The dialog suggests the ledger name plus .pdf, so Cash gives Cash.pdf. Cancelling
            // the dialog ends the click before anything is fetched.
            using (var dialog = new SaveFileDialog { Filter = "PDF files (*.pdf)|*.pdf", FileName = txtLedgerName.Text + ".pdf" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                path = dialog.FileName;
            }

            try
            {
                // The dates go as day, month abbreviation and year; 1 April 2024 becomes
                // 01-Apr-2024 under an English culture, because ToString uses the current culture
                // for the month name.
                var request = new TallyRequestModel
                {
                    companyname = client.tallyname,
                    clientmasterid = client.clientmasterid,
                    financialyearid = year.financialyearid,
                    yearstartdate = year.startdate.ToString("dd-MMM-yyyy"),
                    yearenddate = year.enddate.ToString("dd-MMM-yyyy")
                };
                var ledger = await new TallyProgram().GetLedgerVouchers(request, txtLedgerName.Text);
                var lines = LedgerVoucherParser.Parse(ledger.vouchers);
                LedgerPdfBuilder.Generate(client.tallyname, "", "", txtLedgerName.Text, year.startdate, year.enddate,
                    ledger.openingBalance, lines, ledger.closingBalance, path);
                lblStatus.Text = "Ledger saved to " + path;
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
        }

        /// <summary>
        /// The as casts give null when nothing is selected. An empty or unselected list, as before
        /// login, therefore returns false and puts a prompt in the status label.
        /// </summary>
        private bool SelectedClientAndYear(out ClientModel client, out FinancialYearModel year)
        {
            client = cmbClients.SelectedItem as ClientModel;
            year = cmbYears.SelectedItem as FinancialYearModel;
            if (client != null && year != null) return true;
            lblStatus.Text = "Log in and choose a client and a year first.";
            return false;
        }
    }
}
