/*
 * Bindable, self-validating form model for one scheduled download. The CommunityToolkit source
 * generator turns each [ObservableProperty] field into a public property that raises change
 * notifications. Fields that also carry [NotifyDataErrorInfo] are validated on every set against
 * their data-annotation attributes, and errors are reported through INotifyDataErrorInfo. Fields
 * without it, such as the status flags, row number and message, are never validated.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.WebService.Models;

public partial class ScheduledDownloadModel : ObservableValidator
{
    #region Properties

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    private string _rfc = string.Empty;

    /// <summary>
    /// Name is checked twice. [Required] rejects null, empty and whitespace-only values, and
    /// ValidateName runs as an extra rule.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    [CustomValidation(typeof(ScheduledDownloadModel), nameof(ValidateName))]
    private string _name = string.Empty;

    /// <summary>
    /// Not validated and not required, so any string, including empty, is accepted.
    /// </summary>
    [ObservableProperty]
    private string _isDownloaded = string.Empty;

    [ObservableProperty]
    private string _wasSent = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    private string _pfxRoute = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    private string _certRoute = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    private string _privateKeyRoute = string.Empty;

    /// <summary>
    /// MinLength counts characters: "abc1234" (7) fails and "abc12345" (8) passes. [Required] also
    /// rejects an empty value.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    [MinLength(8)]
    private string _privateKeyPassword = string.Empty;

    [ObservableProperty]
    private string _opinionCumplimientoRoute = string.Empty;

    [ObservableProperty]
    private string _opinionCumplimientoWasDownload = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    private string _issuedExcelWorkbookRoute = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    private string _issuedSheet = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    private string _receivedExcelWorkbookRoute = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Required]
    private string _receivedSheet = string.Empty;

    [ObservableProperty]
    private int _rowNumber;

    /// <summary>
    /// Plain observable flag. It is not computed from the validation errors in this class.
    /// </summary>
    [ObservableProperty]
    private bool _isValid;

    [ObservableProperty]
    private string _message = string.Empty;

    #endregion

    #region Validation methods

    /// <summary>
    /// CustomValidation finds this method by name, so it must stay public and static with this
    /// signature. It rejects only null or "", so "   " passes here but is still rejected by
    /// [Required].
    /// </summary>
    public static ValidationResult? ValidateName(string name, ValidationContext context)
    {
        if(!string.IsNullOrEmpty(name))
        {
            return ValidationResult.Success;
        }

        return new ValidationResult("El nombre no puede estar vacío");
    }

    #endregion
}
