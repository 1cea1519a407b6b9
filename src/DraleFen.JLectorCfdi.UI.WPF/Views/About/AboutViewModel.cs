/*
 * Backs an About view by exposing the running assembly's version and contact details as bindable
 * properties, plus commands that hand mailto links or a web address to the operating system shell.
 * The version is set only when OnLoadAsync runs, so it stays empty until the view loads. Each
 * command catches and ignores any failure to start the shell handler, so a missing mail client or
 * browser leaves the view as it was.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using static System.Diagnostics.Process;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.About;

internal partial class AboutViewModel : ViewModelBase
{
	[ObservableProperty]
	private string _version = string.Empty;

    [ObservableProperty]
    private string _draleFenWebsite = "www.vendor.example";

    [ObservableProperty]
    private string _emailForSuggestions = "sugerencias@vendor.example";

    [ObservableProperty]
    private string _billingEmail = "facturacion@vendor.example";

    [RelayCommand]
    private void SendSuggestionEmail()
    {
        try
        {
            // UseShellExecute lets the shell pick the handler registered for the mailto scheme;
            // without it, Start would try to run the URI as an executable.
            Start(
                new ProcessStartInfo($"mailto:{EmailForSuggestions}" +
                    "?subject=[JCFDI] Sugerencia&body=¡Gracias por el programa! Además creo que me gustaría: ")
                {
                    UseShellExecute = true
                });
        }
        catch
        { }
    }

    [RelayCommand]
    private void SendBillingEmail()
    {
        try
        {
            Start(
                new ProcessStartInfo($"mailto:{BillingEmail}" +
                    "?subject=[JCFDI] Facturación&body=Hola, la situación con mi facturación es la siguiente: .")
                {
                    UseShellExecute = true
                });
        }
        catch
        { }
    }

    [RelayCommand]
    private void GoToWebsite()
    {
        try
        {
            Start(new ProcessStartInfo(DraleFenWebsite) { UseShellExecute = true });
        }
        catch
        { }
    }

    public override Task OnLoadAsync()
    {
        Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        Version = version.ToString();

        return Task.CompletedTask;
    }

    public override Task OnUnloadAsync()
    {
        return Task.CompletedTask;
    }
}
