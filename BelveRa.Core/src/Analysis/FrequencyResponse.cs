using System.Numerics;

namespace BelveRa.Core.Analysis;

/// <summary>
/// 評価した周波数ごとの S11・S21。
/// </summary>
public sealed class FrequencyResponse
{
    public FrequencyResponse(double[] frequenciesGHz, Complex[] s11, Complex[] s21)
    {
        // All three arrays must share one length, so index k refers to the same frequency in each.
        if (s11.Length != frequenciesGHz.Length || s21.Length != frequenciesGHz.Length)
        {
            throw new ArgumentException("配列の長さが一致しません。");
        }
        FrequenciesGHz = frequenciesGHz;
        S11 = s11;
        S21 = s21;
    }

    /// <summary>
    /// 評価した周波数（GHz）。
    /// </summary>
    public double[] FrequenciesGHz { get; }

    /// <summary>
    /// 周波数ごとの S11（反射）。
    /// </summary>
    public Complex[] S11 { get; }

    /// <summary>
    /// 周波数ごとの S21（透過）。
    /// </summary>
    public Complex[] S21 { get; }

    /// <summary>
    /// 評価した周波数の個数。
    /// </summary>
    public int Count => FrequenciesGHz.Length;

    /// <summary>
    /// 振幅を取り出す（S パラメータの絶対値）。
    /// </summary>
    public static double[] Magnitude(Complex[] s) => Array.ConvertAll(s, v => v.Magnitude);

    /// <summary>
    /// 大きさを dB で取り出す（20 log10 |S|）。
    /// </summary>
    public static double[] MagnitudeDb(Complex[] s) => Array.ConvertAll(s, v => 20.0 * Math.Log10(v.Magnitude));

    /// <summary>
    /// 位相を度（deg）で取り出す。
    /// </summary>
    public static double[] PhaseDeg(Complex[] s) => Array.ConvertAll(s, v => v.Phase * 180.0 / Math.PI);
}
