/*
 * Defines the application's routed UI commands as shared static instances, each with Japanese
 * display text, a name and optional keyboard shortcuts. Every instance is built by one helper that
 * makes AppCommands the owner type. Command bindings and menu items that refer to the same field
 * act on the same command object.
 */
using System.Windows.Input;

namespace BelveRa.Commands;

public static class AppCommands
{
    /// <summary>
    /// The params array is wrapped in an InputGestureCollection, so calling this with no gestures,
    /// as for SavePhase or Exit, gives a command that has no shortcut.
    /// </summary>
    private static RoutedUICommand Create(string text, string name, params InputGesture[] gestures)
        => new(text, name, typeof(AppCommands), new InputGestureCollection(gestures));

    public static readonly RoutedUICommand ImportMatrix = Create("結合行列をCSVファイルからインポート", "ImportMatrix", new KeyGesture(Key.I, ModifierKeys.Control));
    public static readonly RoutedUICommand ExportMatrix = Create("結合行列をCSVファイルにエクスポート", "ExportMatrix", new KeyGesture(Key.E, ModifierKeys.Control));
    public static readonly RoutedUICommand SaveMagnitude = Create("Sパラメータの振幅特性を保存", "SaveMagnitude", new KeyGesture(Key.S, ModifierKeys.Control));
    public static readonly RoutedUICommand SavePhase = Create("Sパラメータの位相特性を保存", "SavePhase");
    public static readonly RoutedUICommand Exit = Create("終了", "Exit");
    public static readonly RoutedUICommand CopyMatrix = Create("結合行列をコピー", "CopyMatrix", new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift));
    /// <summary>
    /// Key.D1 and Key.D2 are the digit keys on the main keyboard row, not the numeric keypad, so
    /// Ctrl+1 and Ctrl+2 use the top-row keys.
    /// </summary>
    public static readonly RoutedUICommand ShowMagnitude = Create("Sパラメータの振幅特性を表示", "ShowMagnitude", new KeyGesture(Key.D1, ModifierKeys.Control));
    public static readonly RoutedUICommand ShowPhase = Create("Sパラメータの位相特性を表示", "ShowPhase", new KeyGesture(Key.D2, ModifierKeys.Control));
    public static readonly RoutedUICommand Synthesize = Create("結合行列を合成", "Synthesize", new KeyGesture(Key.F5));
    public static readonly RoutedUICommand Analyze = Create("周波数特性を解析", "Analyze", new KeyGesture(Key.F6));
    public static readonly RoutedUICommand MagnitudeRange = Create("グラフの表示範囲を変更", "MagnitudeRange");
    public static readonly RoutedUICommand S11PhaseRange = Create("S11のグラフの表示範囲を変更", "S11PhaseRange");
    public static readonly RoutedUICommand S21PhaseRange = Create("S21のグラフの表示範囲を変更", "S21PhaseRange");
    public static readonly RoutedUICommand CopyChartImage = Create("グラフを画像としてコピー", "CopyChartImage");
    public static readonly RoutedUICommand ShowAbout = Create("BelveRa のバージョン情報", "ShowAbout");
}
