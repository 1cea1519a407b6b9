/*
 * On load, reads the executing assembly's version and publishes it through a generated, observable
 * Version property. Unloading does nothing.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.Manual;

internal partial class ManualViewModel : ViewModelBase
{
   public override Task OnLoadAsync()
   {
      var version = System.Reflection
         .Assembly
         .GetExecutingAssembly()
         .GetName()
         .Version;

      // When the assembly has no version, this falls back to the same empty string the field
      // starts with.
      Version = version?.ToString() ?? string.Empty;
      return Task.CompletedTask;
   }

   public override Task OnUnloadAsync() => Task.CompletedTask;

   [ObservableProperty]
   private string _version = string.Empty;
}
