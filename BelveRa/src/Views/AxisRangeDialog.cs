/*
 * Edits horizontal and vertical axis ranges in a modal dialog. The constructor fills six text
 * boxes from the given ranges and preloads XRange and YRange. The OK handler parses every box,
 * checks ordering and positive intervals, then replaces both ranges and closes with DialogResult
 * true. If the dialog is cancelled, the properties still hold the ranges that were passed in.
 */
using System;
using System.Globalization;
using System.Windows;
using BelveRa.Controls;

namespace BelveRa.Views;

/// <summary>履歴グラフの横軸・縦軸の範囲と目盛り間隔を入力するダイアログ。</summary>
public partial class AxisRangeDialog : Window
{
    public AxisRangeDialog(string title, AxisRange x, AxisRange y)
    {
        InitializeComponent();
        Title = title;
        xMinBox.Text      = Format(x.Minimum);
        xMaxBox.Text      = Format(x.Maximum);
        xIntervalBox.Text = Format(x.Interval);
        yMinBox.Text      = Format(y.Minimum);
        yMaxBox.Text      = Format(y.Maximum);
        yIntervalBox.Text = Format(y.Interval);
        XRange = x;
        YRange = y;
    }

    /// <summary>OK時に確定した横軸設定。</summary>
    public AxisRange XRange { get; private set; }

    /// <summary>OK時に確定した縦軸設定。</summary>
    public AxisRange YRange { get; private set; }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        // The chain stops at the first box that fails to parse, so only that box gets the error
        // message and focus.
        if (!TryRead(xMinBox, "x軸の最小値", out var minimumX) ||
            !TryRead(xMaxBox, "x軸の最大値", out var maximumX) ||
            !TryRead(xIntervalBox, "x軸の間隔", out var intervalX) ||
            !TryRead(yMinBox, "y軸の最小値", out var minimumY) ||
            !TryRead(yMaxBox, "y軸の最大値", out var maximumY) ||
            !TryRead(yIntervalBox, "y軸の間隔", out var intervalY))
        {
            return;
        }

        // The checks run in this order and only the first violated rule is reported; a maximum
        // equal to the minimum is rejected.
        if (maximumX <= minimumX)
            ShowError("x軸の最大値は最小値より大きくしてください。", xMaxBox);
        else if (maximumY <= minimumY)
            ShowError("y軸の最大値は最小値より大きくしてください。", yMaxBox);
        else if (intervalX <= 0d)
            ShowError("x軸の間隔は正の値にしてください。", xIntervalBox);
        else if (intervalY <= 0d)
            ShowError("y軸の間隔は正の値にしてください。", yIntervalBox);
        else
        {
            XRange = new AxisRange(minimumX, maximumX, intervalX);
            YRange = new AxisRange(minimumY, maximumY, intervalY);
            DialogResult = true;
        }
    }

    private bool TryRead(System.Windows.Controls.TextBox box, string name, out double value)
    {
        var text = box.Text.Trim();
        // The current culture is tried first, then the invariant culture, so text written by
        // Format with a period decimal separator still parses where the culture uses a comma.
        if ((double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ||
             double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) &&
            !double.IsNaN(value) &&
            !double.IsInfinity(value))
        {
            return true;
        }

        ShowError(name + "には数値を入力してください。", box);
        return false;
    }

    private void ShowError(string message, System.Windows.Controls.TextBox box)
    {
        errorText.Text = message;
        errorText.Visibility = Visibility.Visible;
        box.Focus();
        box.SelectAll();
    }

    private static string Format(double v) =>
        v.ToString("G10", CultureInfo.InvariantCulture);
}
