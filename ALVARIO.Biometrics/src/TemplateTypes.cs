/*
 * Template formats the engine can dispatch on; only ISO 19794-2 FMR exists.
 */
namespace ALVARIO.Biometrics
{
    enum TemplateTypes
    {
        ISO_19794_2_FMR
    }
}
