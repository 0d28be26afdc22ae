/*
 * Draws a line chart on a FrameworkElement through one Draw routine that serves both on-screen
 * OnRender and RenderToBitmap. Draw sanitizes each axis range, generates the ticks and labels, and
 * sizes the plot rectangle from label widths and titles. It then paints the gridlines, the clipped
 * series, the frame, the tick marks and labels, the titles and the legend, in that order. An
 * optional Y2Axis adds a right-hand scale, which series choose through UseSecondaryAxis. Setting
 * Palette rebuilds the frozen brushes and pens and then redraws.
 */
using BelveRa;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelveRa.Controls;

public sealed class SParameterChart : FrameworkElement
{
    static readonly Typeface LabelFace = new(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

    const double FontSize = 13.0;
    /// <summary>
    /// Caps the tick count: Sanitize replaces any interval that would give more than this many
    /// steps, and Ticks stops after MaxTicks + 1 values.
    /// </summary>
    const int MaxTicks = 200;

    public SParameterChart()
    {
        // Replaces the hard-coded default brushes with ones built from the Light palette before
        // the first render.
        UpdatePalette();
    }

    public ChartAxis XAxis { get; } = new();
    public ChartAxis YAxis { get; } = new();
    /// <summary>
    /// When this is null, no right axis is drawn, and the right margin only reserves half the
    /// widest x label, because the last x label is centred on the plot's right edge.
    /// </summary>
    public ChartAxis? Y2Axis { get; set; }
    public List<ChartSeries> Series { get; } = new();
    public bool ShowLegend { get; set; } = true;

    private ChartPalette _palette = ChartPalette.Light;
    public ChartPalette Palette
    {
        get => _palette;
        // The brushes are rebuilt before InvalidateVisual, so the redraw already uses the new
        // colours.
        set { _palette = value; UpdatePalette(); InvalidateVisual(); }
    }

    /// <summary>
    /// These initial values are overwritten by UpdatePalette in the constructor.
    /// </summary>
    private Brush BackgroundBrush = Brushes.White, TextBrush = Brushes.Black, LegendBackground = Brushes.White;
    private Pen FramePen = new(Brushes.Black, 1.0), GridPen = new(Brushes.LightGray, 1.0), LegendPen = new(Brushes.Gray, 1.0);

    private void UpdatePalette()
    {
        var p = _palette;
        BackgroundBrush = Freeze(new SolidColorBrush(p.Background));
        TextBrush = Freeze(new SolidColorBrush(p.Text));
        FramePen = Freeze(new Pen(new SolidColorBrush(p.Frame), 1.0));
        GridPen = Freeze(new Pen(new SolidColorBrush(p.Grid), 1.0));
        LegendPen = Freeze(new Pen(new SolidColorBrush(p.LegendBorder), 1.0));
        LegendBackground = Freeze(new SolidColorBrush(p.LegendBackground));
    }

    /// <summary>
    /// Series is a plain List, so adding or removing series does not redraw the chart by itself;
    /// call this afterwards.
    /// </summary>
    public void Refresh() => InvalidateVisual();

    public BitmapSource RenderToBitmap(double scale = 2.0)
    {
        // Sizes are clamped to at least 1 so the bitmap can be allocated before layout. However,
        // Draw paints nothing below 10 DIPs, so such a bitmap stays transparent.
        var size = new Size(Math.Max(1, ActualWidth), Math.Max(1, ActualHeight));
        var visual = new DrawingVisual();
        // pixelsPerDip is 1.0 because the scale goes into the bitmap DPI instead. With scale 2, a
        // 400×300 chart becomes 800×600 pixels at 192 DPI, while the drawing stays in 400×300 DIP
        // units.
        using (var dc = visual.RenderOpen()) Draw(dc, size, 1.0);
        var bmp = new RenderTargetBitmap((int)Math.Ceiling(size.Width * scale), (int)Math.Ceiling(size.Height * scale), 96 * scale, 96 * scale, PixelFormats.Pbgra32);
        bmp.Render(visual);
        bmp.Freeze();
        return bmp;
    }

    protected override void OnRender(DrawingContext dc)
    {
        // The monitor's real DPI is passed so that text is formatted for the screen's pixel
        // density.
        double ppd = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        Draw(dc, new Size(ActualWidth, ActualHeight), ppd);
    }

    private void Draw(DrawingContext dc, Size size, double pixelsPerDip)
    {
        // Below 10 DIPs in either direction, nothing is drawn, not even the background.
        if (size.Width < 10 || size.Height < 10) return;
        dc.DrawRectangle(BackgroundBrush, null, new Rect(size));

        var xr = Sanitize(XAxis.Range);
        var yr = Sanitize(YAxis.Range);
        var yr2 = Y2Axis != null ? Sanitize(Y2Axis.Range) : default;

        var xticks = Ticks(xr);
        var yticks = Ticks(yr);
        var y2ticks = Y2Axis != null ? Ticks(yr2) : new List<double>();

        // Labels are formatted before the layout is computed because the margins depend on their
        // widths.
        var ylabs = MakeLabels(yticks, yr.Interval, YAxis, pixelsPerDip);
        var y2labs = Y2Axis != null ? MakeLabels(y2ticks, yr2.Interval, Y2Axis, pixelsPerDip) : new List<FormattedText>();
        var xlabs = MakeLabels(xticks, xr.Interval, XAxis, pixelsPerDip);

        // The height of "0" serves as the thickness of one text row, both for the tick labels and
        // for the rotated titles.
        double charH = Text("0", TextBrush, pixelsPerDip).Height;
        double yLabelWidth = MaxLabelWidth(ylabs), y2LabelWidth = MaxLabelWidth(y2labs);

        // Left margin: 10 padding, then the rotated title's height plus a gap of 4, then the
        // widest label, a label gap of 4 and a tick length of 5. For example, with charH 15 and
        // labels 30 wide: 10 + 19 + 30 + 4 + 5 = 68.
        double left = 10 + (YAxis.Title.Length > 0 ? charH + 4 : 0) + yLabelWidth + 4 + 5;
        double right = Y2Axis == null ? 10 + Math.Max(0, MaxLabelWidth(xlabs) / 2) : 10 + (Y2Axis.Title.Length > 0 ? charH + 4 : 0) + y2LabelWidth + 4 + 5;
        double top = 10 + charH / 2;
        double bottom = 10 + (XAxis.Title.Length > 0 ? charH + 4 : 0) + charH + 4 + 5;

        // Width and height are kept at least 10 even when the margins exceed the control, so the
        // chart then overflows its bounds instead of producing a negative rectangle.
        var plot = new Rect(left, top, Math.Max(10, size.Width - left - right), Math.Max(10, size.Height - top - bottom));
        // Sanitize guarantees Maximum > Minimum, so these divisions never divide by zero. py is
        // inverted so that larger values go up. For example, with x from 0 to 10, plot.Left 68 and
        // width 300, x = 2.5 maps to 68 + 75 = 143.
        double px(double x) => plot.Left + (x - xr.Minimum) / (xr.Maximum - xr.Minimum) * plot.Width;
        double py(double y, AxisRange r) => plot.Bottom - (y - r.Minimum) / (r.Maximum - r.Minimum) * plot.Height;

        // Only the primary y axis gets horizontal gridlines; the secondary axis gets tick marks
        // and labels only.
        foreach (double t in xticks)
            dc.DrawLine(GridPen, new Point(Snap(px(t)), plot.Top), new Point(Snap(px(t)), plot.Bottom));
        foreach (double t in yticks)
            dc.DrawLine(GridPen, new Point(plot.Left, Snap(py(t, yr))), new Point(plot.Right, Snap(py(t, yr))));

        // The clip keeps series values outside the axis ranges from spilling into the margins; the
        // Pop after the loop removes it before the frame and labels are drawn.
        dc.PushClip(new RectangleGeometry(plot));
        foreach (var s in Series)
        {
            // UseSecondaryAxis is ignored while Y2Axis is null, and such a series is scaled on the
            // primary range.
            var r = s.UseSecondaryAxis && Y2Axis != null ? yr2 : yr;
            DrawSeries(dc, s, px, y => py(y, r));
        }
        dc.Pop();
        dc.DrawRectangle(null, FramePen, new Rect(Snap(plot.Left), Snap(plot.Top), Math.Round(plot.Width), Math.Round(plot.Height)));

        var ytickPen = AxisPen(YAxis);
        // Drawn over the frame so that an axis with its own Color shows a 1.5-wide coloured spine;
        // without a Color it simply redraws the frame line.
        dc.DrawLine(ytickPen, new Point(Snap(plot.Left), plot.Top), new Point(Snap(plot.Left), plot.Bottom));
        var y2tickPen = Y2Axis != null ? AxisPen(Y2Axis) : null;
        if (y2tickPen != null) dc.DrawLine(y2tickPen, new Point(Snap(plot.Right), plot.Top), new Point(Snap(plot.Right), plot.Bottom));

        for (int i = 0; i < xticks.Count; i++)
        {
            double x = Snap(px(xticks[i]));
            dc.DrawLine(FramePen, new Point(x, plot.Bottom), new Point(x, plot.Bottom + 5));
            // Indexing by i is valid because MakeLabels returns exactly one label per tick.
            var t = xlabs[i];
            dc.DrawText(t, new Point(x - t.Width / 2, plot.Bottom + 5 + 4));
        }
        for (int i = 0; i < yticks.Count; i++)
        {
            double y = Snap(py(yticks[i], yr));
            dc.DrawLine(ytickPen, new Point(plot.Left - 5, y), new Point(plot.Left, y));
            var t = ylabs[i];
            dc.DrawText(t, new Point(plot.Left - 5 - 4 - t.Width, y - t.Height / 2));
        }
        if (Y2Axis != null && y2tickPen != null)
        {
            for (int i = 0; i < y2ticks.Count; i++)
            {
                double y = Snap(py(y2ticks[i], yr2));
                dc.DrawLine(y2tickPen, new Point(plot.Right, y), new Point(plot.Right + 5, y));
                var t = y2labs[i];
                dc.DrawText(t, new Point(plot.Right + 5 + 4, y - t.Height / 2));
            }
        }

        if (XAxis.Title.Length > 0)
        {
            var t = Text(XAxis.Title, BrushOf(XAxis), pixelsPerDip);
            dc.DrawText(t, new Point(plot.Left + plot.Width / 2 - t.Width / 2, size.Height - 10 - t.Height));
        }
        if (YAxis.Title.Length > 0)
        {
            var t = Text(YAxis.Title, BrushOf(YAxis), pixelsPerDip);
            // Rotating by -90 about the anchor turns the downward extent of the text into a
            // rightward one, so the title fills the band from 10 to 10 + height reserved in the
            // left margin and reads bottom to top.
            DrawRotated(dc, t, new Point(10, plot.Top + plot.Height / 2), -90);
        }
        if (Y2Axis != null && Y2Axis.Title.Length > 0)
        {
            var t = Text(Y2Axis.Title, BrushOf(Y2Axis), pixelsPerDip);
            // The 90-degree rotation turns the text's downward extent leftward, into the band
            // reserved inside the right margin.
            DrawRotated(dc, t, new Point(size.Width - 10, plot.Top + plot.Height / 2), 90);
        }

        if (ShowLegend && Series.Count > 0)
            DrawLegend(dc, plot, pixelsPerDip);
    }

    /// <summary>
    /// Points whose mapped x or y is NaN or infinite break the line: the next valid point starts a
    /// new figure, which leaves a gap. s.Y must have at least as many elements as s.X.
    /// </summary>
    private static void DrawSeries(DrawingContext dc, ChartSeries s, Func<double, double> px, Func<double, double> py)
    {
        var geo = new StreamGeometry();
        using (var g = geo.Open())
        {
            bool started = false;
            for (int i = 0; i < s.X.Length; i++)
            {
                double x = px(s.X[i]), y = py(s.Y[i]);
                if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
                {
                    started = false;
                    continue;
                }
                // Extreme finite values are clamped to ±100000 DIPs, so a point far outside the
                // range still gives a segment heading off the plot, which the clip then cuts.
                var pt = new Point(Math.Clamp(x, -100000, 100000), Math.Clamp(y, -100000, 100000));
                // Figures are unfilled and open, so only the stroke is drawn.
                if (!started) { g.BeginFigure(pt, false, false); started = true; }
                else g.LineTo(pt, true, false);
            }
        }
        geo.Freeze();
        var pen = new Pen(new SolidColorBrush(s.Color), s.Thickness) { LineJoin = PenLineJoin.Round };
        pen.Freeze();
        dc.DrawGeometry(null, pen, geo);
    }

    /// <summary>
    /// The legend box sits 8 DIPs inside the plot's top-right corner. Its width of 42 + maxw covers
    /// a 6 margin, a 24 line sample, a 6 gap, the widest name and a 6 right margin.
    /// </summary>
    private void DrawLegend(DrawingContext dc, Rect plot, double pixelsPerDip)
    {
        var labels = new List<FormattedText>();
        double maxw = 0, height = 0;
        foreach (var s in Series)
        {
            var t = Text(s.Name, TextBrush, pixelsPerDip);
            labels.Add(t);
            maxw = Math.Max(maxw, t.Width);
            height += t.Height + 2;
        }
        // Removes the gap added after the last row, so that the 12 added below gives equal 6
        // padding above and below the rows.
        height -= 2;

        var box = new Rect(plot.Right - 8 - (42 + maxw), plot.Top + 8, 42 + maxw, height + 12);
        dc.DrawRectangle(LegendBackground, LegendPen, box);
        double y = box.Top + 6;
        for (int i = 0; i < Series.Count; i++)
        {
            var pen = new Pen(new SolidColorBrush(Series[i].Color), Series[i].Thickness);
            pen.Freeze();
            double cy = Snap(y + labels[i].Height / 2);
            dc.DrawLine(pen, new Point(box.Left + 6, cy), new Point(box.Left + 6 + 24, cy));
            dc.DrawText(labels[i], new Point(box.Left + 12 + 24, y));
            y += labels[i].Height + 2;
        }
    }

    private static void DrawRotated(DrawingContext dc, FormattedText ft, Point anchor, double angle)
    {
        dc.PushTransform(new RotateTransform(angle, anchor.X, anchor.Y));
        dc.DrawText(ft, new Point(anchor.X - ft.Width / 2, anchor.Y));
        dc.Pop();
    }

    private List<FormattedText> MakeLabels(List<double> ticks, double interval, ChartAxis axis, double pixelsPerDip)
    {
        // Ticks start at the minimum, so its decimals count too; a minimum of 0.5 with an interval
        // of 1 needs one decimal.
        int decimals = Math.Max(DecimalsOf(interval), ticks.Count > 0 ? DecimalsOf(ticks[0]) : 0);
        Brush brush = BrushOf(axis);
        var list = new List<FormattedText>(ticks.Count);
        foreach (double raw in ticks)
        {
            // Rounding can yield negative zero, such as -1e-17 at one decimal, which prints as
            // "-0.0"; assigning 0 when v == 0 turns it into a plain 0.
            double v = Math.Round(raw, decimals);
            if (v == 0) v = 0;
            list.Add(Text(v.ToString("F" + decimals, CultureInfo.InvariantCulture), brush, pixelsPerDip));
        }
        return list;
    }

    /// <summary>
    /// Each tick is computed as Minimum + i·Interval instead of by repeated addition, so errors do
    /// not build up. The eps tolerance keeps the last tick: from 0 to 0.3 in steps of 0.1, 3·0.1
    /// gives 0.30000000000000004, which is within eps and so still listed.
    /// </summary>
    private static List<double> Ticks(AxisRange r)
    {
        var list = new List<double>();
        double eps = r.Interval * 1e-9;
        for (int i = 0; i <= MaxTicks; i++)
        {
            double v = r.Minimum + i * r.Interval;
            if (v > r.Maximum + eps) break;
            list.Add(v);
        }
        return list;
    }

    /// <summary>
    /// Repairs a range: a NaN or infinite minimum becomes 0, and a bad maximum becomes min + 1. An
    /// interval that is not positive, or that gives more than MaxTicks steps, is recomputed. For
    /// example, 0 to 1000 with interval 1 gives 1000 steps, so the interval becomes
    /// NiceInterval(1000) = 200.
    /// </summary>
    private static AxisRange Sanitize(AxisRange r)
    {
        double min = r.Minimum, max = r.Maximum, interval = r.Interval;
        if (double.IsNaN(min) || double.IsInfinity(min)) min = 0;
        if (double.IsNaN(max) || double.IsInfinity(max) || max <= min) max = min + 1;
        if (double.IsNaN(interval) || interval <= 0 || (max - min) / interval > MaxTicks)
            interval = NiceInterval(max - min);
        return new AxisRange(min, max, interval);
    }

    /// <summary>
    /// Aims for about five divisions, rounded to 1, 2, 5 or 10 times a power of ten. For a span of
    /// 7: raw 1.4, exp 1, f 1.4, so the interval is 1. A span that is zero, negative or NaN gives
    /// 1.
    /// </summary>
    public static double NiceInterval(double span)
    {
        if (!(span > 0)) return 1;
        double raw = span / 5;
        double exp = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        double f = raw / exp;
        double nf = f < 1.5 ? 1 : f < 3.5 ? 2 : f < 7.5 ? 5 : 10;
        return nf * exp;
    }

    /// <summary>
    /// Finds the fewest decimals at which the value becomes an integer, within a relative 1e-6. For
    /// 0.25: 0.25 and 2.5 fail and 25 passes, so the result is 2. The count is capped at 10.
    /// </summary>
    private static int DecimalsOf(double interval)
    {
        for (int d = 0; d <= 10; d++)
        {
            double v = interval * Math.Pow(10, d);
            if (Math.Abs(v - Math.Round(v)) < 1e-6 * Math.Max(1, Math.Abs(v))) return d;
        }
        return 10;
    }

    private static double MaxLabelWidth(List<FormattedText> list)
    {
        double w = 0;
        foreach (var t in list) w = Math.Max(w, t.Width);
        return w;
    }

    private static FormattedText Text(string s, Brush brush, double pixelsPerDip)
        => new(s, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, LabelFace, FontSize, brush, pixelsPerDip);

    /// <summary>
    /// With a Color set, each call makes a new frozen brush; otherwise the shared palette brush is
    /// used.
    /// </summary>
    private Brush BrushOf(ChartAxis axis) => axis.Color is { } c ? Freeze(new SolidColorBrush(c)) : TextBrush;
    private Pen AxisPen(ChartAxis axis) => axis.Color is { } c ? Freeze(new Pen(new SolidColorBrush(c), 1.5)) : FramePen;

    /// <summary>
    /// Rounding and adding 0.5 centres a 1-wide line on a pixel centre at 96 DPI, so it covers a
    /// single pixel row instead of blurring across two. For example, 12.3 becomes 12.5.
    /// </summary>
    private static double Snap(double v) => Math.Round(v) + 0.5;
    private static T Freeze<T>(T f) where T : Freezable { f.Freeze(); return f; }
}
