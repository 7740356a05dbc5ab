// Stand-in for the SourceAFIS fingerprint library (namespace SourceAFIS.Simple), which no package registry serves here.
// Only what ALVARIO's biometrics part calls: AfisEngine.Verify, Person.Fingerprints and Fingerprint.AsIsoTemplate.
// It reads the minutiae of ISO/IEC 19794-2:2005 finger minutiae records and scores two fingerprints by the number of
// minutiae that pair up after the best rotation and shift; it works from templates only, not from images.
using System;
using System.Collections.Generic;

namespace SourceAFIS.Simple
{
    /// <summary>A fingerprint given by its ISO/IEC 19794-2 minutiae template.</summary>
    public class Fingerprint
    {
        public byte[] AsIsoTemplate { get; set; }
    }

    /// <summary>The fingerprints of one person.</summary>
    public class Person
    {
        public List<Fingerprint> Fingerprints { get; } = new List<Fingerprint>();
    }

    /// <summary>Compares persons by their fingerprints.</summary>
    public class AfisEngine
    {
        // Pairs of minutiae needed for a match, and the tolerances for a pair (pixels, degrees).
        const int MinPairs = 8;
        const double DistanceTolerance = 15;
        const double AngleTolerance = 20;

        struct Minutia
        {
            public double X, Y, Angle;
        }

        /// <summary>
        /// The best score over all pairs of the two persons' fingerprints: the number of paired minutiae when there are
        /// enough of them, else 0.
        /// </summary>
        public float Verify(Person probe, Person candidate)
        {
            float best = 0;
            foreach (var a in probe.Fingerprints)
                foreach (var b in candidate.Fingerprints)
                    best = Math.Max(best, Score(Parse(a.AsIsoTemplate), Parse(b.AsIsoTemplate)));
            return best;
        }

        static float Score(List<Minutia> a, List<Minutia> b)
        {
            int best = 0;
            // Every pair of minutiae is tried as the anchor that fixes rotation and shift.
            foreach (var ma in a)
            {
                foreach (var mb in b)
                {
                    double rotation = Normalize(mb.Angle - ma.Angle) * Math.PI / 180;
                    double cos = Math.Cos(rotation), sin = Math.Sin(rotation);
                    var used = new bool[b.Count];
                    int pairs = 0;
                    foreach (var m in a)
                    {
                        // Angles turn counterclockwise while y grows downwards: the shift turns the other way on screen.
                        double dx = m.X - ma.X, dy = m.Y - ma.Y;
                        double x = mb.X + dx * cos + dy * sin;
                        double y = mb.Y - dx * sin + dy * cos;
                        double angle = m.Angle + (mb.Angle - ma.Angle);
                        for (int i = 0; i < b.Count; i++)
                        {
                            if (used[i])
                                continue;
                            double ex = b[i].X - x, ey = b[i].Y - y;
                            if (ex * ex + ey * ey <= DistanceTolerance * DistanceTolerance
                                && Math.Abs(Normalize(b[i].Angle - angle)) <= AngleTolerance)
                            {
                                used[i] = true;
                                pairs++;
                                break;
                            }
                        }
                    }
                    best = Math.Max(best, pairs);
                }
            }
            return best >= MinPairs ? best : 0;
        }

        // An angle difference in (-180, 180].
        static double Normalize(double degrees)
        {
            degrees %= 360;
            if (degrees > 180) degrees -= 360;
            if (degrees <= -180) degrees += 360;
            return degrees;
        }

        /// <summary>
        /// The minutiae of the first finger view of an ISO/IEC 19794-2:2005 record: a 24-byte header ("FMR\0", version,
        /// length, ...), a 4-byte view header whose last byte counts the minutiae, then 6 bytes a minutia (2 bits type +
        /// 14 bits x, 2 bits reserved + 14 bits y, angle in 360/256 degree units, quality).
        /// </summary>
        static List<Minutia> Parse(byte[] template)
        {
            if (template == null || template.Length < 28 || template[0] != 'F' || template[1] != 'M' || template[2] != 'R' || template[3] != 0)
                throw new FormatException("Not an ISO/IEC 19794-2 finger minutiae record.");
            if (template[22] < 1)
                throw new FormatException("The record holds no finger view.");
            int count = template[27];
            if (template.Length < 28 + count * 6)
                throw new FormatException("The record is shorter than its minutiae.");
            var minutiae = new List<Minutia>(count);
            for (int i = 0, p = 28; i < count; i++, p += 6)
            {
                minutiae.Add(new Minutia
                {
                    X = ((template[p] & 0x3F) << 8) | template[p + 1],
                    Y = ((template[p + 2] & 0x3F) << 8) | template[p + 3],
                    Angle = template[p + 4] * 360.0 / 256
                });
            }
            return minutiae;
        }
    }
}
