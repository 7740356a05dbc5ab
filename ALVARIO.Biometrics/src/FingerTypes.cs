/*
 * Bit flags that combine a hand with a finger, e.g. Right | Index = 9.
 */
using System;

namespace ALVARIO.Biometrics
{
    [Flags]
    enum FingerTypes
    {
        Any = 0,
        Right = 1,
        Left = 2,
        Thumb = 4,
        Index = 8,
        Middle = 16,
        Ring = 32,
        Little = 64
    }
}
