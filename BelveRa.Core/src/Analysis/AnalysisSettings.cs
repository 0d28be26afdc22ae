/*
 * Checks the analysis settings in a fixed order and returns the message for the first rule that
 * fails, or null when every rule passes; Analyze throws with that message.
 */
using BelveRa.Core.Filters;

namespace BelveRa.Core.Analysis;

/// <summary>
/// 周波数特性を解析するときの設定。
/// 周波数の単位は、中心周波数・スタート周波数・ストップ周波数が GHz、
/// 周波数帯域幅が MHz、比帯域が % である。
/// </summary>
public sealed record AnalysisSettings(
    double CenterFrequencyGHz,
    double BandwidthMHz,
    double FbwPercent,
    double StartGHz,
    double StopGHz,
    int Points)
{
    /// <summary>
    /// 解析の前に設定を確かめる。
    /// </summary>
    /// <returns>
    /// 使えないときはその理由を伝える文、使えるときは null。
    /// </returns>
    public string? Validate()
    {
        // Written as !(x > 0) so that NaN fails too; a plain x <= 0 test would let NaN through.
        if (!(CenterFrequencyGHz > 0))
        {
            return "中心周波数は正の値にしてください。";
        }
        if (!(BandwidthMHz > 0))
        {
            return "周波数帯域幅は正の値にしてください。";
        }
        // Half the bandwidth in GHz must stay below the center so that the lower band edge stays
        // positive; e.g. 100 MHz at 2 GHz gives 0.05 < 2 and passes.
        if (BandwidthMHz / 1000.0 / 2 >= CenterFrequencyGHz)
        {
            return "周波数帯域幅が中心周波数に対して広すぎます。";
        }
        if (!(FbwPercent > 0))
        {
            return "比帯域は正の値にしてください。";
        }
        if (!(StartGHz > 0))
        {
            return "スタート周波数は正の値にしてください。";
        }
        if (!(StopGHz > StartGHz))
        {
            return "ストップ周波数はスタート周波数より大きくしてください。";
        }
        if (Points < FilterSpecification.MinFrequencyPoints)
        {
            return "計算点数は 2 以上にしてください。";
        }
        return null;
    }
}
