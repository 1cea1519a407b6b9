/*
 * Converts every CFDI XML in one folder into PDFs in another. GeneratePdfAsync reads the folder
 * with StandardCfdiReader, passing progress through to it, then renders up to four documents at a
 * time while reporting render progress. If CopyXml was called, it then pairs each XML with a
 * generated PDF by name and copies the XML next to that PDF.
 */
using DraleFen.JLectorCfdi.Models;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DraleFen.JLectorCfdi.Pdf;

public class PdfGenerator(
    string xmlFolder,
    string pdfFolder)
{
    readonly StandardCfdiReader _cfdiReader = new();
    bool _copyXml;

    readonly string _xmlFolder = xmlFolder;
    readonly string _pdfFolder = pdfFolder;

    /// <summary>
    /// Enables XML copying; there is no call to turn it back off on this instance.
    /// </summary>
    public PdfGenerator CopyXml()
    {
        _copyXml = true;
        return this;
    }

    public async Task<PdfGenerator> GeneratePdfAsync(
        IProgress<double>? progress = null,
        Action<string>? actualProcess = null,
        CancellationToken token = default)
    {
        actualProcess?.Invoke("Leyendo XML...");
        var listCfdis = await _cfdiReader.ReadFromFolderAsync(
            _xmlFolder,
            token,
            progress);

        actualProcess?.Invoke("Creando representación impresa...");
        // Gives cancellation a chance between reading and rendering.
        token.ThrowIfCancellationRequested();

        // This counter is shared by the parallel renders and is only incremented under the lock
        // below.
        int actualProgress = 0;

        int totalTasks = listCfdis.Count;

        // At most four renders run concurrently, and the token stops new ones from starting.
        await Parallel.ForEachAsync(listCfdis,
            new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = token },
            async (cfdi, c) =>
            {
                await Task
                    .Run(() =>
                        new CfdiDocument(cfdi)
                            .GeneratePdf(Path.Combine(_pdfFolder, CfdiDocument.GetFileName(cfdi) + ".pdf"))
                    , c)
                    .ConfigureAwait(false);

                // The lock serializes increment and report. Pre-increment makes the first finished
                // render report 1/total, so 4 CFDIs report 25, 50, 75 and 100 in completion order.
                lock (listCfdis)
                    progress?.Report(Math.Round((double)++actualProgress / totalTasks * 100, MidpointRounding.AwayFromZero));
            }
        );

        // Runs after every PDF exists, because matching is done against the files on disk in
        // _pdfFolder.
        await CopyXmlToFolderAsync()
            .ConfigureAwait(false);

        progress?.Report(0);

        return this;
    }

    /// <summary>
    /// Same 64 KiB streaming copy as in PdfCreator; it overwrites an existing destination.
    /// </summary>
    public static async Task CopyFileAsync(
        string sourceFile,
        string destinationFile,
        CancellationToken cancellationToken)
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

    async Task CopyXmlToFolderAsync()
    {
        if (!_copyXml) return;

        // Keys each PDF by the text after the last " - " in its base name, ignoring case. For
        // example, "A - B - XYZ.pdf" keys as "XYZ", and a name without the separator keys as the
        // whole name.
        var pdfFiles = Directory.GetFiles(_pdfFolder, "*.pdf")
            .ToLookup(pdfName => Path.GetFileNameWithoutExtension(pdfName).Split(" - ")[^1], StringComparer.OrdinalIgnoreCase);
        var xmlFiles = Directory.GetFiles(_xmlFolder, "*.xml");

        foreach (var xml in xmlFiles)
        {
            // An XML matches when its base name equals a key. With several PDFs under one key, the
            // first is used, and unmatched XMLs are skipped.
            var uuid = Path.GetFileNameWithoutExtension(xml);
            var pdfName = pdfFiles[uuid].FirstOrDefault();

            if (!string.IsNullOrEmpty(pdfName))
            {
                string destinationFolder = Path.GetDirectoryName(pdfName)!;
                string destinationFilename = Path.GetFileNameWithoutExtension(pdfName);

                // The copy takes the PDF's base name with an .xml extension and uses the default
                // token, so it cannot be cancelled.
                await CopyFileAsync(xml,
                    Path.Combine(destinationFolder, destinationFilename + ".xml"), default);
            }
        }
    }
}
