/*
 * Converts a coupling matrix from normalized lowpass values to bandpass values and back. Both
 * directions walk only the upper triangle and let Classify decide how each cell is mapped. Cells
 * classed as Other keep their cloned values. Each direction finishes by mirroring the upper
 * triangle onto the lower one.
 */
using System.Numerics;

namespace BelveRa.Core.Filters;

/// <summary>
/// 低域通過プロトタイプの結合行列と、帯域通過フィルタの結合行列（外部 Q・結合係数・共振周波数）とを
/// 相互に直す変換対。
/// </summary>
public static class BandpassParameterConverter
{
    private enum Element
    {
        Other,
        ExternalQ,
        Coupling,
        Resonance,
    }

    /// <summary>
    /// For size 4 (two resonators): (0,1), (0,2), (1,3) and (2,3) are external Q, (1,2) is
    /// coupling, (1,1) and (2,2) are resonance, and (0,0), (0,3) and (3,3) are left as they are.
    /// </summary>
    private static Element Classify(int i, int j, int n)
    {
        var last = n - 1;
        if (i == 0 && j != 0 && j != last)
        {
            return Element.ExternalQ;
        }
        if (i > 0 && i != last && j == last)
        {
            return Element.ExternalQ;
        }
        if (i > 0 && j > i && j != last)
        {
            return Element.Coupling;
        }
        if (i > 0 && i == j && i != last)
        {
            return Element.Resonance;
        }
        return Element.Other;
    }

    /// <summary>
    /// 低域通過プロトタイプの結合行列を、指定した比帯域 <paramref name="fbw"/>（比率）と
    /// 中心周波数 <paramref name="centerGHz"/> の帯域通過フィルタの結合行列に直す。
    /// </summary>
    public static Complex[,] ToBandpass(Complex[,] m, double centerGHz, double fbw)
    {
        var n = m.GetLength(0);
        var b = (Complex[,])m.Clone();
        for (var i = 0; i < n; i++)
        {
            for (var j = i; j < n; j++)
            {
                var v = m[i, j];
                switch (Classify(i, j, n))
                {
                    case Element.ExternalQ:
                        // A zero entry stays zero rather than being divided by. Otherwise Qe = ±1
                        // / (FBW·|M|²), with the sign taken from the real part; e.g. M = 1.2 and
                        // FBW = 0.05 give 13.889.
                        if (Complex.Abs(v) != 0)
                        {
                            var s = v.Real < 0 ? -1.0 : 1.0;
                            b[i, j] = s / fbw / Math.Pow(Complex.Abs(v), 2);
                        }
                        break;
                    case Element.Coupling:
                        b[i, j] = fbw * v;
                        break;
                    case Element.Resonance:
                        // Positive root of x² + M·FBW·x − 1 = 0 with x = f/fc, which inverts the
                        // resonance formula in ToNormalized; M = 0 gives exactly fc.
                        b[i, j] = centerGHz / 2 * (-v * fbw
                            + Complex.Sqrt(Complex.Pow(v * fbw, 2) + 4));
                        break;
                }
            }
        }
        return CouplingMatrix.Symmetrize(b);
    }

    /// <summary>
    /// 帯域通過フィルタの結合行列を、低域通過プロトタイプの結合行列に直す。
    /// <see cref="ToBandpass"/> の逆変換である。
    /// </summary>
    public static Complex[,] ToNormalized(Complex[,] b, double centerGHz, double fbw)
    {
        var n = b.GetLength(0);
        var m = (Complex[,])b.Clone();
        for (var i = 0; i < n; i++)
        {
            for (var j = i; j < n; j++)
            {
                var v = b[i, j];
                switch (Classify(i, j, n))
                {
                    case Element.ExternalQ:
                        if (Complex.Abs(v) != 0)
                        {
                            var s = v.Real < 0 ? -1.0 : 1.0;
                            // Inverse of the external Q mapping: Qe = 13.889 with FBW = 0.05 gives
                            // sqrt(1 / (13.889 × 0.05)) = sqrt(1.44) = 1.2. Only the magnitude and
                            // the sign of the real part are kept.
                            m[i, j] = s * Complex.Sqrt(1 / Complex.Abs(v) / fbw);
                        }
                        break;
                    case Element.Coupling:
                        m[i, j] = v / fbw;
                        break;
                    case Element.Resonance:
                        m[i, j] = -1.0 / fbw * (v / centerGHz - centerGHz / v);
                        break;
                }
            }
        }
        return CouplingMatrix.Symmetrize(m);
    }
}
