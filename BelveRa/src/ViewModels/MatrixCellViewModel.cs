/*
 * Holds one complex-valued cell of a coupling matrix for editing. Text typed into Text is trimmed
 * and parsed; a successful parse updates Value and reports the cell to its owning matrix, while a
 * failed parse keeps the text and sets HasError. Assign writes the value and text directly from
 * code and does not report back to the owner.
 */
using System;
using System.Numerics;
using BelveRa.Core.Models;
using BelveRa.Core.Numerics;

namespace BelveRa.ViewModels;

/// <summary>行列の 1 セル。値は複素数。</summary>
public sealed class MatrixCellViewModel : ObservableObject
{
    private readonly CouplingMatrixViewModel _owner;
    private bool _hasError;
    private string _text = "0";

    internal MatrixCellViewModel(CouplingMatrixViewModel owner, int row, int column, bool isReadOnly)
    {
        _owner     = owner;
        Row        = row;
        Column     = column;
        IsReadOnly = isReadOnly;
    }

    public int     Row        { get; }
    public int     Column     { get; }
    public bool    IsReadOnly { get; }
    /// <summary>数学上の値。</summary>
    public Complex Value      { get; private set; }
    /// <summary>入力された文字列を解釈できないとき true（値は更新せず、文字列は保持して入力継続できる）。</summary>
    public bool    HasError
    {
        get => _hasError;
        private set => SetProperty(ref _hasError, value);
    }

    /// <summary>セルに表示・入力する文字列。編集中はこの文字列を保持し、値は解釈できたら更新する。</summary>
    public string Text
    {
        get => _text;
        set
        {
            // Trimming happens before the comparison, so an edit that only adds whitespace, such
            // as " 1 " after "1", is ignored.
            var normalized = (value ?? string.Empty).Trim();
            if (normalized == _text)
            {
                return;
            }
            _text = normalized;
            OnPropertyChanged(nameof(Text));

            // On failure Value keeps its last parsed number, so the owner still sees the previous
            // valid value while the user fixes the text.
            if (ComplexText.TryParse(normalized, out var parsed))
            {
                Value    = parsed;
                HasError = false;
                _owner.OnCellEdited(this);
            }
            else
            {
                HasError = true;
            }
        }
    }

    /// <summary>値と表示文字列をセットする。</summary>
    internal void Assign(Complex value, string? text = null)
    {
        Value    = value;
        _text    = text ?? ComplexText.FormatDisplay(value);
        HasError = false;
        OnPropertyChanged(nameof(Text));
    }
}
