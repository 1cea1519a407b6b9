/*
 * Backs a confirm-or-cancel dialog with a title and message fixed at construction. It exposes
 * constant true and false values for the two choices. Its lifecycle hooks do no work.
 */
using DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.Dialogs;

public class ConfirmationViewModel : ViewModelBase, IDialogViewModel<bool>
{
   private readonly string _message;

   public ConfirmationViewModel(string title, string message)
   {
      Title = title;
      _message = message;
   }

   public string Title { get; }

   public string Message => _message;
   public bool DialogResult { get; private set; }

   /// <summary>
   /// These are constants, not state, so reading them never changes DialogResult.
   /// </summary>
   public bool ConfirmResult => true;

   public bool CancelResult => false;

   public ICommand CloseCommand { get; }

   /// <summary>
   /// Nothing needs preparing or releasing, so both hooks return an already-completed task.
   /// </summary>
   public override Task OnLoadAsync() => Task.CompletedTask;

   public override Task OnUnloadAsync() => Task.CompletedTask;
}
