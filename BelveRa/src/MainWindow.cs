/*
 * Holds the main window's state and wiring. The constructor connects the settings and matrix view
 * models to the form and grid, then sets up theme handling, and sets _ready last so handlers
 * ignore earlier events. The settings form handlers push typed text into bindings and revert
 * invalid input, and CommitPendingEdits does the same for command handlers. The grid's columns are
 * generated from the matrix size, with per-cell styles for locked and invalid cells, and edits are
 * limited to numeric characters and editable cells.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelveRa.Controls;
using BelveRa.Core.Analysis;
using BelveRa.Core.Filters;
using BelveRa.Theming;
using BelveRa.ViewModels;

namespace BelveRa;

public partial class MainWindow
{
    private const string CsvFilter = "CSVファイル (*.csv)|*.csv|すべてのファイル (*.*)|*.*";

    /// <summary>初期化（ctor）の途中で各イベントが発生するための防御。</summary>
    private bool _ready;

    /// <summary>結合行列の表示が「結合係数・外部Q値」であるか。</summary>
    private bool _bandpassView;

    /// <summary>ラジオボタンの対を操作で設定中は <see cref="BandpassRadio_Checked"/>/<see cref="NormalizedRadio_Checked"/> を無視する。</summary>
    private bool _switchingView;

    /// <summary>設定の通知を表示した直後の設定変更では、<see cref="Settings_PropertyChanged"/> で状態表示を上書きしない。</summary>
    private bool _noticeShown;

    // 解析結果。解析を実行したときだけ更新される。
    // 表示範囲は利用者が設定したもの（null は初期表示範囲）。
    private FrequencyResponse? _response;
    /// <summary>
    /// Each field stays null until the user sets it in a range dialog, and it is cleared when its
    /// chart's display checkbox changes.
    /// </summary>
    private AxisRange? _magnitudeX, _magnitudeY;
    private AxisRange? _phaseX, _phaseY1, _phaseY2;

    /// <summary>現在のテーマに合わせたグラフの配色。</summary>
    private static ChartPalette ChartColors => ThemeManager.IsDark ? ChartPalette.Dark : ChartPalette.Light;
    /// <summary>
    /// Computed on each read, so the colors follow the current theme rather than the one at
    /// startup.
    /// </summary>
    private static System.Windows.Media.Color S11Color => ChartColors.S11;
    private static System.Windows.Media.Color S21Color => ChartColors.S21;

    private readonly FilterSettingsViewModel _settings = new();
    private readonly CouplingMatrixViewModel _matrix = new();

    public MainWindow()
    {
        InitializeComponent();
        System.Windows.Rect area = SystemParameters.WorkArea;
        // The window takes three quarters of the work area but is never smaller than its minimum
        // size; a 1920-pixel-wide area gives 1440.
        Width = Math.Max(MinWidth, area.Width * 3 / 4);
        Height = Math.Max(MinHeight, area.Height * 3 / 4);
        settingsForm.DataContext = _settings;
        _settings.PropertyChanged += Settings_PropertyChanged;
        // The flag makes Settings_PropertyChanged skip its generic status message once, so this
        // notice stays visible.
        _settings.Notice += message =>
        {
            SetStatus(message, StatusKind.Info);
            _noticeShown = true;
        };
        matrixGrid.ItemsSource = _matrix.Rows;
        // Subscribed before Reset, so the first Reset already builds the grid columns.
        _matrix.SizeChanged += (_, _) => RebuildMatrixColumns();
        _matrix.Reset(_settings.NumberOfResonators + 2);
        InitializeCharts();

        ThemeManager.WatchSystemTheme(this);
        ThemeManager.ThemeChanged += OnThemeChanged;
        // ThemeChanged is a static event, so without unsubscribing, the closed window would stay
        // referenced and keep receiving theme changes.
        Closed += (_, _) => ThemeManager.ThemeChanged -= OnThemeChanged;
        // Applies the palette and the menu check states once at startup.
        OnThemeChanged(null, EventArgs.Empty);

        _ready = true;
    }

    // ----- ステータスバー・メッセージ -----

    private enum StatusKind { Info, Completed, Saved, Graph }

    private void SetStatus(string text, StatusKind kind)
    {
        statusText.Text = text;
        // A resource reference is used so the background follows theme changes; Graph reuses the
        // Status.Info brush and Info maps to Status.Idle.
        statusBar.SetResourceReference(BackgroundProperty, kind switch
        {
            StatusKind.Completed => "Status.Done",
            StatusKind.Saved => "Status.Saved",
            StatusKind.Graph => "Status.Info",
            _ => "Status.Idle",
        });
    }

    private void ShowError(string message) => MessageBox.Show(this, message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);

    // ----- 解析条件 -----

    private void Settings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // 共振器数が変わったときだけ結合行列の大きさを合わせる。
        if (!_ready)
        {
            return;
        }
        if (e.PropertyName == nameof(FilterSettingsViewModel.NumberOfResonators))
        {
            int size = _settings.NumberOfResonators + 2;   // 結合行列は共振器数にソースと負荷を加えた大きさ
            // The matrix is reset only on a real size change, so a matrix that already has the
            // right size keeps its values.
            if (_matrix.Size != size)
            {
                _matrix.Reset(size);
            }
        }
        // The resize above still runs after a notice; only the status text is skipped, and the
        // flag is used up by this one change.
        if (_noticeShown)
        {
            _noticeShown = false;   // 通知の直後の変更では状態表示を上書きしない
            return;
        }
        // IsLossEditable の変更では状態表示を更新しない。
        if (e.PropertyName != nameof(FilterSettingsViewModel.IsLossEditable))
        {
            SetStatus("設定が更新されました。", StatusKind.Info);
        }
    }

    /// <summary>フォーカスを得た入力欄の Tag（「見出し|説明」）を説明欄に表示する。</summary>
    private void SettingsForm_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (e.NewFocus is FrameworkElement element && element.Tag is string description)
        {
            // Only the first '|' splits: a Tag "A|B" shows A as the title and B as the text, and
            // without '|' the whole tag is the title and the text is cleared.
            int separator = description.IndexOf('|');
            descriptionTitle.Text = separator < 0 ? description : description[..separator];
            descriptionText.Text = separator < 0 ? string.Empty : description[(separator + 1)..];
        }
    }

    /// <summary>テキスト編集中の Enter で入力値を確定し、不正な値なら元の値に戻す。</summary>
    private void SettingsForm_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || e.OriginalSource is not TextBox box)
        {
            return;
        }
        // Pushes the typed text to the view model now rather than waiting for the binding's usual
        // trigger.
        box.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        RevertIfInvalid(box);
        box.SelectAll();
        // Marked handled so that Enter goes no further than this text box.
        e.Handled = true;
    }

    /// <summary>フォーカスが外れた入力欄の値が不正なら元の値に戻す。</summary>
    private void SettingsForm_LostFocus(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is TextBox box)
        {
            RevertIfInvalid(box);
        }
    }

    private void RevertIfInvalid(TextBox box)
    {
        if (Validation.GetHasError(box))
        {
            string? message = Validation.GetErrors(box).FirstOrDefault()?.ErrorContent?.ToString();
            // UpdateTarget copies the source value back into the box, replacing the rejected text.
            box.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
            SetStatus(string.IsNullOrEmpty(message) ? "入力値が正しくないため元の値に戻しました。" : message + "（元の値に戻しました）", StatusKind.Info);
        }
    }

    /// <summary>利用者が編集中の値はまだソースに反映されていない。解析・コピー・保存の
    /// 前に設定欄と結合行列の編集中の値を確定させる。</summary>
    private void CommitPendingEdits()
    {
        // Only a text box inside the settings form is committed; focus anywhere else leaves the
        // form alone.
        if (Keyboard.FocusedElement is TextBox box && settingsForm.IsAncestorOf(box))
        {
            box.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            RevertIfInvalid(box);
        }
        // Commits both the cell and the row, so the typed value reaches the row view model before
        // the matrix is read.
        matrixGrid.CommitEdit(DataGridEditingUnit.Row, true);
    }

    // ----- 結合行列表 -----

    private void RebuildMatrixColumns()
    {
        // Columns are rebuilt from scratch because their bindings name fixed cell indices.
        matrixGrid.Columns.Clear();
        int size = _matrix.Size;
        var cellStyle = (Style)FindResource("MatrixCellText");
        var editingStyle = (Style)FindResource("MatrixCellEditor");
        // 列ごとに既定の DataGridCell スタイルを基にしたスタイルを作り、編集不可・入力エラーのセルの色を付ける。
        // 色は DynamicResource で参照するのでテーマを切り替えても追従する。
        var defaultCell = (Style)FindResource(typeof(DataGridCell));
        for (int column = 0; column < size; column++)
        {
            // Each column needs its own style because its triggers bind to that column's cell
            // index, and basing it on the default cell style keeps the theme's look.
            var cellStyleWithTriggers = new Style(typeof(DataGridCell), defaultCell);
            var lockedTrigger = new DataTrigger { Binding = new System.Windows.Data.Binding($"Cells[{column}].IsReadOnly"), Value = true };
            lockedTrigger.Setters.Add(new Setter(BackgroundProperty, new System.Windows.DynamicResourceExtension("LockedCell.Back")));
            lockedTrigger.Setters.Add(new Setter(ForegroundProperty, new System.Windows.DynamicResourceExtension("LockedCell.Text")));
            var errorTrigger = new DataTrigger { Binding = new System.Windows.Data.Binding($"Cells[{column}].HasError"), Value = true };
            errorTrigger.Setters.Add(new Setter(BackgroundProperty, new System.Windows.DynamicResourceExtension("ErrorCell.Back")));
            cellStyleWithTriggers.Triggers.Add(lockedTrigger);   // 後に追加したトリガーが優先される（入力エラーの背景色が勝つ）
            cellStyleWithTriggers.Triggers.Add(errorTrigger);

            // The Text binding and both triggers use the same index, so column i shows and colors
            // Cells[i].
            matrixGrid.Columns.Add(new DataGridTextColumn
            {
                Header = CouplingMatrixViewModel.ColumnHeaderOf(column, size),
                Binding = new System.Windows.Data.Binding($"Cells[{column}].Text"),
                ElementStyle = cellStyle,
                EditingElementStyle = editingStyle,
                CellStyle = cellStyleWithTriggers,
                MinWidth = 90,
                Width = DataGridLength.Auto,
            });
        }
    }

    /// <summary>読み取り専用のセルは編集を始めない。
    /// 編集可/不可は <see cref="MatrixRowViewModel.Cells"/> の IsReadOnly に持たせている。</summary>
    private void MatrixGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        // Relies on column order matching cell order, as RebuildMatrixColumns creates them;
        // IndexOf returns -1 for an unknown column, which lets the edit proceed.
        int column = matrixGrid.Columns.IndexOf(e.Column);
        if (e.Row.Item is MatrixRowViewModel row && column >= 0 && row.Cells[column].IsReadOnly)
        {
            e.Cancel = true;
        }
    }

    /// <summary>結合行列に入力できる文字は „0“〜„9“, „+“, „-“, „.“, „e“, „E“, „i“, „I“, „j“, „J“ に限る。</summary>
    private void MatrixGrid_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        foreach (char c in e.Text)
        {
            // A single disallowed character rejects the whole input, so "1.5j" passes but "1,5" is
            // blocked entirely.
            if (!(char.IsAsciiDigit(c) || "+-.eEiIjJ".IndexOf(c) >= 0))
            {
                e.Handled = true;
                break;
            }
        }
    }
}
