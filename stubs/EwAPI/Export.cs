// Stand-in for SWE's API (EwAPI): PDF export and the export for the vault (project archive .tewzip,
// drawings, PDF), as selected by the PdmConfig file it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EwAPI.State;
using static EwAPI.Result;

namespace EwAPI
{
    public class EwProjectExportPDFX
    {
        private readonly EwProjectX project;
        private bool onePdfPerBook;
        private string fileName;

        internal EwProjectExportPDFX(EwProjectX project)
        {
            this.project = project;
        }

        public EwErrorCode initializeFromPrintProjectConfiguration()
        {
            var data = project.Ref.Get(out var errorCode);
            onePdfPerBook = data?.PdfPerBook ?? onePdfPerBook;
            return errorCode;
        }

        public bool getExportOnePDFFileByBook(out EwErrorCode errorCode) => Ok(onePdfPerBook, out errorCode);

        public void setExportOnePDFFileByBook(bool value)
        {
            onePdfPerBook = value;
        }

        public EwErrorCode setExportToPDFFileName(string path)
        {
            fileName = Export.Local(path);
            return EwErrorCode.EW_NO_ERROR;
        }

        public EwErrorCode exportPDF()
        {
            var data = project.Ref.Get(out var errorCode);
            if (data == null || fileName == null)
            {
                return data == null ? errorCode : EwErrorCode.EW_INVALID_PARAMETER;
            }

            Export.Pdf(data, fileName, onePdfPerBook);
            return EwErrorCode.EW_NO_ERROR;
        }
    }

    public class EwProjectExportPDMX
    {
        private readonly EwProjectX project;
        private string outputFolder;
        private string configFile;

        internal EwProjectExportPDMX(EwProjectX project)
        {
            this.project = project;
        }

        public EwErrorCode setOutputFolderPath(string path)
        {
            outputFolder = Export.Local(path);
            return EwErrorCode.EW_NO_ERROR;
        }

        public EwErrorCode setPDMConfigFilePath(string path)
        {
            configFile = Export.Local(path);
            return File.Exists(configFile) ? EwErrorCode.EW_NO_ERROR : EwErrorCode.EW_OBJECT_NOT_FOUND;
        }

        /// <summary>
        /// Writes below outputFolder\[PdmConfig]ProjectPath\projectId, into the SubDir of each
        /// section whose Export is 1: Archive (the project folder zipped as name.proj.tewzip),
        /// Drawing (bookTag\fileId.dwg|dxf per sheet) and Pdf.
        /// </summary>
        public EwErrorCode exportToPDM()
        {
            var data = project.Ref.Get(out var errorCode);
            if (data == null || outputFolder == null || configFile == null)
            {
                return data == null ? errorCode : EwErrorCode.EW_INVALID_PARAMETER;
            }

            var config = Export.ReadConfig(configFile);
            string Value(string section, string key) =>
                config.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value) ? value : "";
            string Folder(string section) => Path.Combine(outputFolder, Value("PdmConfig", "ProjectPath"), data.Id.ToString(), Value(section, "SubDir"));

            if (Value("Archive", "Export") == "1")
            {
                var archive = Path.Combine(Folder("Archive"), Export.ValidFileName(data.Name + ".proj.tewzip"));
                Directory.CreateDirectory(Path.GetDirectoryName(archive));
                File.Delete(archive);
                ZipFile.CreateFromDirectory(project.Ref.Store.ProjectDir(data.Id), archive);
            }

            if (Value("Drawing", "Export") == "1")
            {
                var extension = Value("Drawing", "Format").Equals("DXF", StringComparison.OrdinalIgnoreCase) ? ".dxf" : ".dwg";
                foreach (var sheet in data.Files.Where(Export.IsSheet))
                {
                    var book = data.Books.Find(b => b.Id == sheet.BookId);
                    var file = Path.Combine(Folder("Drawing"), book?.Tag ?? "", sheet.Id + extension);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    // The drawing written here is a short text file in DXF group-code form that
                    // holds only a comment line and an empty ENTITIES section, and it keeps that
                    // text form even when the extension is .dwg, whereas a real DWG file is binary
                    // and the real EwAPI export writes the sheet's actual drawing.
                    File.WriteAllText(file, $"999\n{data.Name} {book?.Tag} {sheet.Path} version {Value("Drawing", "Version")}\n0\nSECTION\n2\nENTITIES\n0\nENDSEC\n0\nEOF\n");
                }
            }

            if (Value("Pdf", "Export") == "1")
            {
                var file = Path.Combine(Folder("Pdf"), Export.ValidFileName(data.Name) + ".pdf");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                Export.Pdf(data, file, Value("Pdf", "PerBook") == "1");
            }

            return EwErrorCode.EW_NO_ERROR;
        }
    }

    internal static class Export
    {
        // Paths come with '\' separators from Windows-style code; they are made local here.
        internal static string Local(string path) => Path.DirectorySeparatorChar == '/' ? path?.Replace('\\', '/') : path;

        internal static string ValidFileName(string name) => string.Concat(name.Select(c => c < ' ' || "<>:\"/\\|?*".IndexOf(c) >= 0 ? '_' : c));

        internal static bool IsSheet(FileData file) => file.Path.EndsWith(".ewg");

        internal static Dictionary<string, Dictionary<string, string>> ReadConfig(string path)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            var section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    sections[line.Substring(1, line.Length - 2).Trim()] = section;
                }
                else if (line.Contains("=") && !line.StartsWith(";"))
                {
                    section[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }

            return sections;
        }

        /// <summary>
        /// One PDF for the project at fileName, or with perBook one "bookTag-projectName.pdf" beside it
        /// for each book that has sheets; a page per sheet.
        /// </summary>
        internal static void Pdf(ProjectData project, string fileName, bool perBook)
        {
            var sheets = project.Files.Where(IsSheet).OrderBy(f => f.BookId).ThenBy(f => f.OrderNo).ToList();
            if (!perBook)
            {
                WritePdf(fileName, project, sheets);
                return;
            }

            foreach (var book in project.Books.Where(b => sheets.Any(s => s.BookId == b.Id)))
            {
                var file = Path.Combine(Path.GetDirectoryName(fileName), ValidFileName(book.Tag + "-" + project.Name) + ".pdf");
                WritePdf(file, project, sheets.Where(s => s.BookId == book.Id).ToList());
            }
        }

        private static void WritePdf(string fileName, ProjectData project, List<FileData> sheets)
        {
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var pages = new List<string>();
            foreach (var sheet in sheets.DefaultIfEmpty())
            {
                var book = project.Books.Find(b => b.Id == sheet?.BookId);
                var text = $"{project.Name} {book?.Tag} {sheet?.Path}".Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                // Each page of this stub's PDF carries only one line of Helvetica text naming the
                // project, book tag and sheet path, not the drawn sheet that the real EwAPI PDF
                // export renders.
                var content = $"BT /F1 14 Tf 50 780 Td ({text}) Tj ET";
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents {objects.Count} 0 R /Resources << /Font << /F1 3 0 R >> >> >>");
                pages.Add($"{objects.Count} 0 R");
            }

            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", pages)}] /Count {pages.Count} >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            File.WriteAllText(fileName, pdf.ToString(), Encoding.ASCII);
        }
    }
}
