using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace BelveRa.Views;

/// <summary>dalnerixについて（バージョン情報ダイアログ）。</summary>
public partial class AboutDialog : Window
{
    public AboutDialog()
    {
        InitializeComponent();

        var asm  = Assembly.GetExecutingAssembly();
        var name = asm.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "BelveRa";
        productText.Text      = name;
        versionText.Text      = "バージョン " + AppVersion;
        descriptionText.Text  = asm.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? string.Empty;
        copyrightText.Text    = asm.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;
        companyText.Text      = asm.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
    }

    /// <summary>実行中アプリのバージョン文字列（例: "0.3.14"）。</summary>
    public static string AppVersion
    {
        get
        {
            var asm = Assembly.GetExecutingAssembly();
            var v   = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (string.IsNullOrEmpty(v))
            {
                v = asm.GetName().Version?.ToString(3) ?? "0.0.0";
            }
            // 「+<commit hash>」がビルド時に付与される場合があるため、表示用には除いてSemVerのみにする。
            var plus = v!.IndexOf('+');
            // For example, 1.2.3+build yields 1.2.3, and text without a plus sign is returned
            // unchanged.
            return plus < 0 ? v : v.Substring(0, plus);
        }
    }

    private void SiteLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            // Any failure to launch is ignored, and marking the event handled stops the hyperlink
            // from navigating on its own.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch
        {
        }
        e.Handled = true;
    }
}
