/*
 * Solves a square complex linear system by Gaussian elimination with partial pivoting. It works on
 * copies, so the caller's matrix and vector stay unchanged, which lets the frequency analysis
 * reuse its buffers at each point.
 */
using System.Numerics;

namespace BelveRa.Core.Numerics;

/// <summary>
/// 複素数係数の連立一次方程式を、部分ピボット選択付きの Gauss の消去法で解く。
/// フィルタの解析では、帯域通過プロトタイプの係数行列をこの方法で周波数ごとに解く。
/// </summary>
public static class ComplexLinearAlgebra
{
    /// <summary>
    /// A * x = b を解いて x を返す。
    /// </summary>
    /// <exception cref="ArgumentException">行列とベクトルのサイズが一致しないとき。</exception>
    /// <exception cref="InvalidOperationException">行列が特異（解が定まらない）とき。</exception>
    public static Complex[] Solve(Complex[,] a, Complex[] b)
    {
        var n = b.Length;
        if (a.GetLength(0) != n || a.GetLength(1) != n)
        {
            throw new ArgumentException("行列とベクトルのサイズが一致しません。");
        }

        var m = (Complex[,])a.Clone();
        var x = (Complex[])b.Clone();

        // 前進消去（部分ピボット選択付き）
        for (var k = 0; k < n; k++)
        {
            // |m[i, k]|（振幅）が最大の行を選ぶ
            var max = k;
            var maxAbs = m[k, k].Magnitude;
            for (var i = k + 1; i < n; i++)
            {
                var abs = m[i, k].Magnitude;
                if (abs > maxAbs)
                {
                    maxAbs = abs;
                    max = i;
                }
            }

            // maxAbs is the largest magnitude at or below the diagonal in column k; zero or NaN
            // there means there is no usable pivot. A NaN on the diagonal keeps maxAbs NaN,
            // because no comparison with NaN is true.
            if (maxAbs == 0.0 || double.IsNaN(maxAbs))
            {
                throw new InvalidOperationException("行列が特異です。");
            }

            // 見つけた行をピボット行と入れ替える
            if (max != k)
            {
                // Columns left of k are already eliminated in both rows, so only columns k onward
                // are swapped; x is swapped too so that each right-hand side stays with its
                // equation.
                for (var j = k; j < n; j++)
                {
                    (m[k, j], m[max, j]) = (m[max, j], m[k, j]);
                }
                (x[k], x[max]) = (x[max], x[k]);
            }

            for (var i = k + 1; i < n; i++)
            {
                var f = m[i, k] / m[k, k];
                // Rows that are already zero in column k need no work.
                if (f == Complex.Zero)
                {
                    continue;
                }

                for (var j = k; j < n; j++)
                {
                    m[i, j] -= f * m[k, j];
                }
                x[i] -= f * x[k];
            }
        }

        // 後退代入
        for (var i = n - 1; i >= 0; i--)
        {
            var sum = x[i];
            for (var j = i + 1; j < n; j++)
            {
                sum -= m[i, j] * x[j];
            }
            // Each divisor m[i, i] is the pivot chosen as nonzero during elimination, and later
            // steps never change that row.
            x[i] = sum / m[i, i];
        }
        return x;
    }
}
