/*
 * Writes a complex matrix as comma-separated text and reads it back. Format writes each cell in
 * the round-trip text form, which contains no comma, so Parse can split lines on ',' alone. Parse
 * then requires a square matrix of size 3 or more and converts every cell with
 * ComplexText.TryParse.
 */
using System.Numerics;
using System.Text;
using BelveRa.Core.Numerics;

namespace BelveRa.Core.IO;

/// <summary>
/// 結合行列を CSV に出し入れする。
/// 行列の一行を CSV の一行に、コンマ区切りで表す。セルは複素数の文字列である。
/// </summary>
public static class CouplingMatrixCsv
{
    public static string Format(Complex[,] matrix)
    {
        var n = matrix.GetLength(0);
        var sb = new StringBuilder();
        for (var i = 0; i < n; i++)
        {
            for (var j = 0; j < matrix.GetLength(1); j++)
            {
                if (j > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(ComplexText.FormatRoundTrip(matrix[i, j]));
            }
            sb.Append("\r\n");
        }
        return sb.ToString();
    }

    public static Complex[,] Parse(string text)
    {
        var rows = new List<string[]>();
        using (var r = new StringReader(text))
        {
            string? line;
            while ((line = r.ReadLine()) is not null)
            {
                // Blank lines anywhere, including between rows, are skipped and do not count as
                // rows.
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                var cells = line.Split(',');
                // 右の端にある空白のセルは見た目に現れないので削る
                // 見出しに使った空のセルを残すと各行の長さが揃わず、正方行列として読めなくなるため
                var last = cells.Length;
                // e.g. "1, 2, 3, , " splits into five cells and keeps three.
                while (last > 0 && string.IsNullOrWhiteSpace(cells[last - 1]))
                {
                    last--;
                }
                var trimmed = new string[last];
                for (var i = 0; i < last; i++)
                {
                    // Surrounding double quotes are removed, so quoted cells read the same as bare
                    // ones.
                    trimmed[i] = cells[i].Trim().Trim('"');
                }
                rows.Add(trimmed);
            }
        }

        var n = rows.Count;
        if (n == 0)
        {
            throw new InvalidDataException("ファイルにデータがありません。");
        }
        foreach (var row in rows)
        {
            // Squareness is checked before size, so a 2 × 2 file gets the size message and a 2 × 3
            // file gets the square message.
            if (row.Length != n)
            {
                throw new InvalidDataException($"結合行列は正方行列にしてください。");
            }
        }
        if (n < 3)
        {
            throw new InvalidDataException("結合行列のサイズは3以上にしてください。");
        }

        var m = new Complex[n, n];
        for (var i = 0; i < n; i++)
        {
            for (var j = 0; j < n; j++)
            {
                if (!ComplexText.TryParse(rows[i][j], out var v))
                {
                    // Row and column positions in the message are 1-based.
                    throw new InvalidDataException(
                        $"{i + 1} 行 {j + 1} 列目の値「{rows[i][j]}」を数値として読み込めません。");
                }
                m[i, j] = v;
            }
        }
        return m;
    }

    /// <summary>
    /// Written as UTF-8 without a byte order mark.
    /// </summary>
    public static void Write(string path, Complex[,] matrix) =>
        File.WriteAllText(path, Format(matrix), new UTF8Encoding(false));
    public static Complex[,] Read(string path) =>
        Parse(File.ReadAllText(path, Encoding.UTF8));
}
