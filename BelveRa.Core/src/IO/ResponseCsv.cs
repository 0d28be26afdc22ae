/*
 * Writes three parallel columns as comma-separated text. The first line holds the three given
 * labels, then each index gets one line with its numbers in round-trip form. Every line ends with
 * CRLF.
 */
using System.Text;
using BelveRa.Core.Numerics;

namespace BelveRa.Core.IO;

/// <summary>
/// 周波数特性を CSV に書き出す（3 列 × N 行）。
/// </summary>
public static class ResponseCsv
{
    public static string Format(string[] headers, double[] x, double[] y1, double[] y2)
    {
        if (headers.Length != 3)
        {
            throw new ArgumentException("見出しは 3 つ指定してください。", nameof(headers));
        }
        if (y1.Length != x.Length || y2.Length != x.Length)
        {
            throw new ArgumentException("配列の長さが一致しません。");
        }

        var sb = new StringBuilder();
        sb.Append(headers[0]).Append(", ").Append(headers[1]).Append(", ").Append(headers[2]).Append("\r\n");
        // x sets the row count; the length checks above ensure that y1 and y2 have a value at each
        // index.
        for (var i = 0; i < x.Length; i++)
        {
            sb.Append(ComplexText.FormatReal(x[i])).Append(", ")
                .Append(ComplexText.FormatReal(y1[i])).Append(", ")
                .Append(ComplexText.FormatReal(y2[i])).Append("\r\n");
        }
        return sb.ToString();
    }

    public static void Write(string path, string[] headers, double[] x, double[] y1, double[] y2) =>
        File.WriteAllText(path, Format(headers, x, y1, y2), new UTF8Encoding(false));
}
