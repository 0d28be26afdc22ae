namespace BelveRa.Core.Filters;

/// <summary>
/// フィルタ仕様の計算と、結合行列プロトタイプの作成に関するユーティリティ。
/// </summary>
public static class FilterSpecification
{
    /// <summary>
    /// 共振器数の最大値。
    /// </summary>
    public const int MaxResonators = 5;

    /// <summary>
    /// 共振器数の最小値。
    /// </summary>
    public const int MinResonators = 1;

    /// <summary>
    /// 計算点数の最大値。
    /// </summary>
    public const int MaxFrequencyPoints = 10000;

    /// <summary>
    /// 計算点数の最小値。
    /// </summary>
    public const int MinFrequencyPoints = 2;

    /// <summary>
    /// 換算結果を丸める小数点以下の桁数。
    /// </summary>
    public const int Digits = 8;

    /// <summary>
    /// 周波数帯域幅 BandwidthMHz（MHz）を、比帯域 FbwPercent（%）に直す。
    /// </summary>
    public static double FbwPercentFromBandwidth(double bandwidthMHz, double centerGHz) =>
        Math.Round(bandwidthMHz / 1000.0 / centerGHz * 100.0, Digits);

    /// <summary>
    /// 比帯域 FbwPercent（%）から周波数帯域幅（MHz）を求める。
    /// </summary>
    public static double BandwidthFromFbwPercent(double fbwPercent, double centerGHz) =>
        Math.Round(centerGHz * (fbwPercent / 100.0) * 1000.0, Digits);

    /// <summary>
    /// リプル（dB）から反射損失（dB）を求める。
    /// </summary>
    public static double ReturnLossFromRipple(double rippleDb)
    {
        // q is |S21| at the ripple level; RL = −20·log10 √(1−q²), e.g. 0.1 dB ripple gives RL ≈
        // 16.43 dB.
        var q = Math.Pow(10.0, -rippleDb / 20.0);
        return Math.Round(-20.0 * Math.Log10(Math.Sqrt(1.0 - q * q)), Digits);
    }

    /// <summary>
    /// 反射損失（dB）からリプル（dB）を求める
    /// （<see cref="ReturnLossFromRipple"/> の逆変換）。
    /// </summary>
    public static double RippleFromReturnLoss(double returnLossDb)
    {
        // This has the same form with the roles swapped, since √(1−q²) is symmetric between |S11|
        // and |S21|; 16.43 dB gives back about 0.1 dB.
        var q = Math.Pow(10.0, -returnLossDb / 20.0);
        // A zero input gives q = 1 and a logarithm of 0, so the result is infinite.
        return Math.Round(-20.0 * Math.Log10(Math.Sqrt(1.0 - q * q)), Digits);
    }

    /// <summary>
    /// 共振器数 N を、1 以上 5 以下に収める。
    /// </summary>
    public static int ClampResonators(int n) => Math.Clamp(n, MinResonators, MaxResonators);

    /// <summary>
    /// 解析の計算点数 N を、2 以上 10000 以下に収める。
    /// </summary>
    public static int ClampFrequencyPoints(int n) =>
        Math.Clamp(n, MinFrequencyPoints, MaxFrequencyPoints);
}
