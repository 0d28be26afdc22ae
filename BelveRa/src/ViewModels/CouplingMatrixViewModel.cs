/*
 * Holds the coupling matrix as a grid of cell view models, with one row object per matrix row.
 * Load rebuilds the rows only when the size changes, then assigns every value. An edit to an
 * off-diagonal cell comes back through OnCellEdited, which writes the same value into the
 * transposed cell. TryGetMatrix and ToTabSeparatedText read the cells back out.
 */
using System;
using System.Collections.ObjectModel;
using System.Numerics;
using System.Text;
using BelveRa.Core.Filters;

namespace BelveRa.ViewModels;

/// <summary>結合行列の表（行ごとのセル）。</summary>
public sealed class CouplingMatrixViewModel
{
    /// <summary>表の行。行列の大きさが変わると作り直す。</summary>
    public ObservableCollection<MatrixRowViewModel> Rows { get; } = new();

    /// <summary>行列のサイズ（共振器数 + 2）。</summary>
    public int Size { get; private set; }

    /// <summary>行列のサイズが変わったとき（表の列を作り直す）。</summary>
    public event EventHandler? SizeChanged;

    /// <summary>指定したサイズの既定の結合行列にする。</summary>
    public void Reset(int size) => Load(CouplingMatrix.CreateDefault(size));

    /// <summary>行列を表示する。サイズが違えば行を作り直す。</summary>
    public void Load(Complex[,] matrix)
    {
        int size = matrix.GetLength(0);
        if (size != Size)
        {
            Rows.Clear();
            Size = size;
            // SizeChanged is raised after Size is updated but before any row is added, so handlers
            // see the new size with an empty Rows.
            SizeChanged?.Invoke(this, EventArgs.Empty);
            for (int row = 0; row < size; row++)
            {
                var cells = new MatrixCellViewModel[size];
                for (int column = 0; column < size; column++)
                {
                    // Each cell gets a back reference to this grid for edit mirroring, and its
                    // read-only flag from CouplingMatrix.IsLocked.
                    cells[column] = new MatrixCellViewModel(this, row, column, CouplingMatrix.IsLocked(row, column, size));
                }
                Rows.Add(new MatrixRowViewModel(ColumnHeaderOf(row, size), cells));
            }
        }
        // Values are assigned on every load, so loading a same-size matrix reuses the existing
        // rows and cells.
        for (int row = 0; row < size; row++)
        {
            for (int column = 0; column < size; column++)
            {
                Rows[row].Cells[column].Assign(matrix[row, column]);
            }
        }
    }

    /// <summary>見出し: 入力の節は „S“、出力の節は „L“、共振器は 1〜N。</summary>
    public static string ColumnHeaderOf(int column, int size) =>
        column == 0 ? "S" : column == size - 1 ? "L" : column.ToString();

    /// <summary>編集されたセルの値を、対になる下三角のセルにも入れる。</summary>
    internal void OnCellEdited(MatrixCellViewModel cell)
    {
        // Diagonal cells have no partner. For other cells the text is passed along so the mirror
        // shows what was typed; for example, an edit of [1,4] also sets [4,1].
        if (cell.Row != cell.Column)
        {
            Rows[cell.Column].Cells[cell.Row].Assign(cell.Value, cell.Text);
        }
    }

    /// <summary>セルの値を行列にする。読めないセルがあれば false と、そのセルを示す文を返す。</summary>
    public bool TryGetMatrix(out Complex[,] matrix, out string? error)
    {
        matrix = new Complex[Size, Size];
        foreach (MatrixRowViewModel row in Rows)
        {
            foreach (MatrixCellViewModel cell in row.Cells)
            {
                // Cells are read row by row, so the first unreadable cell in reading order is
                // reported, with 1-based row and column; the out matrix is then only partly
                // filled.
                if (cell.HasError)
                {
                    error = $"{cell.Row + 1} 行 {cell.Column + 1} 列目の値「{cell.Text}」を数値として読み込めません。";
                    return false;
                }
                matrix[cell.Row, cell.Column] = cell.Value;
            }
        }
        error = null;
        return true;
    }

    /// <summary>表示どおりの文字列を、セルはタブ、行は CRLF で区切って返す（表計算ソフトに貼り付ける）。</summary>
    public string ToTabSeparatedText()
    {
        var sb = new StringBuilder();
        foreach (MatrixRowViewModel row in Rows)
        {
            // Uses each cell's Text rather than its Value, so the copy matches the screen, and
            // every row, the last included, ends with CRLF.
            sb.Append(string.Join("\t", Array.ConvertAll(row.Cells, cell => cell.Text))).Append("\r\n");
        }
        return sb.ToString();
    }
}
