/*
 * Wraps each ISO template in its own Fingerprint and Person, then asks the shared engine for a
 * match score. Any score above zero counts as a match, and any exception counts as a mismatch.
 */
using SourceAFIS.Simple;

namespace ALVARIO.Biometrics
{
    class FingerprintComparer_ISO_19794_2_FMR : IFingerprintComparer
    {
        /// <summary>
        /// Static, so each new instance replaces the engine that all instances use.
        /// </summary>
        private static AfisEngine afisEngine;

        public FingerprintComparer_ISO_19794_2_FMR()
        {
            afisEngine = new AfisEngine();
        }

        public bool Verify(byte[] template, byte[] templateToCompare)
        {
            try
            {
                var fp = new Fingerprint
                {
                    AsIsoTemplate = template
                };

                var person = new Person();
                person.Fingerprints.Add(fp);

                var fpToCompare = new Fingerprint
                {
                    AsIsoTemplate = templateToCompare
                };

                var personToCompare = new Person();
                personToCompare.Fingerprints.Add(fpToCompare);

                return afisEngine.Verify(person, personToCompare) > 0;
            }
            catch
            {
            }

            return false;
        }
    }
}
