/*
 * Builds a password-protected PFX file from a .cer certificate and an encrypted .key private key
 * that the user picks. CreatePfxFile checks the bound paths and the password, loads the
 * certificate, imports the key into an RSA object, pairs the two and exports a PKCS#12 blob.
 * SetRfcSolicitante then reads the RFC from the certificate subject to name the output file, which
 * is written next to the certificate. Each failed step shows a warning or error and returns before
 * anything is written. The return command raises an event, and the handler that the constructor
 * registers navigates back to CfdiDownloaderViewModel.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader;

internal partial class PfxCreationViewModel : ViewModelBase
{
    [ObservableProperty]
    private string? _certificate;

    [ObservableProperty]
    private string? _privateKey;

    [ObservableProperty]
    private string? _privateKeyPassword;

    [ObservableProperty]
    private string? _rfcRequester;

    /// <summary>
    /// Raised by the return command; the handler registered in the constructor ignores the bool
    /// argument.
    /// </summary>
    public event EventHandler<bool>? ReturnToCfdiDownloaderView;

    public PfxCreationViewModel() =>
        ReturnToCfdiDownloaderView += async (_, _) => await NavigateFromChildViewModelAsync(nameof(CfdiDownloaderViewModel));

    public override Task OnLoadAsync() => Task.CompletedTask;

    public override Task OnUnloadAsync() => Task.CompletedTask;

    [RelayCommand]
    private void CreatePfxFile()
    {
        // File.Exists is false for a null or empty path, so unset fields also end here.
        if (!File.Exists(Certificate))
        {
            ShowWarning("Por favor ingrese la ruta de un certificado válido.");
            return;
        }

        if (!File.Exists(PrivateKey))
        {
            ShowWarning("Por favor ingrese la ruta de una clave privada válida.");
            return;
        }

        if (string.IsNullOrEmpty(PrivateKeyPassword))
        {
            ShowWarning("Por favor ingrese la contraseña de la clave privada.");
            return;
        }

        X509Certificate2 certificateFile;

        try
        {
            // A file that exists but is not a readable certificate throws CryptographicException
            // and gets the same warning as a missing file.
            certificateFile = X509CertificateLoader.LoadCertificateFromFile(Certificate);
        }
        catch (CryptographicException)
        {
            ShowWarning("Por favor ingrese la ruta de un certificado válido.");
            return;
        }

        // From here on, both the loaded certificate and the RSA key are disposed when the method
        // exits, on every return path.
        using var x509 = certificateFile;
        using var rsa = RSA.Create();

        var password = PrivateKeyPassword.AsSpan();

        try
        {
            // Decrypts the PKCS#8 key with the password. Any failure, such as a wrong password or
            // a malformed file, gets the same error, and the bytes-read count is discarded.
            rsa.ImportEncryptedPkcs8PrivateKey(password, File.ReadAllBytes(PrivateKey), out int _);
        }
        catch
        {
            ShowError("La contraseña puede ser incorrecta o el certificado no es válido.");
            return;
        }

        X509Certificate2 certificate;

        try
        {
            // Returns a new certificate that carries the key, and throws ArgumentException when
            // the key's public part does not match the certificate.
            certificate = RSACertificateExtensions.CopyWithPrivateKey(x509, rsa);
        }
        catch (ArgumentException)
        {
            ShowError("La clave privada no corresponde al certificado.");
            return;
        }

        try
        {
            // The PFX is protected with the same password that decrypted the key.
            var pkcs12 = certificate.Export(X509ContentType.Pfx, PrivateKeyPassword);
            var rootFolder = Path.GetDirectoryName(Certificate)!;

            // Fills RfcRequester from the certificate subject and assigns the property only when
            // an RFC is found.
            SetRfcSolicitante();

            // Without an RFC no file is written, and nothing further is shown here.
            if (string.IsNullOrEmpty(RfcRequester))
            {
                return;
            }

            // For RFC ABC123 and the certificate C:\certs\a.cer, the file becomes
            // C:\certs\ABC123.pfx, replacing any existing file of that name.
            string fileName = Path.Combine(rootFolder, RfcRequester + ".pfx");
            File.WriteAllBytes(fileName, pkcs12);

            ShowSuccess($"Archivo pfx creado exitosamente. Se guardó en la ruta:\n{fileName}");
        }
        finally
        {
            // Also runs on the early return, so the combined certificate is released in every
            // case.
            certificate?.Dispose();            
        }
    }

    [RelayCommand]
    private void ReturnToCfdiDownloader() =>
        ReturnToCfdiDownloaderView?.Invoke(this, true);

    [RelayCommand]
    private void SearchCertificate() =>
        Certificate = PathPicker.ShowSelectFileDialog("Seleccione el certificado .cer", "Archivos cer (*.cer)|*.cer");

    [RelayCommand]
    private void SearchPrivateKey() =>
        PrivateKey = PathPicker.ShowSelectFileDialog("Seleccione el certificado .key", "Archivos key (*.key)|*.key");

    /// <summary>
    /// Loads the certificate again and takes the value of the OID.2.5.4.45 attribute from its
    /// subject string as the RFC.
    /// </summary>
    private void SetRfcSolicitante()
    {
        if (!Path.Exists(Certificate))
        {
            return;
        }

        string? subject = string.Empty;

        try
        {
            using var x509 = X509CertificateLoader.LoadCertificateFromFile(Certificate!);        
            subject = x509.Subject;
        }
        catch (Exception) 
        { 
            ShowError("El certificado no es válido.");
            return;
        }
        
        if (string.IsNullOrEmpty(subject))
        {
            return;
        }

        // Matched case-insensitively; when the attribute is missing, RfcRequester is left
        // unchanged.
        var index = subject.IndexOf("OID.2.5.4.45=", StringComparison.OrdinalIgnoreCase);
        if (index < 0)
        {
            ShowError("El certificado no contiene el RFC.");
            return;
        }

        // Skips the 13 characters of "OID.2.5.4.45=" so that index points at the value.
        index += 13;
        // The value ends at the next ", " separator, or at the end of the subject when it is the
        // last attribute.
        var end = subject.IndexOf(", ", index, StringComparison.Ordinal);
        var length = (end < 0 ? subject.Length : end) - index;
        subject = subject.Substring(index, length).Trim();

        // Keeps only the part before a slash, so "ABC123 / XYZ" becomes "ABC123".
        if (subject.Contains('/'))
        {
            subject = subject.Substring(0, subject.IndexOf('/')).Trim();
        }

        RfcRequester = subject;
    }
}
