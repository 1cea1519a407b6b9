/*
 * Turns CFDI XML files into PDF printed representations through a staged fluent builder. Create
 * returns a new instance as an IPathSelectionStage, and the configuration methods return it as an
 * IParametersSelectionStage. The source mode is held in two flags that CreateFromFolder and
 * CreateFromFile always set to opposite states, so the last call decides. ReadCfdisAsync fills the
 * shared _readCfdis list through StandardCfdiReader. RunAsync reuses that list when it is
 * non-empty and otherwise reads first, then renders each Cfdi with CfdiDocument and optionally
 * copies its XML beside the PDF.
 */
using DraleFen.JLectorCfdi.Models;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DraleFen.JLectorCfdi.Pdf;

public class PdfCreator : IPathSelectionStage, IParametersSelectionStage
{
    /// <summary>
    /// Replaced on every Create call, so it holds only the most recently created instance.
    /// </summary>
    static PdfCreator? _pdfCreator;

    bool _copyXml;
    bool _isReadingFromFolder;
    bool _isReadingFromFile;
    string _filename;
    string _folderPath;
    string _destination;

    /// <summary>
    /// Shared by reading and rendering; while it is empty, RunAsync reads the sources before
    /// rendering.
    /// </summary>
    List<Cfdi> _readCfdis;
    public IReadOnlyList<Cfdi> Cfdis => _readCfdis;

    PdfCreator()
    {
        // QuestPDF's license is a process-wide static setting, and it is set here before any
        // document can be generated.
        QuestPDF.Settings.License = LicenseType.Community;
        _copyXml = false;
        _isReadingFromFolder = false;
        _isReadingFromFile = false;
        _filename = string.Empty;
        _folderPath = string.Empty;
        _destination = string.Empty;

        _readCfdis = new List<Cfdi>();
    }

    /// <summary>
    /// The constructor is private, so this is the only way to obtain an instance, and each call
    /// starts with default state.
    /// </summary>
    public static IPathSelectionStage Create()
    {
        _pdfCreator = new PdfCreator();
        return _pdfCreator;
    }

    public IParametersSelectionStage CopyXml(bool copyXml = true)
    {
        _copyXml = copyXml;
        return this;
    }

    public IParametersSelectionStage CreateFromFolder(string folderPath, string destination)
    {
        _isReadingFromFolder = true;
        _isReadingFromFile = false;
        _folderPath = folderPath;
        _destination = destination;

        return this;
    }

    public IParametersSelectionStage CreateFromFile(string filename, string destination)
    {
        _isReadingFromFolder = false;
        _isReadingFromFile = true;
        _filename = filename;
        _destination = destination;

        return this;
    }

    /// <summary>
    /// Replaces _readCfdis on every call. Folder mode passes progress to the reader. File mode
    /// reads one CFDI, stamps its Path with the filename, and wraps it in a one-element list. With
    /// neither mode chosen, the result is empty.
    /// </summary>
    public async Task<IReadOnlyList<Cfdi>> ReadCfdisAsync(
        CancellationToken token = default,
        IProgress<double>? progress = null)
    {
        var reader = new StandardCfdiReader();
        if (_isReadingFromFolder)
        {
            _readCfdis = await reader.ReadFromFolderAsync(_folderPath, token, progress);
        }
        else if (_isReadingFromFile)
        {
            var cfdi = await reader.ReadCfdiAsync(_filename, token);
            cfdi.Path = _filename;
            _readCfdis = [cfdi];
        }
        else
        {
            _readCfdis = [];
        }

        return _readCfdis;
    }

    public async Task RunAsync(
        IProgress<double>? progress = null,
        Action<string>? actualProcess = null,
        CancellationToken token = default)
    {
        // If it was not read previously it reads the files
        // to save the processing time when building the document
        if (_readCfdis.Count == 0)
        {
            await ReadCfdisAsync(token);
        }

        // These are separate checks rather than else-if, but because the selection methods keep
        // the flags exclusive, at most one branch runs.
        if (_isReadingFromFile)
        {
            await RunCreateFromFileAsync(token);
        }

        if (_isReadingFromFolder)
        {
            await RunCreateFromFolderAsync(progress, actualProcess, token);
        }
    }

    async Task RunCreateFromFolderAsync(
        IProgress<double>? progress = null,
        Action<string>? actualProcess = null,
        CancellationToken token = default)
    {
        actualProcess?.Invoke("Creando representación impresa...");

        // Starts at 1 and is post-incremented, so the first finished CFDI reports 1/total. For
        // example, with 3 CFDIs the reports are 33, 67 and 100. With no CFDIs the loop never runs,
        // so there is no division by zero.
        double actualProgress = 1;

        int totalTasks = _readCfdis.Count;

        // Turns off QuestPDF's global glyph-availability check, so text with characters missing
        // from the fonts does not stop generation.
        QuestPDF.Settings.CheckIfAllTextGlyphsAreAvailable = false;

        foreach (Cfdi cfdi in _readCfdis)
        {
            // Cancellation is checked between CFDIs; the token given to Task.Run only stops a
            // render that has not yet started.
            token.ThrowIfCancellationRequested();

            // The base name comes from CfdiDocument.GetFileName, and extensions are appended
            // separately, so the PDF and XML copy share one name.
            string destinationFilename = Path.Combine(_destination, CfdiDocument.GetFileName(cfdi));

            var document = new CfdiDocument(cfdi);
            await Task
                .Run(() => document.GeneratePdf($"{destinationFilename}.pdf"), token);

            // CFDIs with no recorded Path get no XML copy.
            if (_copyXml && !string.IsNullOrEmpty(cfdi.Path))
            {
                await CopyFileAsync(cfdi.Path, destinationFilename + ".xml", token);
            }

            progress?.Report(Math.Round((actualProgress++) / totalTasks * 100, MidpointRounding.AwayFromZero));
        }

        // Reports 0 once every file is done, after the final 100.
        progress?.Report(0);
    }

    async Task RunCreateFromFileAsync(CancellationToken token = default)
    {
        // An empty list means nothing to render, so no file is written.
        if (_readCfdis.Count == 0)
        {
            return;
        }

        var cfdi = _readCfdis[0];

        string destinationFilename = Path.Combine(_destination, CfdiDocument.GetFileName(cfdi));

        var document = new CfdiDocument(cfdi);
        await Task.Run(() => document.GeneratePdf($"{destinationFilename}.pdf"), token);

        if (_copyXml)
        {
            // In file mode, ReadCfdisAsync set cfdi.Path to this same _filename.
            await CopyFileAsync(_filename, destinationFilename + ".xml", token);
        }
    }

    /// <summary>
    /// Streams the source into the destination in 64 KiB chunks with asynchronous I/O.
    /// FileMode.Create overwrites an existing destination, and FileShare.None keeps other openers
    /// out during the copy. Both streams are disposed on return, including on cancellation.
    /// </summary>
    static async Task CopyFileAsync(string sourceFile, string destinationFile, CancellationToken cancellationToken)
    {
        var fileOptions = FileOptions.SequentialScan | FileOptions.Asynchronous;
        const int bufferSize = 65536;

        await using var sourceStream = new FileStream(
            sourceFile,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
            bufferSize,
            fileOptions);

        await using var destinationStream = new FileStream(
            destinationFile,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize,
            fileOptions);

        await sourceStream
            .CopyToAsync(
                destinationStream,
                bufferSize,
                cancellationToken)
            .ConfigureAwait(false);
    }
}
