/*
 * Holds the settings for an export/import dialog: the window icon and captions, the export and
 * import tab and button texts, the tab shown first, the file filter and extension, and the
 * delegates that carry out the export and the import.
 */
using ALVARIO.Forms.Enums;
using System.Drawing;

namespace ALVARIO.Forms.Models
{
    internal class ExportImportFormConfigModel
    {
        public Icon Icon { get; set; }
        public string FormCaption { get; set; }
        public string FormTitle { get; set; }
        public ExportFormTabs SelectedTab { get; set; }
        public string TabExport { get; set; }
        public string TabImport { get; set; }
        public string TabExportTitle { get; set; }
        public string TabImportTitle { get; set; }
        public string ButtonExport { get; set; }
        public string ButtonImport { get; set; }
        public string FileFilter { get; set; }
        public string FileExtension { get; set; }
        public ALVARIOExportImportForm.ExportDelegate ExportMethod { get; set; }
        public ALVARIOExportImportForm.ImportDelegate ImportMethod { get; set; }
    }
}
