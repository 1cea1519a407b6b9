/*
 * Keeps one Chromium browser, context and page per instance and drives the portal through them.
 * InitializeAsync must come first, and it shuts down any earlier browser. Members that go through
 * the Page property throw InvalidOperationException before it runs or after ShutdownAsync. The
 * Sent and Received navigation methods record the CFDI type, and SetDownloadPeriodAsync records
 * the period start; DownloadCfdiFromCurrentPageAsync uses both to choose the folder. Portal alert
 * boxes are accepted and their text stored in ErrorMessage.
 */
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;
using Microsoft.Playwright;

namespace DraleFen.JLectorCfdi.UI.WPF.Services;

/// <summary>
/// Drives the SAT's CFDI portal in Chromium: login with the CIEC and the captcha, the queries of issued and
/// received CFDI by period, and the download of each row's XML.
/// </summary>
public partial class PlaywrightService
{
	// JCFDI_SAT_PORTAL_URL points the browser at another portal (e.g. the stand-in in stubs/SatConsultaCfdi).
	private static readonly string PortalUrl = Environment.GetEnvironmentVariable("JCFDI_SAT_PORTAL_URL") ?? "https://portalcfdi.facturaelectronica.sat.gob.mx/";
	/// <summary>
	/// These page addresses are built by plain concatenation, so an overriding PortalUrl must end
	/// with "/".
	/// </summary>
	private static readonly string SentPage = PortalUrl + "ConsultaEmisor.aspx";
	private static readonly string ReceivedPage = PortalUrl + "ConsultaReceptor.aspx";
	private static readonly string LogoutUrl = PortalUrl + "logout.aspx?salir=y";

	// Login form.
	private const string RfcInput = "#rfc";
	private const string PasswordInput = "#password";
	private const string CaptchaInput = "#userCaptcha";
	private const string CaptchaImage = "#divCaptcha img";
	private const string SubmitButton = "#submit";
	private const string LoginError = "#msgError";

	// Portal pages.
	private const string AuthenticatedRfc = "text=/RFC Autenticado/i";
	private const string DatesOption = "#ctl00_MainContent_RdoFechas";
	private const string SearchButton = "#ctl00_MainContent_BtnBusqueda";
	/// <summary>
	/// Only table rows that contain a download button count as results. Rows without one are not
	/// counted.
	/// </summary>
	private const string ResultRows = "#ctl00_MainContent_tblResult tr:has([name=BtnDescarga])";
	private const string DownloadButton = "[name=BtnDescarga]";
	private const string RecordsLimit = "#ctl00_MainContent_PnlLimiteRegistros";
	/// <summary>
	/// Count reported when the portal shows its records-limit panel. See
	/// CountRecordsOnCurrentPageAsync.
	/// </summary>
	internal const int RecordsLimitCount = 500;

	private IPlaywright? _playwright;
	private IBrowser? _browser;
	private IPage? _page;
	/// <summary>
	/// Set by the Sent and Received navigation methods. It chooses the date form in
	/// SetDownloadPeriodAsync and the folder name on download.
	/// </summary>
	private string _cfdiType = "Emitidos";
	/// <summary>
	/// The year and month of this value name the download folder.
	/// </summary>
	private DateTime _periodStart = DateTime.Today;

	public bool IsInitialized { get; private set; }

	public bool IsLogged { get; private set; }

	public string ErrorMessage { get; set; } = string.Empty;

	private IPage Page => _page ?? throw new InvalidOperationException("El navegador no se ha iniciado.");

	public async Task InitializeAsync(bool headless)
	{
		// Closing the previous browser first lets this method be called again to restart, for
		// example with another headless setting.
		await ShutdownAsync();

		_playwright = await Playwright.CreateAsync();
		_browser = await _playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions { Headless = headless });
		// AcceptDownloads must be on, or RunAndWaitForDownloadAsync gets no file to save.
		IBrowserContext context = await _browser.NewContextAsync(new BrowserNewContextOptions { AcceptDownloads = true });
		_page = await context.NewPageAsync();

		// The portal tells its limits and errors in alert boxes.
		_page.Dialog += async (_, dialog) =>
		{
			// Each alert overwrites the previous text, and TryLogin clears it before each attempt.
			// Accepting is required: with a handler attached, Playwright leaves the dialog open
			// until it is handled.
			ErrorMessage = dialog.Message;
			await dialog.AcceptAsync();
		};

		await _page.GotoAsync(PortalUrl);
		IsInitialized = true;
	}

	public async Task<BitmapImage> DownloadCaptcha()
	{
		// If the captcha is not on the current page, for example after navigating elsewhere, the
		// portal's start page is reloaded to get one.
		if (await Page.Locator(CaptchaImage).CountAsync() == 0)
			await Page.GotoAsync(PortalUrl);

		byte[] png = await Page.Locator(CaptchaImage).ScreenshotAsync();

		BitmapImage image = new();
		image.BeginInit();
		// OnLoad reads the whole stream during EndInit, and Freeze lets the image be used from
		// threads other than the one that built it.
		image.CacheOption = BitmapCacheOption.OnLoad;
		image.StreamSource = new MemoryStream(png);
		image.EndInit();
		image.Freeze();
		return image;
	}

	public async Task AutocompleteAsync(string rfc, string password)
	{
		await Page.FillAsync(RfcInput, rfc);
		await Page.FillAsync(PasswordInput, password);
	}

	public async Task TryLogin(string rfc, string password, string captcha)
	{
		ErrorMessage = string.Empty;
		await AutocompleteAsync(rfc, password);
		await Page.FillAsync(CaptchaInput, captcha);
		await Page.ClickAsync(SubmitButton);
		// The page is allowed to settle after submitting before the outcome is checked.
		await Page.WaitForLoadStateAsync(LoadState.NetworkIdle);

		// The error element's text is read only when login did not succeed and that element
		// exists. Otherwise ErrorMessage holds any alert text or stays empty.
		if (!await CheckIfIsLoggedInAsync() && await Page.Locator(LoginError).CountAsync() > 0)
			ErrorMessage = (await Page.Locator(LoginError).InnerTextAsync()).Trim();
	}

	public async Task<bool> CheckIfIsLoggedInAsync()
	{
		// Logged in means the page URL is under PortalUrl and the authenticated-RFC text is
		// present. This uses _page directly, so it returns false before InitializeAsync instead of
		// throwing.
		IsLogged = _page is not null
			&& _page.Url.StartsWith(PortalUrl, StringComparison.OrdinalIgnoreCase)
			&& await _page.Locator(AuthenticatedRfc).CountAsync() > 0;
		return IsLogged;
	}

	public async Task<string> GetAuthenticatedRfcAsync()
	{
		if (await Page.Locator(AuthenticatedRfc).CountAsync() == 0)
			return string.Empty;

		// Takes the first RFC-shaped match in the label, 12 or 13 characters long. The pattern is
		// 3 or 4 letters (including Ñ and &), 6 digits, then 3 letters or digits.
		Match rfc = RfcPattern().Match(await Page.Locator(AuthenticatedRfc).First.InnerTextAsync());
		return rfc.Success ? rfc.Value : string.Empty;
	}

	public async Task LogoutAsync()
	{
		await Page.GotoAsync(LogoutUrl);
		IsLogged = false;
	}

	public async Task NavigateToCfdiDownloadPageAsync() => await Page.GotoAsync(PortalUrl);

	public async Task NavigateToCfdiSentPageAsync()
	{
		await Page.GotoAsync(SentPage);
		// The type is set only after GotoAsync returns. If navigation throws, the previous type
		// remains.
		_cfdiType = "Emitidos";
	}

	public async Task NavigateToCfdiReceivedPageAsync()
	{
		await Page.GotoAsync(ReceivedPage);
		_cfdiType = "Recibidos";
	}

	/// <summary>Queries the period: by date and time for the issued CFDI, by year, month and day for the received.</summary>
	public async Task SetDownloadPeriodAsync(DateTime start, DateTime end)
	{
		_periodStart = start;
		// Choosing the date option posts back, so the code waits before filling the date controls.
		await Page.CheckAsync(DatesOption);
		await Page.WaitForLoadStateAsync(LoadState.NetworkIdle);

		// Issued queries use a full date-and-time range. Received queries take only year, month
		// and day from start.
		if (_cfdiType == "Emitidos")
		{
			await SetDateAsync("CldFechaInicial2", start);
			await SetDateAsync("CldFechaFinal2", end);
		}
		else
		{
			await Page.SelectOptionAsync("#ctl00_MainContent_CldFecha_DdlAnio", start.Year.ToString());
			await Page.SelectOptionAsync("#ctl00_MainContent_CldFecha_DdlMes", start.Month.ToString());
			// When start and end are the same day, that day is selected with two digits ("05");
			// otherwise "0" is selected. Year and month are unpadded, and end's year and month are
			// not used here.
			await Page.SelectOptionAsync("#ctl00_MainContent_CldFecha_DdlDia", start.Date == end.Date ? start.Day.ToString("00") : "0");
		}

		await Page.ClickAsync(SearchButton);
		await Page.WaitForLoadStateAsync(LoadState.NetworkIdle);
	}

	private async Task SetDateAsync(string calendar, DateTime date)
	{
		string prefix = $"#ctl00_MainContent_{calendar}";
		await Page.FillAsync($"{prefix}_Calendario_text", date.ToString("dd/MM/yyyy"));
		// Each time part is selected by its unpadded number, so 9:05:00 selects "9", "5" and "0".
		await Page.SelectOptionAsync($"{prefix}_DdlHora", date.Hour.ToString());
		await Page.SelectOptionAsync($"{prefix}_DdlMinuto", date.Minute.ToString());
		await Page.SelectOptionAsync($"{prefix}_DdlSegundo", date.Second.ToString());
	}

	/// <summary>The rows of the query; the portal's limit when it says that there are more.</summary>
	public async Task<int> CountRecordsOnCurrentPageAsync()
	{
		int rows = await Page.Locator(ResultRows).CountAsync();
		// While the limit panel is visible, at least RecordsLimitCount is reported. For example,
		// 120 visible rows give 500, and 620 give 620.
		return await Page.Locator(RecordsLimit).IsVisibleAsync() ? Math.Max(rows, RecordsLimitCount) : rows;
	}

	/// <summary>
	/// Downloads the XML of each row into the browser downloads folder of the user, named by its UUID; cancelled CFDI
	/// and those already in the folder only when asked.
	/// </summary>
	public async Task<(int TotalCfdi, int TotalCancelled, int TotalDownloaded, int TotalFailed, string Path)> DownloadCfdiFromCurrentPageAsync(
		JDownloadUser user,
		bool downloadCanceledXml,
		bool downloadXmlAlreadyDownloaded,
		IProgress<double> progress)
	{
		// The folder uses the user's RFC. When there is no user or no RFC, it uses the RFC shown
		// by the portal.
		string rfc = user?.RFC ?? await GetAuthenticatedRfcAsync();
		string folder = await CfdiFolderPathHelper.GetNavegadorDownloadFolderAsync(rfc, _cfdiType, _periodStart.ToString("yyyy-MM"));

		// The rows are captured once, before the loop, and their count drives both the loop and
		// the progress.
		IReadOnlyList<ILocator> rows = await Page.Locator(ResultRows).AllAsync();
		int cancelled = 0, downloaded = 0, failed = 0;

		for (int i = 0; i < rows.Count; i++)
		{
			string text = await rows[i].InnerTextAsync();
			bool isCancelled = text.Contains("Cancelado", StringComparison.OrdinalIgnoreCase);
			Match uuid = UuidPattern().Match(text);
			// The file name is the upper-cased UUID found in the row text. If none is found, the
			// name comes from the row's 1-based position, so the third row becomes CFDI-3.xml.
			string filename = Path.Combine(folder, (uuid.Success ? uuid.Value.ToUpper() : $"CFDI-{i + 1}") + ".xml");

			// Cancelled rows are counted whether or not they are downloaded.
			if (isCancelled)
				cancelled++;

			// A row is downloaded when it is not cancelled (or cancelled ones are wanted) and its
			// file is missing (or re-downloading is asked for). A skipped row counts as neither
			// downloaded nor failed.
			if ((!isCancelled || downloadCanceledXml) && (downloadXmlAlreadyDownloaded || !File.Exists(filename)))
			{
				try
				{
					IDownload download = await Page.RunAndWaitForDownloadAsync(() => rows[i].Locator(DownloadButton).First.ClickAsync());
					await download.SaveAsAsync(filename);
					downloaded++;
				}
				catch (PlaywrightException)
				{
					// A Playwright failure on one row is counted, and the loop moves on to the
					// next row.
					failed++;
				}
			}

			// Progress is a whole-number percentage: for three rows it reports 33, 67, then 100.
			// With no rows the loop does not run, so there is no division by zero.
			progress.Report(Math.Round((i + 1) * 100d / rows.Count, MidpointRounding.AwayFromZero));
		}

		// After the last row, progress is reset to 0.
		progress.Report(0);
		return (rows.Count, cancelled, downloaded, failed, folder);
	}

	public async Task ShutdownAsync()
	{
		if (_browser is not null)
			await _browser.CloseAsync();

		// The fields and flags are reset even when no browser existed, so IsInitialized and
		// IsLogged are always false afterwards.
		_playwright?.Dispose();
		_browser = null;
		_page = null;
		_playwright = null;
		IsInitialized = false;
		IsLogged = false;
	}

	[GeneratedRegex("[A-ZÑ&]{3,4}[0-9]{6}[A-Z0-9]{3}")]
	private static partial Regex RfcPattern();

	/// <summary>
	/// Matches a UUID in either letter case. The file name upper-cases it.
	/// </summary>
	[GeneratedRegex("[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}")]
	private static partial Regex UuidPattern();
}
