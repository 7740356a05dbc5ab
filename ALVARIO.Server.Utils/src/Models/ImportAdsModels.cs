/*
 * Groups three nested classes that hold only auto-properties and no logic: Karta, Osoba and
 * RozdeleniOsob.
 */
using System;

namespace ALVARIO.Server.Utils.Models
{
    /// <summary>
    /// Ads user
    /// </summary>
    internal class ImportAdsModels
    {
        internal class Karta
        {
            public string Kod { get; set; }

            public string Kod2 { get; set; }

            public string OznaceniMedia { get; set; }
        }

        internal class Osoba
        {
            public string RC { get; set; }

            public string OsobniCislo { get; set; }

            /// <summary>
            /// DatumNastupu is a non-nullable DateTime, so if it is never set it reads as
            /// DateTime.MinValue.
            /// </summary>
            public DateTime DatumNastupu { get; set; }
        }

        /// <summary>
        /// Repeats the RC, OsobniCislo and DatumNastupu fields of Osoba and adds a short
        /// KodTypuRozdeleni and a Rozdeleni string.
        /// </summary>
        internal class RozdeleniOsob
        {
            public string RC { get; set; }

            public string OsobniCislo { get; set; }

            public DateTime DatumNastupu { get; set; }

            public short KodTypuRozdeleni { get; set; }

            public string Rozdeleni { get; set; }
        }
    }
}
