/*
 * Converts between complex numbers and text. TryParse removes spacing and maps wide sign
 * characters to ASCII. It then splits the text at the sign that starts the imaginary part and
 * reads each part with the invariant culture. FormatRoundTrip writes text that TryParse reads back
 * to the same value, while FormatDisplay rounds to 7 places for the screen.
 */
using System.Globalization;
using System.Numerics;

namespace BelveRa.Core.Numerics;

/// <summary>
/// 複素数の文字列変換。
/// 入力には「1.227+0.1577i」や「3.2 e-4i」の形を受け付け、表記は半角の i を使う。
/// </summary>
public static class ComplexText
{
    /// <summary>
    /// The invariant culture makes '.' the decimal mark for both reading and writing, whatever the
    /// system locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// 文字列を複素数へ変換する。
    /// </summary>
    /// <exception cref="FormatException">複素数として読めないとき。</exception>
    public static Complex Parse(string text)
    {
        if (TryParse(text, out var value))
        {
            return value;
        }
        throw new FormatException($"複素数として解釈できません: \"{text}\"");
    }

    /// <summary>
    /// 文字列を複素数へ変換する。
    /// </summary>
    public static bool TryParse(string text, out Complex value)
    {
        value = Complex.Zero;
        if (text is null)
        {
            return false;
        }

        // Removes ASCII spaces, tabs and the ideographic space, and maps wide plus and minus
        // characters to ASCII, so "3.2 e-4i" becomes "3.2e-4i".
        var s = text
            .Replace(" ", "")
            .Replace("\t", "")
            .Replace("\u3000", "")
            .Replace('＋', '+')
            .Replace('－', '-')
            .Replace('−', '-');

        if (s.Length == 0)
        {
            return false;
        }

        var last = char.ToLowerInvariant(s[^1]);

        // 実数だけの形式
        if (last != 'i' && last != 'j')
        {
            // The tuple assigns value only on success and yields true; on failure value stays
            // zero.
            return TryReal(s, out var re)
                ? (value = new(re, 0), true).Item2
                : false;
        }

        var body = s[..^1];

        // 虚部の先頭の符号を探す（指数の符号 e+ / e− は飛ばす）
        var split = -1;
        // Scans right to left and stops before index 0, so a leading sign never splits the text.
        // e.g. in body "0+1E-05", the '-' follows 'E' and is skipped, and the '+' at index 1
        // splits it into "0" and "+1E-05".
        for (var k = body.Length - 1; k > 0; k--)
        {
            if (body[k] is not ('+' or '-'))
            {
                continue;
            }

            var previous = char.ToLowerInvariant(body[k - 1]);

            // 「e±」の符号なら飛ばす
            if (previous == 'e')
            {
                continue;
            }

            // 符号が重なっていれば、虚部はひとつ前の符号から始まる
            if (previous is '+' or '-')
            {
                // e.g. "1--2i" splits at the first '-', which leaves "--2" for the imaginary part,
                // and that reads as +2.
                split = k - 1;
                break;
            }

            split = k;
            break;
        }

        var realPart = 0.0;
        string imagPart;
        if (split > 0)
        {
            if (!TryReal(body[..split], out realPart))
            {
                return false;
            }
            imagPart = body[split..];
        }
        else
        {
            // With no split the whole body is imaginary, so "i" reads as 0+1i and "-3i" as 0−3i.
            imagPart = body;
        }

        return TryImag(imagPart, out var im)
            ? (value = new(realPart, im), true).Item2
            : false;
    }

    private static bool TryImag(string s, out double v)
    {
        // 「+i」「-i」「+0.5i」のように、先頭に符号が並ぶ（符号が並べば掛け合わせて決める）
        var sign = 1;
        var i = 0;
        while (i < s.Length && (s[i] is '+' or '-'))
        {
            if (s[i] == '-')
            {
                sign = -sign;
            }
            i++;
        }
        var rest = s[i..];

        if (rest.Length == 0)
        {
            v = sign;
            return true;
        }

        if (rest[0] is '+' or '-' || !TryReal(rest, out var x))
        {
            v = 0.0;
            return false;
        }

        v = x * sign;
        return true;
    }

    /// <summary>
    /// double.TryParse accepts "NaN" and "Infinity", so both are rejected here.
    /// </summary>
    private static bool TryReal(string s, out double v) =>
        double.TryParse(s, NumberStyles.Float, Inv, out v) && !double.IsNaN(v) && !double.IsInfinity(v);

    /// <summary>
    /// 画面用の表記に整形する。
    /// </summary>
    public static string FormatDisplay(Complex value)
    {
        var re = Math.Round(value.Real, 7);
        var im = Math.Round(value.Imaginary, 7);

        // Values within 1e-10 of zero after rounding to the 7 displayed places are shown as zero,
        // so tiny residues do not show up as "-0.0000000".
        if (Math.Abs(im) < 1e-10)
        {
            return Math.Abs(re) < 1e-10 ? "0" : re.ToString("0.0000000", Inv);
        }

        var reText = Math.Abs(re) < 1e-10 ? "0.0000000" : re.ToString("0.0000000", Inv);
        var imText = im.ToString("0.0000000", Inv);
        // A negative im already prints its own minus sign, so '+' is added only when im is not
        // negative; e.g. 1.5−0.25i gives "1.5000000-0.2500000i".
        return im < 0 ? reText + imText + "i" : reText + "+" + imText + "i";
    }

    /// <summary>
    /// CSV に書き出す表記に整形する（読み戻せば同じ値になる）。
    /// </summary>
    public static string FormatRoundTrip(Complex value)
    {
        var re = FormatReal(value.Real);
        // A zero imaginary part, including −0, is left out, so the text reads back through the
        // real-only branch.
        if (value.Imaginary == 0.0)
        {
            return re;
        }
        // The imaginary magnitude is written after an explicit sign, so the text never holds "+-";
        // e.g. 1.5−2i gives "1.5-2i".
        var im = FormatReal(Math.Abs(value.Imaginary));
        return value.Imaginary < 0 ? re + "-" + im + "i" : re + "+" + im + "i";
    }

    /// <summary>
    /// 実数を読み戻せば同じ値になる形で文字列化する（CSV・画面の数値表示用）。
    /// </summary>
    public static string FormatReal(double value) => (value == 0.0 ? 0.0 : value).ToString("R", Inv);
}
