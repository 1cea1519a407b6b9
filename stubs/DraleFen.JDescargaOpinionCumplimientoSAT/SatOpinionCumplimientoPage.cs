// Stand-in for the maker's DraleFen.JDescargaOpinionCumplimientoSAT: drives the Playwright page it is given through
// the SAT's login with the e.firma and returns the opinión de cumplimiento PDF that the page downloads.
using Microsoft.Playwright;

namespace DraleFen.JDescargaOpinionCumplimientoSAT;

public class SatOpinionCumplimientoPage(IPage page)
{
    private const float TimeoutMilliseconds = 60_000;

    public async Task NavigateTo(string url)
        => await page.GotoAsync(url, new PageGotoOptions { WaitUntil = WaitUntilState.NetworkIdle, Timeout = TimeoutMilliseconds });

    /// <summary>Chooses the e.firma login, gives it the .cer and .key files and the key's password, and sends it.</summary>
    public async Task LoginWithEfirma(string cerPath, string keyPath, string keyPassword)
    {
        ILocator efirma = page.GetByRole(AriaRole.Button, new() { Name = "e.firma" });
        if (await efirma.CountAsync() > 0)
            await efirma.First.ClickAsync();

        ILocator files = page.Locator("input[type=file]");
        await files.Nth(0).SetInputFilesAsync(cerPath);
        await files.Nth(1).SetInputFilesAsync(keyPath);
        await page.Locator("input[type=password]").First.FillAsync(keyPassword);

        ILocator send = page.Locator("input[type=submit], button[type=submit]");
        await send.First.ClickAsync();
        await page.WaitForLoadStateAsync(LoadState.NetworkIdle, new PageWaitForLoadStateOptions { Timeout = TimeoutMilliseconds });
    }

    /// <summary>The login succeeded when the page left the login form.</summary>
    public async Task<bool> IsLoginSuccessful()
        => !await page.Locator("input[type=password]").First.IsVisibleAsync();

    public async Task<byte[]> DownloadOpinionDeCumplimientoAsync()
    {
        IDownload download = await page.WaitForDownloadAsync(new PageWaitForDownloadOptions { Timeout = TimeoutMilliseconds });
        await using Stream stream = await download.CreateReadStreamAsync();
        using MemoryStream bytes = new();
        await stream.CopyToAsync(bytes);
        return bytes.ToArray();
    }
}
