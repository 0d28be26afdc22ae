/*
 * Makes plotted phase curves continuous and picks axis limits for them. Unwrap adds or subtracts
 * 360° between neighbouring points according to the size of each step. RoundRange widens the
 * extremes to multiples of 180°.
 */
namespace BelveRa.Core.Analysis;

/// <summary>
/// 位相（度）のグラフで、隣り合う点の間に出る 360° の跳びをつなげる。
/// </summary>
public static class PhaseUnwrapper
{
    /// <summary>
    /// 位相（度）の一覧を、跳びのない形に直す。
    /// </summary>
    public static double[] Unwrap(double[] phaseDeg)
    {
        var result = new double[phaseDeg.Length];
        if (phaseDeg.Length == 0)
        {
            return result;
        }

        result[0] = phaseDeg[0];
        for (var i = 1; i < phaseDeg.Length; i++)
        {
            // The step comes from the raw input but is added to the previous output, so each
            // correction carries over to all later points; e.g. 175° then −175° gives d = −350 and
            // an output of 185°. A NaN input makes that point and every later point NaN.
            var d = phaseDeg[i] - phaseDeg[i - 1];

            // −270° より大きく −180° より小さい差と −340° 未満の差は +360°、340° 以上の差は −360° 補う
            if ((d is < -180 and > -270) || d < -340)
            {
                result[i] = result[i - 1] + (360.0 + d);
            }
            else if (d >= 340)
            {
                result[i] = result[i - 1] + (d - 360.0);
            }
            else
            {
                result[i] = result[i - 1] + d;
            }
        }

        return result;
    }

    /// <summary>
    /// 位相の範囲を 180° 単位に広げた、グラフの縦軸の下限と上限を返す。
    /// </summary>
    public static (double Lower, double Upper) RoundRange(double[] phi)
    {
        if (phi.Length == 0)
        {
            return (-180, 180);
        }

        var min = double.PositiveInfinity;
        var max = double.NegativeInfinity;
        foreach (var value in phi)
        {
            if (double.IsNaN(value))
            {
                continue;
            }
            if (value < min)
            {
                min = value;
            }
            if (value > max)
            {
                max = value;
            }
        }

        // min stays +∞ only when every value was NaN.
        if (double.IsInfinity(min))
        {
            return (-180, 180);
        }

        // 180° 単位に切り下げ・切り上げる
        var lower = Math.Floor(min / 180) * 180;
        var upper = Math.Ceiling(max / 180) * 180;
        // Equal limits occur when all values lie on the same multiple of 180°; e.g. all 0° gives
        // (0, 0), which is widened to (0, 180).
        if (upper <= lower)
        {
            upper = lower + 180;
        }
        return (lower, upper);
    }
}
