/*
 * The two tabs of the export form, export and import.
 */
namespace ALVARIO.Forms.Enums
{
    internal enum ExportFormTabs
    {
        ExportTab,
        ImportTab
    }
}
