/*
 * View model for the SAT review view; it holds a dialog service but does no work when the view
 * loads or unloads.
 */
using DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.RevisionSat;

internal class RevisionSatViewModel : ViewModelBase
{
    private readonly IDialogService _dialogService = new DialogService();

    public RevisionSatViewModel()
    {
    }

    public override async Task OnLoadAsync()
    {
    }

    public override async Task OnUnloadAsync()
    {
    }
}
