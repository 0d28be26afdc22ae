/*
 * Types that describe chart data: an axis range that checks its numbers, an axis with title, range
 * and optional color, and a series that holds X and Y arrays of equal length with a color and an
 * optional secondary-axis flag.
 */
using System;

namespace BelveRa.Controls;

public readonly record struct AxisRange(double Minimum, double Maximum, double Interval)
{
    /// <summary>
    /// Bounds and interval must be finite, with Maximum above Minimum. For example, (0, 1, 0.2)
    /// passes, but (1, 1, 0.2) fails.
    /// </summary>
    public bool IsValid =>
        IsFinite(Minimum) && IsFinite(Maximum) && Maximum > Minimum &&
        IsFinite(Interval) && Interval > 0;
    private static bool IsFinite(double v) => !double.IsNaN(v) && !double.IsInfinity(v);
}

/// <summary>軸のタイトル・範囲・色。</summary>
public sealed class ChartAxis
{
    public string Title { get; set; } = string.Empty;
    public AxisRange Range { get; set; } = new(0, 1, 0.2);
    /// <summary>軸の色（省略可）。</summary>
    public System.Windows.Media.Color? Color { get; set; }
}

public sealed class ChartSeries
{
    public ChartSeries(string name, System.Windows.Media.Color color, double[] x, double[] y, bool useSecondaryAxis = false)
    {
        // Only the lengths are checked; the arrays are kept by reference and not copied.
        if (x.Length != y.Length) throw new ArgumentException("x と y の長さが一致しません。");
        Name = name;
        Color = color;
        X = x;
        Y = y;
        UseSecondaryAxis = useSecondaryAxis;
    }

    public string Name { get; }
    public System.Windows.Media.Color Color { get; }
    public double[] X { get; }
    public double[] Y { get; }
    public bool UseSecondaryAxis { get; }
    /// <summary>
    /// This is the only settable property of a series.
    /// </summary>
    public double Thickness { get; set; } = 2;
}
