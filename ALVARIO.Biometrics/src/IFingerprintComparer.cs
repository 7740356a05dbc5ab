/*
 * One comparer per template format; Verify reports whether two templates match.
 */
namespace ALVARIO.Biometrics
{
    interface IFingerprintComparer
    {
        bool Verify(byte[] template, byte[] templateToCompare);
    }
}
