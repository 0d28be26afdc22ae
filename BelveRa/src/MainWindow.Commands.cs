/*
 * Handles the window's commands and UI events. These cover copying, synthesizing and analyzing the
 * coupling matrix, drawing the two S-parameter charts and setting their ranges, switching the
 * matrix between normalized and bandpass form, CSV import and export, and theme changes. Most
 * handlers first call CommitPendingEdits so that values still being typed reach the view models,
 * and then read _matrix and _settings. A successful analysis stores _response, which RenderCharts,
 * the save commands and WhenAnalyzed_CanExecute all read. Axis ranges chosen by the user are kept
 * in nullable fields that override the defaults on every redraw.
 */
using System;
using System.Numerics;
using System.Windows;
using System.Windows.Input;
using BelveRa.Controls;
using BelveRa.Core.Analysis;
using BelveRa.Core.Filters;
using BelveRa.Core.IO;
using BelveRa.Theming;
using BelveRa.ViewModels;
using BelveRa.Views;

namespace BelveRa;

public partial class MainWindow
{
    // ----- 結合行列の編集 -----

    private void CopyMatrix_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Commit first so that a cell still being edited is included in the copied text.
        CommitPendingEdits();
        try
        {
            Clipboard.SetText(_matrix.ToTabSeparatedText());
            SetStatus("結合行列をコピーしました。Excelファイルにペーストできます。", StatusKind.Info);
        }
        catch (Exception ex)
        {
            // Clipboard access can fail, for example while another process holds the clipboard, so
            // the failure is shown instead of escaping the command handler.
            ShowError("クリップボードにコピーできませんでした。\n" + ex.Message);
        }
    }

    /// <summary>
    /// Commands guarded by this check are disabled while the bandpass view is shown, because the
    /// grid then holds coupling coefficients and Q values rather than the normalized matrix.
    /// </summary>
    private void WhenNormalized_CanExecute(object sender, CanExecuteRoutedEventArgs e) =>
        e.CanExecute = !_bandpassView;

    // ----- 解析 -----

    private void Synthesize_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        CommitPendingEdits();
        try
        {
            // Synthesis reads only the settings values, and the matrix now in the grid is replaced
            // rather than read.
            Complex[,] matrix = CouplingMatrixSynthesizer.Synthesize(
                _settings.TransferFunction, _settings.NumberOfResonators, _settings.Ripple);
            _matrix.Load(matrix);
            SetStatus("結合行列が合成されました。", StatusKind.Completed);
        }
        catch (Exception ex)
        {
            ShowError("結合行列を合成できませんでした。\n" + ex.Message);
        }
    }

    /// <summary>
    /// Enables commands that need an analysis result, which is the case once Analyze has stored
    /// one.
    /// </summary>
    private void WhenAnalyzed_CanExecute(object sender, CanExecuteRoutedEventArgs e) =>
        e.CanExecute = _response != null;

    private void Analyze_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        CommitPendingEdits();

        // If the grid text cannot be parsed, its message is shown and nothing is computed.
        if (!_matrix.TryGetMatrix(out Complex[,] matrix, out string? error))
        {
            ShowError(error!);
            return;
        }

        AnalysisSettings settings = _settings.ToAnalysisSettings();

        // 解析前に設定値の整合性を検査する。
        string? problem = settings.Validate();
        if (problem != null)
        {
            ShowError(problem);
            return;
        }

        try
        {
            // If Analyze throws, _response keeps the previous result, so the charts and save
            // commands still refer to the last successful analysis.
            _response = FrequencyAnalyzer.Analyze(matrix, settings);
        }
        catch (Exception ex)
        {
            ShowError("周波数特性を計算できませんでした。\n" + ex.Message);
            return;
        }

        RenderCharts();
        // WPF rechecks CanExecute only on certain input events, so forcing a requery enables the
        // commands guarded by WhenAnalyzed_CanExecute as soon as the first result arrives.
        CommandManager.InvalidateRequerySuggested();
        SetStatus("周波数特性の解析が完了しました。", StatusKind.Completed);
    }

    // ----- グラフ描画 -----

    private void InitializeCharts()
    {
        // These ranges hold only until RenderCharts sets them from the settings. The phase chart
        // gets a second Y axis for S21, which RenderCharts later dereferences with the
        // null-forgiving operator, so this must run before any render.
        magnitudeChart.XAxis.Title = "Frequency (GHz)";
        magnitudeChart.XAxis.Range = new AxisRange(1, 10, 1);
        magnitudeChart.YAxis.Title = "S-parameters (dB)";
        magnitudeChart.YAxis.Range = new AxisRange(-80, 0, 10);

        phaseChart.XAxis.Title = "Frequency (GHz)";
        phaseChart.XAxis.Range = new AxisRange(1, 10, 1);
        phaseChart.YAxis.Title = "S11 (deg)";
        // Each phase Y axis takes the color of its series, so it reads as belonging to S11 or S21.
        phaseChart.YAxis.Color = S11Color;
        phaseChart.YAxis.Range = new AxisRange(-180, 180, 30);
        phaseChart.Y2Axis = new ChartAxis { Title = "S21 (deg)", Color = S21Color, Range = new AxisRange(-180, 180, 30) };
    }

    /// <summary>振幅特性のデータ（S11, S21）。「リニア表示」がチェックされている場合はリニア値。</summary>
    private (double[] S11, double[] S21) MagnitudeData(FrequencyResponse r) =>
        linearMagnitudeCheck.IsChecked == true
            ? (FrequencyResponse.Magnitude(r.S11), FrequencyResponse.Magnitude(r.S21))
            : (FrequencyResponse.MagnitudeDb(r.S11), FrequencyResponse.MagnitudeDb(r.S21));

    /// <summary>位相特性のデータ（S11, S21）。「連続表示」がチェックされている場合は位相を連続化する。</summary>
    private (double[] S11, double[] S21) PhaseData(FrequencyResponse r)
    {
        double[] s11 = FrequencyResponse.PhaseDeg(r.S11);
        double[] s21 = FrequencyResponse.PhaseDeg(r.S21);
        return continuousPhaseCheck.IsChecked == true
            ? (PhaseUnwrapper.Unwrap(s11), PhaseUnwrapper.Unwrap(s21))
            : (s11, s21);
    }

    /// <summary>横軸の初期表示範囲。開始・終了周波数と間隔（範囲の1/5）を小数点以下1桁に丸める。</summary>
    private AxisRange DefaultFrequencyRange()
    {
        // Example: a start of 1.04 GHz and a stop of 9.96 GHz give 1.0 to 10.0, with a step of
        // Math.Round(9.0 / 5, 1) = 1.8.
        double start = Math.Round(_settings.StartFrequency, 1);
        double stop = Math.Round(_settings.StopFrequency, 1);
        // Rounding can collapse a narrow band, for example 1.02 to 1.04 both become 1.0, so the
        // unrounded limits are used instead.
        if (stop <= start)
        {
            start = _settings.StartFrequency;
            stop = _settings.StopFrequency;
        }
        double step = Math.Round((stop - start) / 5, 1);
        // With 1.02 to 1.04 the step 0.004 rounds to 0, so NiceInterval picks a step for the 0.02
        // span instead.
        if (step <= 0)
        {
            step = SParameterChart.NiceInterval(stop - start);
        }
        return new AxisRange(start, stop, step);
    }

    /// <summary>位相特性の縦軸の初期表示範囲。<paramref name="continuous"/> は位相を連続表示しているか。</summary>
    private static AxisRange DefaultPhaseRange(double[] phase, bool continuous)
    {
        double min, max;
        if (!continuous)
        {
            // The fixed range gives a step of 360 / 6 = 60 degrees.
            min = -180;
            max = 180;
        }
        else
        {
            (min, max) = PhaseUnwrapper.RoundRange(phase);
        }
        // The step is rounded to whole degrees. A span of 2 gives 2 / 6 ≈ 0.33, which rounds to 0
        // and falls through to NiceInterval.
        double step = Math.Round((max - min) / 6);
        if (step <= 0)
        {
            step = SParameterChart.NiceInterval(max - min);
        }
        return new AxisRange(min, max, step);
    }

    private void RenderCharts()
    {
        // There is nothing to draw before the first successful analysis.
        if (_response == null)
        {
            return;
        }
        FrequencyResponse r = _response;
        double[] f = r.FrequenciesGHz;
        // This is computed once and used by both charts unless the user has set an X range for
        // either one.
        AxisRange defaultX = DefaultFrequencyRange();

        // 振幅特性
        bool linear = linearMagnitudeCheck.IsChecked == true;
        (double[] m11, double[] m21) = MagnitudeData(r);
        magnitudeChart.Series.Clear();
        magnitudeChart.Series.Add(new ChartSeries("S11", S11Color, f, m11, false));
        magnitudeChart.Series.Add(new ChartSeries("S21", S21Color, f, m21, false));
        magnitudeChart.YAxis.Title = linear ? "S-parameters" : "S-parameters (dB)";
        // A range stored from the range dialog wins over the default, so redraws after a theme
        // change keep the user's view until the field is cleared.
        magnitudeChart.XAxis.Range = _magnitudeX ?? defaultX;
        // The defaults differ by mode: linear magnitudes are shown from 0 to 1, and dB values from
        // -80 to 0.
        magnitudeChart.YAxis.Range = _magnitudeY ?? (linear ? new AxisRange(0, 1, 0.1) : new AxisRange(-80, 0, 10));
        magnitudeChart.Refresh();

        // 位相特性
        bool continuous = continuousPhaseCheck.IsChecked == true;
        (double[] p11, double[] p21) = PhaseData(r);
        phaseChart.Series.Clear();
        phaseChart.Series.Add(new ChartSeries("S11", S11Color, f, p11, false));
        phaseChart.Series.Add(new ChartSeries("S21", S21Color, f, p21, true));
        phaseChart.XAxis.Range = _phaseX ?? defaultX;
        // Each phase axis gets its default from its own series, so S11 and S21 can have different
        // unwrapped ranges.
        phaseChart.YAxis.Range = _phaseY1 ?? DefaultPhaseRange(p11, continuous);
        // Y2Axis is created in InitializeCharts, which the constructor calls before any render can
        // happen.
        phaseChart.Y2Axis!.Range = _phaseY2 ?? DefaultPhaseRange(p21, continuous);
        phaseChart.Refresh();
    }

    // ----- 表示項目の切り替え -----

    private void LinearMagnitudeCheck_Click(object sender, RoutedEventArgs e)
    {
        // Switching between dB and linear changes the value scale, so stored ranges would no
        // longer fit, and clearing them makes RenderCharts use the defaults for the new mode.
        _magnitudeX = _magnitudeY = null;
        RenderCharts();
    }

    private void ContinuousPhaseCheck_Click(object sender, RoutedEventArgs e)
    {
        // Toggling unwrapping can move phase values far outside the previous range, so all three
        // stored phase ranges are dropped.
        _phaseX = _phaseY1 = _phaseY2 = null;
        RenderCharts();
    }

    // ----- 表示範囲の設定 -----

    private void MagnitudeRange_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        chartTabs.SelectedIndex = 0;   // ダイアログは該当するグラフのタブを前面にしてから開く
        // The dialog starts from the chart's current ranges, whether they are defaults or earlier
        // user choices.
        var dialog = new AxisRangeDialog("グラフの表示範囲", magnitudeChart.XAxis.Range, magnitudeChart.YAxis.Range)
        {
            Owner = this,
        };
        if (dialog.ShowDialog() == true)
        {
            // These are stored so later redraws keep them instead of recomputing the defaults.
            _magnitudeX = dialog.XRange;
            _magnitudeY = dialog.YRange;
            magnitudeChart.XAxis.Range = dialog.XRange;
            magnitudeChart.YAxis.Range = dialog.YRange;
            magnitudeChart.Refresh();
            SetStatus("グラフの表示範囲が変更されました。", StatusKind.Graph);
        }
    }

    private void S11PhaseRange_Executed(object sender, ExecutedRoutedEventArgs e) => ChangePhaseRange(false);

    private void S21PhaseRange_Executed(object sender, ExecutedRoutedEventArgs e) => ChangePhaseRange(true);

    private void ChangePhaseRange(bool secondary)
    {
        // The value true edits the S21 axis (Y2Axis), and false edits the S11 axis.
        chartTabs.SelectedIndex = 1;
        ChartAxis yAxis = secondary ? phaseChart.Y2Axis! : phaseChart.YAxis;
        var dialog = new AxisRangeDialog(secondary ? "S21のグラフの表示範囲" : "S11のグラフの表示範囲",
            phaseChart.XAxis.Range, yAxis.Range)
        {
            Owner = this,
        };
        if (dialog.ShowDialog() == true)
        {
            // Both phase series share one X axis, so either dialog updates _phaseX.
            _phaseX = dialog.XRange;
            if (secondary)
            {
                _phaseY2 = dialog.YRange;
            }
            else
            {
                _phaseY1 = dialog.YRange;
            }
            phaseChart.XAxis.Range = dialog.XRange;
            // yAxis is the chart's own axis object, so assigning its Range changes the chart
            // directly.
            yAxis.Range = dialog.YRange;
            phaseChart.Refresh();
            SetStatus("グラフの表示範囲が変更されました。", StatusKind.Graph);
        }
    }

    // ----- グラフの画像をコピー -----

    private void CopyChartImage_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Any parameter other than the string "phase", null included, copies the magnitude chart.
        SParameterChart chart = e.Parameter is "phase" ? phaseChart : magnitudeChart;
        try
        {
            Clipboard.SetImage(chart.RenderToBitmap(2));
            SetStatus("グラフを画像としてコピーしました。", StatusKind.Info);
        }
        catch (Exception ex)
        {
            ShowError("グラフをコピーできませんでした。\n" + ex.Message);
        }
    }

    private void ShowMagnitude_Executed(object sender, ExecutedRoutedEventArgs e) => chartTabs.SelectedIndex = 0;

    private void ShowPhase_Executed(object sender, ExecutedRoutedEventArgs e) => chartTabs.SelectedIndex = 1;

    // ----- 規格化結合行列 / 結合係数表示 -----

    private void BandpassRadio_Checked(object sender, RoutedEventArgs e)
    {
        // _ready ignores events raised while the constructor builds the window, and _switchingView
        // ignores the change made by SetViewRadio. _bandpassView skips a repeated Checked event
        // when the view is already bandpass.
        if (!_ready || _switchingView || _bandpassView)
        {
            return;
        }
        CommitPendingEdits();
        // The grid must parse before conversion; otherwise the radio selection is put back without
        // converting, so the display and the flag stay in step.
        if (!_matrix.TryGetMatrix(out Complex[,] normalized, out string? error))
        {
            ShowError(error!);
            SetViewRadio(bandpass: false);
            return;
        }
        // Fbw is divided by 100 before conversion, so 5 becomes 0.05. The settings panel is locked
        // next so that converting back uses the same center frequency and Fbw.
        _matrix.Load(BandpassParameterConverter.ToBandpass(normalized, _settings.CenterFrequency, _settings.Fbw / 100.0));
        _bandpassView = true;
        settingsPanel.IsEnabled = false;
        // This re-evaluates WhenNormalized_CanExecute, so commands that need the normalized matrix
        // are disabled at once.
        CommandManager.InvalidateRequerySuggested();
        SetStatus("結合係数・外部Q値・共振周波数を表示しています。", StatusKind.Info);
    }

    private void NormalizedRadio_Checked(object sender, RoutedEventArgs e)
    {
        if (!_ready || _switchingView || !_bandpassView)
        {
            return;
        }
        CommitPendingEdits();
        if (!_matrix.TryGetMatrix(out Complex[,] bandpass, out string? error))
        {
            ShowError(error!);
            SetViewRadio(bandpass: true);
            return;
        }
        // The inverse conversion with the same center frequency and Fbw restores normalized
        // values, after which the settings panel becomes editable again.
        _matrix.Load(BandpassParameterConverter.ToNormalized(bandpass, _settings.CenterFrequency, _settings.Fbw / 100.0));
        _bandpassView = false;
        settingsPanel.IsEnabled = true;
        CommandManager.InvalidateRequerySuggested();
        SetStatus("規格化結合行列を表示しています。", StatusKind.Info);
    }

    /// <summary>ラジオボタンの選択を、Checked ハンドラーを働かせずに設定する。</summary>
    /// <param name="bandpass">結合係数・外部 Q値表示を選ぶ場合 true、規格化結合行列を選ぶ場合 false。</param>
    private void SetViewRadio(bool bandpass)
    {
        // The flag is reset in finally, so an exception from a Checked handler cannot leave both
        // radio handlers disabled for good.
        _switchingView = true;
        try
        {
            if (bandpass)
            {
                bandpassRadio.IsChecked = true;
            }
            else
            {
                normalizedRadio.IsChecked = true;
            }
        }
        finally
        {
            _switchingView = false;
        }
    }

    // ----- ファイル -----

    private void ImportMatrix_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        CommitPendingEdits();
        var dialog = new Microsoft.Win32.OpenFileDialog { Filter = CsvFilter, Title = "開くファイルを選択してください" };
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }
        Complex[,] matrix;
        try
        {
            matrix = CouplingMatrixCsv.Read(dialog.FileName);
        }
        catch (System.IO.InvalidDataException ex)
        {
            // Format problems reported as InvalidDataException are shown unchanged, while other
            // failures such as I/O errors get a general prefix.
            ShowError(ex.Message);
            return;
        }
        catch (Exception ex)
        {
            ShowError("結合行列の読み込みに失敗しました。\n" + ex.Message);
            return;
        }
        // 共振器段数は行列から取得する。5段を超える行列は読み込まない。
        int resonators = matrix.GetLength(0) - 2;
        if (resonators > FilterSpecification.MaxResonators)
        {
            int size = 7;
            ShowError($"BelveRa で読み込める結合行列は {size}×{size}（共振器 5 段）までです。");
            return;
        }
        // The matrix is loaded before NumberOfResonators is set, so Settings_PropertyChanged finds
        // _matrix.Size already equal to resonators + 2 and does not reset the imported values.
        _matrix.Load(matrix);
        _settings.NumberOfResonators = resonators;
        SetStatus("結合行列が正しく読み込まれました。", StatusKind.Saved);
    }

    private void ExportMatrix_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        CommitPendingEdits();
        if (!_matrix.TryGetMatrix(out Complex[,] matrix, out string? error))
        {
            ShowError(error!);
            return;
        }
        // The default name follows the view, and the file receives whatever the grid holds,
        // whether normalized or bandpass values.
        string? path = AskSavePath(_bandpassView ? "結合係数・外部Q値.csv" : "結合行列.csv");
        if (path == null)
        {
            return;
        }
        try
        {
            CouplingMatrixCsv.Write(path, matrix);
            SetStatus("結合行列が書き出されました。", StatusKind.Saved);
        }
        catch (Exception ex)
        {
            ShowError("結合行列の書き出しに失敗しました。\n" + ex.Message);
        }
    }

    private void SaveMagnitude_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        if (_response == null)
        {
            return;
        }
        string? path = AskSavePath("振幅特性.csv");
        if (path == null)
        {
            return;
        }
        bool linear = linearMagnitudeCheck.IsChecked == true;
        (double[] s11, double[] s21) = MagnitudeData(_response);
        // The headers and the values both follow the linear checkbox, so the file matches the
        // chart as drawn.
        SaveResponse(path, linear ? ["Freq.(GHz)", "|S11|", "|S21|"] : ["Freq.(GHz)", "S11(dB)", "S21(dB)"], s11, s21);
    }

    private void SavePhase_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        if (_response == null)
        {
            return;
        }
        string? path = AskSavePath("位相特性.csv");
        if (path == null)
        {
            return;
        }
        (double[] s11, double[] s21) = PhaseData(_response);
        // Phase values are unwrapped when the continuous checkbox is set, the same as in the
        // chart.
        SaveResponse(path, ["Freq.(GHz)", "S11(deg)", "S21(deg)"], s11, s21);
    }

    private void SaveResponse(string path, string[] headers, double[] s11, double[] s21)
    {
        try
        {
            // _response is not null here because both callers return early when it is.
            ResponseCsv.Write(path, headers, _response!.FrequenciesGHz, s11, s21);
            SetStatus("ファイルに保存されました。", StatusKind.Saved);
        }
        catch (Exception ex)
        {
            ShowError("ファイルに保存できませんでした。\n" + ex.Message);
        }
    }

    private string? AskSavePath(string defaultName)
    {
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = CsvFilter,
            Title = "保存先のファイルを選択してください",
            FileName = defaultName,
            DefaultExt = ".csv",
            AddExtension = true,
            OverwritePrompt = true,
        };
        // Returns null when the dialog is cancelled, and callers then do nothing.
        return dialog.ShowDialog(this) == true ? dialog.FileName : null;
    }

    // ----- ヘルプ・終了 -----

    private void OnThemeChanged(object? sender, EventArgs e)
    {
        // ChartColors is read from ThemeManager.IsDark on each access, so this picks up the new
        // theme.
        ChartPalette palette = ChartColors;
        magnitudeChart.Palette = palette;
        phaseChart.Palette = palette;
        phaseChart.YAxis.Color = palette.S11;
        if (phaseChart.Y2Axis != null)
        {
            phaseChart.Y2Axis.Color = palette.S21;
        }
        if (_response != null)
        {
            RenderCharts();   // 系列の色を新しい配色で作り直す
        }
        else
        {
            // Without a result there are no series to rebuild, so only the axes are redrawn with
            // the new palette.
            magnitudeChart.Refresh();
            phaseChart.Refresh();
        }

        // Menu check marks show the selected mode, while the toggle's tooltip follows the
        // effective theme, which can be dark in System mode.
        themeSystemItem.IsChecked = ThemeManager.Mode == ThemeMode.System;
        themeLightItem.IsChecked = ThemeManager.Mode == ThemeMode.Light;
        themeDarkItem.IsChecked = ThemeManager.Mode == ThemeMode.Dark;
        themeToggleButton.ToolTip = ThemeManager.IsDark ? "ライトモードに切り替え" : "ダークモードに切り替え";
    }

    private void ThemeToggle_Click(object sender, RoutedEventArgs e) =>
        ThemeManager.SetMode(ThemeManager.IsDark ? ThemeMode.Light : ThemeMode.Dark);

    private void ThemeSystem_Click(object sender, RoutedEventArgs e) => ThemeManager.SetMode(ThemeMode.System);

    private void ThemeLight_Click(object sender, RoutedEventArgs e) => ThemeManager.SetMode(ThemeMode.Light);

    private void ThemeDark_Click(object sender, RoutedEventArgs e) => ThemeManager.SetMode(ThemeMode.Dark);

    private void ShowAbout_Executed(object sender, ExecutedRoutedEventArgs e) => new AboutDialog { Owner = this }.ShowDialog();

    private void Exit_Executed(object sender, ExecutedRoutedEventArgs e) => Close();
}
