/*
 * Pairs a row header string with that row's cell view models for display; both are fixed at
 * construction.
 */
namespace BelveRa.ViewModels;

/// <summary>行列の 1 行（行ヘッダ + セル）。</summary>
public sealed class MatrixRowViewModel
{
    internal MatrixRowViewModel(string header, MatrixCellViewModel[] cells)
    {
        Header = header;
        Cells  = cells;
    }

    public string               Header { get; }
    public MatrixCellViewModel[] Cells { get; }
}
