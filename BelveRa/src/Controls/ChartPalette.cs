/*
 * Holds eight chart colors as one immutable record, each named by its drawing role, with a light
 * and a dark preset to choose between. Because it is a record, a caller can derive a variant with
 * a `with` expression.
 */
using System.Windows;
using System.Windows.Media;

namespace BelveRa.Controls;

/// <summary>
/// Color palette for chart rendering.
/// Used to unify Light/Dark themes.
/// </summary>
public sealed record ChartPalette(
    Color Background,
    Color Text,
    Color Grid,
    Color Frame,
    Color LegendBackground,
    Color LegendBorder,
    Color S11,
    Color S21
)
{
    /// <summary>
    /// The legend background is white at alpha 230 of 255, about 90% opaque, so the plot behind it
    /// shows faintly.
    /// </summary>
    public static readonly ChartPalette Light = new(
        Background: Colors.White,
        Text: Color.FromRgb(32, 32, 32),
        Grid: Color.FromRgb(216, 216, 216),
        Frame: Color.FromRgb(64, 64, 64),
        LegendBackground: Color.FromArgb(230, 255, 255, 255),
        LegendBorder: Color.FromRgb(176, 176, 176),
        S11: Colors.Red,
        S21: Colors.Blue
    );

    /// <summary>
    /// The legend reuses the #2B2B2B background color at the same alpha 230. The S11 and S21 traces
    /// are lighter red and blue tints that stand out on dark gray.
    /// </summary>
    public static readonly ChartPalette Dark = new(
        Background: Color.FromRgb(43, 43, 43),             // #2B2B2B
        Text: Color.FromRgb(215, 215, 215),                // #D7D7D7
        Grid: Color.FromRgb(62, 62, 66),                   // #3E3E42
        Frame: Color.FromRgb(140, 140, 140),               // #8C8C8C
        LegendBackground: Color.FromArgb(230, 43, 43, 43),
        LegendBorder: Color.FromRgb(90, 90, 94),           // #5A5A5E
        S11: Color.FromRgb(255, 107, 107),                 // #FF6B6B
        S21: Color.FromRgb(96, 165, 250)                   // #60A5FA
    );
}
