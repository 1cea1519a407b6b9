/*
 * Holds a dialog's title, message text and button caption, all settable by the caller, with empty
 * load and unload hooks.
 */
using DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.Dialogs;

public class MessageViewModel : ViewModelBase, IDialogViewModel<bool>
{
   public bool DialogResult { get; }

   public string Title { get; set; }

   public string Message { get; set; }

   public ICommand CloseCommand { get; }

   /// <summary>
   /// These are plain auto-properties that raise no change notification, so assign them before the
   /// view binds.
   /// </summary>
   public string ButtonCaption { get; set; } = "Aceptar";

   public override Task OnLoadAsync() => Task.CompletedTask;

   public override Task OnUnloadAsync() => Task.CompletedTask;
}
