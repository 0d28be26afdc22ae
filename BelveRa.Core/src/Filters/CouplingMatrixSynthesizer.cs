/*
 * Builds a coupling matrix by choosing a lowpass prototype for the requested response and passing
 * its g values to CouplingMatrix.FromPrototype.
 */
using System.Numerics;

namespace BelveRa.Core.Filters;

/// <summary>
/// 周波数特性の方式で、結合行列の合成に使う低域通過プロトタイプの特性関数。
/// </summary>
public enum TransferFunction
{
    Chebyshev,
    Butterworth,
}

/// <summary>
/// 共振器数と周波数特性から、`g0,g1,…,g(N+1)` の系列を求めて結合行列を作る。
/// </summary>
public static class CouplingMatrixSynthesizer
{
    /// <summary>
    /// 結合行列を合成する。
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// function が決められた特性関数ではないとき、resonators が整数 1 以上でないときなど。
    /// </exception>
    public static Complex[,] Synthesize(TransferFunction function, int resonators, double rippleDb)
    {
        // rippleDb is used only for Chebyshev. An enum value outside the two named ones throws
        // here, and resonators below 1 throw inside LowpassPrototype.
        var g = function switch
        {
            TransferFunction.Chebyshev => LowpassPrototype.Chebyshev(resonators, rippleDb),
            TransferFunction.Butterworth => LowpassPrototype.Butterworth(resonators),
            _ => throw new ArgumentOutOfRangeException(nameof(function)),
        };
        return CouplingMatrix.FromPrototype(g);
    }
}
