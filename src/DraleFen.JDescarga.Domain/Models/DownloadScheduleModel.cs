/*
 * Holds the bindable state of one download entry: taxpayer identity, certificate and workbook
 * locations, validation outcome, request progress and the packages received. Each underscore field
 * marked [ObservableProperty] makes the CommunityToolkit source generator emit a public PascalCase
 * property, so _rfc becomes Rfc. That property's setter raises PropertyChanged, which is why the
 * class is partial and derives from ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraleFen.JDescarga.Domain.Entities;
using System.Collections.ObjectModel;

namespace DraleFen.JDescarga.Domain.Models
{
    public partial class DownloadScheduleModel : ObservableObject
    {
        /// <summary>
        /// String fields start as empty strings rather than null, so bindings and string
        /// comparisons never see null before a value is set.
        /// </summary>
        [ObservableProperty]
        private string _rfc = string.Empty;

        [ObservableProperty]
        private string _name = string.Empty;

        [ObservableProperty]
        private string _isDownloaded = string.Empty;

        [ObservableProperty]
        private string _wasSent = string.Empty;

        [ObservableProperty]
        private string _pfxRoute = string.Empty;

        [ObservableProperty]
        private string _privateKeyPassword = string.Empty;

        [ObservableProperty]
        private string _issuedExcelWorkbookRoute = string.Empty;

        [ObservableProperty]
        private string _issuedSheet = string.Empty;

        [ObservableProperty]
        private string _receivedExcelWorkbookRoute = string.Empty;

        [ObservableProperty]
        private string _receivedSheet = string.Empty;

        [ObservableProperty]
        private int _rowNumber;

        /// <summary>
        /// Defaults to false, so an entry counts as not valid until something explicitly sets it.
        /// </summary>
        [ObservableProperty]
        private bool _isValid;

        [ObservableProperty]
        private string _message = string.Empty;

        [ObservableProperty]
        private int _downloadRequestId;

        [ObservableProperty]
        private string _requestId = string.Empty;

        [ObservableProperty]
        private int _downloadCount;

        [ObservableProperty]
        private string _requestStatus = string.Empty;

        [ObservableProperty]
        private int _statusCode;

        [ObservableProperty]
        private int _requestStatusCode;

        [ObservableProperty]
        private string _packageMessage = string.Empty;

        /// <summary>
        /// Starts as an empty collection. Adding or removing packages raises CollectionChanged on
        /// the collection itself, while PropertyChanged for DownloadPackages fires only when the
        /// whole collection is replaced.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<DownloadPackage> _downloadPackages = new();

        [ObservableProperty]
        private string _applicantRfc = string.Empty;

        /// <summary>
        /// Dates are held as plain strings, and this model does no parsing or format checking on
        /// them.
        /// </summary>
        [ObservableProperty]
        private string _initialDate = string.Empty;

        [ObservableProperty]
        private string _finalDate = string.Empty;

        [ObservableProperty]
        private string _pfxPath = string.Empty;

        [ObservableProperty]
        private string _downloadRequestType = string.Empty;

        [ObservableProperty]
        private string _requestDate = string.Empty;

        [ObservableProperty]
        private string _sentOrReceived = string.Empty;

        [ObservableProperty]
        private string _remainingDownloads = string.Empty;

        [ObservableProperty]
        private string _xmlDownloadFolder = string.Empty;
    }
}
