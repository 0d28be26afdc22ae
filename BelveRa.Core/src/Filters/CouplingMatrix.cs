using System.Numerics;

namespace BelveRa.Core.Filters;

/// <summary>
/// N 共振器のフィルタを表す結合行列 M<sub>i,j</sub>（N+2 行 × N+2 列）を扱う。
/// 行・列の添字は 0 から N+1 で、0 と N+1 は入力と出力の節である。
/// </summary>
public static class CouplingMatrix
{
    /// <summary>
    /// 隣り合う節どうしの結合を 1 にした正方行列を、指定したサイズで作る。
    /// </summary>
    /// <param name="size">行列のサイズ N（= 共振器数 + 2）。</param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// size が 3 より小さいとき。
    /// </exception>
    public static Complex[,] CreateDefault(int size)
    {
        if (size < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(size), "結合行列のサイズは 3 以上にしてください。");
        }
        var m = new Complex[size, size];
        // Only the adjacent off-diagonal pairs are set to 1 in both triangles; all other entries
        // stay zero.
        for (var i = 0; i + 1 < size; i++)
        {
            m[i, i + 1] = 1;
            m[i + 1, i] = 1;
        }
        return m;
    }

    /// <summary>
    /// 低域通過プロトタイプの値（長さ N+2 の配列 <paramref name="g"/>）から、
    /// 解析に使う結合行列を組み立てる。
    /// 隣り合う節どうしの成分を 1 / √(g(i−1)·g(i)) とし、それ以外は 0 にする。
    /// </summary>
    public static Complex[,] FromPrototype(double[] g)
    {
        var n = g.Length; // N + 2
        var m = new Complex[n, n];
        for (var i = 1; i < n; i++)
        {
            // Entry (i−1, i) is 1/√(g(i−1)·g(i)), e.g. g = 1 and 2 give 1/√2 ≈ 0.7071; it is
            // mirrored into the lower triangle.
            m[i - 1, i] = 1 / Math.Sqrt(g[i - 1] * g[i]);
            m[i, i - 1] = m[i - 1, i];
        }
        return m;
    }

    /// <summary>
    /// 下三角成分を上三角成分と一致させた行列を返す。
    /// </summary>
    public static Complex[,] Symmetrize(Complex[,] m)
    {
        var n = m.GetLength(0);
        var result = (Complex[,])m.Clone();
        for (var i = 0; i < n; i++)
        {
            for (var j = i + 1; j < n; j++)
            {
                // The upper triangle wins; any value already in the lower triangle is overwritten.
                result[j, i] = result[i, j];
            }
        }
        return result;
    }

    /// <summary>
    /// 編集できないセル（下三角成分と、入力・出力の節の対角成分）かどうかを返す。
    /// </summary>
    public static bool IsLocked(int row, int column, int size) =>
        column < row || (row == column && (row == 0 || row == size - 1));
}
