/*
 * Holds the analysis inputs the user edits and turns them into AnalysisSettings. Each setter
 * checks its value first. The resonator count is clamped and announced through Notice. The
 * frequencies, ripple and bandwidth must be positive and finite, or the setter throws. A change of
 * transfer function also announces IsLossEditable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BelveRa.Core.Analysis;
using BelveRa.Core.Filters;
using BelveRa.Core.Models;

namespace BelveRa.ViewModels;

/// <summary>解析条件の入力欄（伝達関数・共振器数・リップル・周波数）。</summary>
public sealed class FilterSettingsViewModel : ObservableObject
{
    /// <summary>解析の計算点数。</summary>
    private const int Points = 1001;

    /// <summary>
    /// The defaults form valid settings: 5 % of 2 GHz yields a bandwidth of 100, and the 1.8 to 2.2
    /// GHz sweep keeps start below stop.
    /// </summary>
    private TransferFunction _transferFunction = TransferFunction.Chebyshev;
    private int _numberOfResonators = 4;
    private double _ripple = 0.1;
    private double _centerFrequency = 2.0;
    private double _fbw = 5.0;
    private double _startFrequency = 1.8;
    private double _stopFrequency = 2.2;

    /// <summary>共振器数を範囲内に収めたときなど、利用者に知らせる文。</summary>
    public event Action<string>? Notice;

    public IReadOnlyList<TransferFunction> TransferFunctions { get; } = Enum.GetValues<TransferFunction>();

    public TransferFunction TransferFunction
    {
        get => _transferFunction;
        set
        {
            // IsLossEditable is announced only when the function actually changed.
            if (SetProperty(ref _transferFunction, value))
            {
                OnPropertyChanged(nameof(IsLossEditable));
            }
        }
    }

    /// <summary>リップルを入力できるか（Butterworth の合成はリップルを使わない）。</summary>
    public bool IsLossEditable => TransferFunction == TransferFunction.Chebyshev;

    public int NumberOfResonators
    {
        get => _numberOfResonators;
        set
        {
            int clamped = FilterSpecification.ClampResonators(value);
            // The notice is raised before PropertyChanged; when the clamped value equals the
            // current one, only the notice appears. For example, 9 becomes the maximum of 5.
            if (clamped != value)
            {
                Notice?.Invoke($"共振器数は {FilterSpecification.MinResonators}〜{FilterSpecification.MaxResonators} の範囲で指定してください。{clamped} にしました。");
            }
            SetProperty(ref _numberOfResonators, clamped);
        }
    }

    /// <summary>リップル（dB）。</summary>
    public double Ripple
    {
        get => _ripple;
        set => SetPositive(ref _ripple, value, "リップル");
    }

    /// <summary>中心周波数（GHz）。</summary>
    public double CenterFrequency
    {
        get => _centerFrequency;
        set => SetPositive(ref _centerFrequency, value, "中心周波数");
    }

    /// <summary>比帯域（%）。</summary>
    public double Fbw
    {
        get => _fbw;
        set => SetPositive(ref _fbw, value, "比帯域幅");
    }

    /// <summary>解析の開始周波数（GHz）。</summary>
    public double StartFrequency
    {
        get => _startFrequency;
        set => SetPositive(ref _startFrequency, value, "開始周波数");
    }

    /// <summary>解析の終了周波数（GHz）。</summary>
    public double StopFrequency
    {
        get => _stopFrequency;
        set => SetPositive(ref _stopFrequency, value, "終了周波数");
    }

    /// <summary>
    /// Bandwidth is derived from the percentage and the centre frequency (5 % of 2 gives 100); the
    /// order of start and stop is checked by AnalysisSettings.Validate, not here.
    /// </summary>
    public AnalysisSettings ToAnalysisSettings() => new(
        CenterFrequency,
        FilterSpecification.BandwidthFromFbwPercent(Fbw, CenterFrequency),
        Fbw,
        StartFrequency,
        StopFrequency,
        Points);

    /// <summary>正の有限な値だけを受け付ける。そうでなければ例外を投げ、元の値を残す。</summary>
    private void SetPositive(ref double field, double value, string name, [CallerMemberName] string? propertyName = null)
    {
        // !(value > 0) rejects zero, negatives and NaN; IsInfinity then rejects positive infinity.
        // Throwing before SetProperty leaves the old value in place and raises no event.
        if (!(value > 0) || double.IsInfinity(value))
        {
            throw new ArgumentException($"{name}は正の値にしてください。");
        }
        // propertyName comes from the calling setter through CallerMemberName, so the event names,
        // for example, Ripple rather than SetPositive.
        SetProperty(ref field, value, propertyName);
    }
}
