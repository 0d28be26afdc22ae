/*
 * Computes the lowpass prototype values g0 … g(N+1) for Butterworth and Chebyshev responses. Both
 * start with g0 = 1, and Butterworth and odd-order Chebyshev also end with 1.
 */
namespace BelveRa.Core.Filters;

/// <summary>
/// 低域通過プロトタイプの係数 g0, g1, …, g(N+1) を求める。
/// 比帯域や周波数には依存しない。
/// </summary>
public static class LowpassPrototype
{
    /// <summary>
    /// Butterworth 特性（最大平坦特性）の低域通過プロトタイプ。
    /// </summary>
    public static double[] Butterworth(int n)
    {
        if (n < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(n));
        }

        var g = new double[n + 2];
        g[0] = 1.0;
        for (var k = 1; k <= n; k++)
        {
            // e.g. n = 3 gives g1 = 2 sin 30° = 1, g2 = 2 sin 90° = 2 and g3 = 1.
            g[k] = 2.0 * Math.Sin(((2.0 * k) - 1.0) * Math.PI / 2.0 / n);
        }
        g[n + 1] = 1.0;
        return g;
    }

    /// <summary>
    /// Chebyshev 特性（リプルあり特性）の低域通過プロトタイプ。
    /// リプル（dB）の換算には定数 17.37 を使う。
    /// </summary>
    public static double[] Chebyshev(int n, double rippleDb)
    {
        if (n < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(n));
        }
        // !(x > 0) also rejects NaN; a zero ripple would make Coth divide by sinh(0) = 0.
        if (!(rippleDb > 0))
        {
            throw new ArgumentOutOfRangeException(nameof(rippleDb), "リプルは正の値にしてください。");
        }

        var a = Math.Log(Coth(rippleDb / 17.37));
        var b = Math.Sinh(a / 2.0 / n);
        var g = new double[n + 2];
        g[0] = 1.0;
        g[1] = 2.0 / b * Math.Sin(Math.PI / 2.0 / n);
        // Each g[k] divides by g[k − 1], so the values must be filled in ascending order.
        for (var k = 2; k <= n; k++)
        {
            var s = Math.Sin(((2.0 * k) - 1.0) * Math.PI / 2.0 / n);
            var s1 = Math.Sin(((2.0 * k) - 3.0) * Math.PI / 2.0 / n);
            var denom = (b * b) + Math.Pow(Math.Sin((k - 1) * Math.PI / n), 2.0);
            g[k] = 4.0 * s * s1 / denom / g[k - 1];
        }
        // Even orders end with coth²(a/4) instead of 1.
        g[n + 1] = n % 2 == 0 ? Math.Pow(Coth(a / 4.0), 2.0) : 1.0;
        return g;
    }

    /// <summary>
    /// cosh(x) / sinh(x)。
    /// </summary>
    private static double Coth(double x) => Math.Cosh(x) / Math.Sinh(x);
}
