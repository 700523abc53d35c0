// Stand-in for Spire.XLS (E-iceblue, not served by the registry): an Excel workbook saved as PDF.
// The conversion is handed to LibreOffice run headless (Debian package libreoffice-calc-nogui, command soffice).
// SheetFitToPage is honoured by setting "fit to 1 x 1 page" in a copy of the .xlsx before LibreOffice prints it.
using System.Diagnostics;
using ClosedXML.Excel;

namespace Spire.Xls;

public enum FileFormat
{
    PDF
}

public class ConverterSetting
{
    /// <summary>Each sheet on one page when converting to PDF.</summary>
    public bool SheetFitToPage { get; set; }
}

public class Workbook
{
    private string? _fileName;

    public ConverterSetting ConverterSetting { get; } = new();

    public void LoadFromFile(string fileName)
    {
        if (!File.Exists(fileName)) throw new FileNotFoundException("Excel file not found", fileName);
        _fileName = Path.GetFullPath(fileName);
    }

    public void SaveToFile(string fileName, FileFormat format)
    {
        var workDir = Directory.CreateTempSubdirectory("spire-xls-").FullName;
        try
        {
            var source = Path.Combine(workDir, "workbook" + Path.GetExtension(_fileName));
            if (ConverterSetting.SheetFitToPage)
            {
                using var workbook = new XLWorkbook(_fileName);
                foreach (var sheet in workbook.Worksheets) sheet.PageSetup.FitToPages(1, 1);
                workbook.SaveAs(source);
            }
            else
            {
                File.Copy(_fileName!, source);
            }

            // own profile folder: a second soffice would otherwise hand the job to a running one, or fail on its lock
            var start = new ProcessStartInfo("soffice",
                [$"-env:UserInstallation=file://{workDir}/profile", "--headless", "--convert-to", "pdf", "--outdir", workDir, source])
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using var process = Process.Start(start)!;
            var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            var pdf = Path.Combine(workDir, "workbook.pdf");
            if (process.ExitCode != 0 || !File.Exists(pdf))
                throw new InvalidOperationException($"soffice could not convert {_fileName} to PDF: {output}");
            File.Copy(pdf, fileName, true);
        }
        finally
        {
            Directory.Delete(workDir, true);
        }
    }
}
