/*
 * Switches the application between light and dark brush dictionaries. SetMode records the mode,
 * swaps the first merged resource dictionary for the matching theme file and raises ThemeChanged.
 * WatchSystemTheme applies the current theme once. While the window stays open, it re-applies the
 * theme whenever Windows reports a general preference change and the mode is System.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace BelveRa.Theming;

/// <summary>
/// ライト・ダークのテーマを切り替える。テーマのブラシはアプリケーションのリソースの
/// 最初に統合した辞書（Themes/Light.xaml または Themes/Dark.xaml）に置く。
/// </summary>
public static class ThemeManager
{
    private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    /// <summary>
    /// Starts as System, so the Windows app setting decides IsDark until SetMode is called.
    /// </summary>
    public static ThemeMode Mode { get; private set; } = ThemeMode.System;

    /// <summary>ダークテーマで表示しているか。System のときは Windows のアプリの設定に従う。</summary>
    public static bool IsDark => Mode == ThemeMode.Dark || (Mode == ThemeMode.System && SystemUsesDarkTheme());

    public static event EventHandler? ThemeChanged;

    public static void SetMode(ThemeMode mode)
    {
        Mode = mode;
        Apply();
        ThemeChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>現在のテーマを適用し、window が閉じるまで Windows の設定の変更を追う。</summary>
    public static void WatchSystemTheme(Window window)
    {
        Apply();
        SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        // SystemEvents is static and would keep the handler after the window is gone, so the
        // handler is detached on Closed.
        window.Closed += (_, _) => SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
    }

    private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        // ライト・ダークの切り替えは General として通知される。
        if (Mode == ThemeMode.System && e.Category == UserPreferenceCategory.General)
        {
            // Calling SetMode with the same mode makes Apply read the registry again and still
            // raises ThemeChanged.
            SetMode(ThemeMode.System);
        }
    }

    private static bool SystemUsesDarkTheme()
    {
        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
        // Dark only when the value exists, is read as an int and equals 0; a missing key or value
        // counts as light.
        return key?.GetValue("AppsUseLightTheme") is int value && value == 0;
    }

    private static void Apply()
    {
        var theme = new ResourceDictionary
        {
            Source = new Uri($"pack://application:,,,/src/Themes/{(IsDark ? "Dark" : "Light")}.xaml"),
        };
        // App.xaml merges the light theme first, so index 0 always holds the theme.
        Application.Current.Resources.MergedDictionaries[0] = theme;
    }
}
