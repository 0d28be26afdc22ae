/*
 * Turns a coupling matrix and analysis settings into S11 and S21 on a uniform frequency grid.
 * After validating both inputs it symmetrizes the matrix. It takes the band center f0 from the
 * bandwidth and the normalizing FBW from the percent setting. For each frequency it rebuilds the
 * coefficient matrix and solves it with the complex Gauss solver. The solver's exception for a
 * singular matrix is not caught here.
 */
using System.Numerics;
using BelveRa.Core.Filters;
using BelveRa.Core.Numerics;

namespace BelveRa.Core.Analysis;

/// <summary>
/// 結合行列から S<sub>11</sub>・S<sub>21</sub> を周波数軸上で求める。
/// 各周波数で、係数行列 D（結合行列の対角に、入力・出力の節では −j、
/// 共振器の節では <c>ω = (f/f0 − f0/f) / FBW</c> を加えたもの）を作り、
/// <c>D v = [1 0 … 0]</c> を解いて v を求める。
/// <c>S11 = −(1 + 2 j v0)</c>、<c>S21 = −2 j v(N+1)</c> になる。
/// f0 は帯域の両端の周波数の相乗平均である。
/// </summary>
public static class FrequencyAnalyzer
{
    /// <summary>
    /// 周波数特性を解析する。
    /// </summary>
    /// <exception cref="ArgumentException">
    /// settings が使えないとき（<see cref="AnalysisSettings.Validate"/> が理由を返すとき）、
    /// または結合行列が 3 次以上の正方行列でないとき。
    /// </exception>
    public static FrequencyResponse Analyze(Complex[,] couplingMatrix, AnalysisSettings settings)
    {
        var settingsProblem = settings.Validate();
        if (settingsProblem is not null)
        {
            throw new ArgumentException(settingsProblem, nameof(settings));
        }

        var n = couplingMatrix.GetLength(0);
        if (n < 3 || couplingMatrix.GetLength(1) != n)
        {
            throw new ArgumentException("結合行列は 3 次以上の正方行列にしてください。", nameof(couplingMatrix));
        }

        // Only the upper triangle of the input matters, because its values are copied over the
        // lower one.
        var m = CouplingMatrix.Symmetrize(couplingMatrix);

        var halfBandwidthGHz = settings.BandwidthMHz * 0.001 / 2;
        var fs = settings.CenterFrequencyGHz - halfBandwidthGHz;
        var fe = settings.CenterFrequencyGHz + halfBandwidthGHz;
        // Geometric mean of the band edges; e.g. 2 GHz ± 50 MHz gives sqrt(1.95 × 2.05) ≈ 1.99937
        // GHz.
        var f0 = Math.Sqrt(fs * fe);
        var fbw = settings.FbwPercent / 100.0;

        var points = settings.Points;
        // Points is at least 2 after validation, so the divisor is never zero; e.g. 1 to 3 GHz
        // with 5 points gives a step of 0.5 GHz.
        var step = (settings.StopGHz - settings.StartGHz) / (points - 1);

        var frequencies = new double[points];
        var s11 = new Complex[points];
        var s21 = new Complex[points];

        // Allocated once and reused: every cell of a is overwritten at each frequency, and Solve
        // works on copies, so b keeps its single 1 at the input node.
        var a = new Complex[n, n];
        var b = new Complex[n];
        b[0] = Complex.One;

        var j = Complex.ImaginaryOne;

        for (var k = 0; k < points; k++)
        {
            var freq = settings.StartGHz + (k * step);
            var omega = 1.0 / fbw * ((freq / f0) - (f0 / freq));

            // 対角成分: 入力・出力の節は −j、共振器の節は ω を加える
            for (var row = 0; row < n; row++)
            {
                for (var column = 0; column < n; column++)
                {
                    var value = m[row, column];
                    if (row == column)
                    {
                        if (row == 0 || row == n - 1)
                        {
                            value -= j;
                        }
                        else
                        {
                            value += omega;
                        }
                    }
                    a[row, column] = value;
                }
            }

            var v = ComplexLinearAlgebra.Solve(a, b);
            frequencies[k] = freq;
            s21[k] = -2.0 * j * v[n - 1]; // v(N+1)  … 出力側の解
            s11[k] = -(1.0 + (2.0 * j * v[0])); // v0  … 入力側の解
        }

        return new FrequencyResponse(frequencies, s11, s21);
    }
}
