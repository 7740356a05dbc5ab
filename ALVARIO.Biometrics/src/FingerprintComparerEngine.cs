/*
 * Picks a comparer by template type and passes it the two templates; the string overload decodes
 * Base64 first and then calls the byte-array overload.
 */
using System;

namespace ALVARIO.Biometrics
{
    class FingerprintComparerEngine
    {
        public static bool Verify(TemplateTypes type, byte[] template, byte[] templateToCompare)
        {
            IFingerprintComparer comparer = null;
            // Only the ISO 19794-2 FMR type selects a comparer here.
            if (type == TemplateTypes.ISO_19794_2_FMR)
            {
                comparer = new FingerprintComparer_ISO_19794_2_FMR();
            }

            return comparer.Verify(template, templateToCompare);
        }

        public static bool Verify(TemplateTypes type, string templateBase64, string templateToCompareBase64)
        {
            // Invalid Base64 throws here, before any comparer runs.
            var template = Convert.FromBase64String(templateBase64);
            var templateToCompare = Convert.FromBase64String(templateToCompareBase64);

            return Verify(type, template, templateToCompare);
        }
    }
}
