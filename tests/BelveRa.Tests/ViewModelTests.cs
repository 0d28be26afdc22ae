/*
 * xUnit tests for the two view models. JobTests pair a fresh settings model with a grid reset to
 * resonators + 2, and run synthesis, analysis, bandpass conversion and CSV export and import
 * through them. The other classes check the settings defaults, clamping, validation and derived
 * flag, and the grid's building, mirroring, error reporting and copying.
 */
using System.ComponentModel;
using System.Numerics;
using BelveRa.Core.Analysis;
using BelveRa.Core.Filters;
using BelveRa.Core.IO;
using BelveRa.ViewModels;
using Xunit;

namespace BelveRa.Tests;

/// <summary>MainWindow が結ぶ順に、ビューモデルとコアを通して各操作をたどる。</summary>
public class JobTests
{
    private readonly FilterSettingsViewModel _settings = new();
    private readonly CouplingMatrixViewModel _matrix = new();

    /// <summary>
    /// xUnit builds a new instance per test, so each test starts from a default 6×6 grid.
    /// </summary>
    public JobTests() => _matrix.Reset(_settings.NumberOfResonators + 2);

    private Complex[,] GridMatrix()
    {
        // Fails the test with the grid's own error text if any cell is unreadable.
        Assert.True(_matrix.TryGetMatrix(out Complex[,] m, out string? error), error);
        return m;
    }

    [Fact]
    public void SynthesizeThenAnalyze_GivesTheChebyshevResponseAtTheCenter()
    {
        _matrix.Load(CouplingMatrixSynthesizer.Synthesize(_settings.TransferFunction, _settings.NumberOfResonators, _settings.Ripple));
        FrequencyResponse r = FrequencyAnalyzer.Analyze(GridMatrix(), _settings.ToAnalysisSettings());

        Assert.Equal(1001, r.Count);
        // 1001 points over 1.8–2.2 GHz step by 0.0004, so index 500 is exactly 2.0. There S21
        // equals the −0.1 dB ripple and S11 the matching return loss, while 1.8 GHz must be below
        // −30 dB.
        int center = Array.IndexOf(r.FrequenciesGHz, 2.0);
        Assert.Equal(500, center);
        Assert.Equal(-0.1, FrequencyResponse.MagnitudeDb(r.S21)[center], 2);
        Assert.Equal(-16.4, FrequencyResponse.MagnitudeDb(r.S11)[center], 1);
        Assert.True(FrequencyResponse.MagnitudeDb(r.S21)[0] < -30);
    }

    [Fact]
    public void BandpassViewAndBack_KeepsTheMatrix()
    {
        Complex[,] normalized = GridMatrix();
        // A unit external coupling at 5 % shows as 20; converting the shown grid back gives 1, and
        // a zero diagonal shows as "0".
        _matrix.Load(BandpassParameterConverter.ToBandpass(normalized, _settings.CenterFrequency, _settings.Fbw / 100.0));
        Assert.Equal("20.0000000", _matrix.Rows[0].Cells[1].Text);
        _matrix.Load(BandpassParameterConverter.ToNormalized(GridMatrix(), _settings.CenterFrequency, _settings.Fbw / 100.0));
        Assert.Equal("1.0000000", _matrix.Rows[0].Cells[1].Text);
        Assert.Equal("0", _matrix.Rows[2].Cells[2].Text);
    }

    [Fact]
    public void ExportThenImport_RestoresTheEditedMatrix()
    {
        // The edit is mirrored into [3,1], which is the cell checked after the import.
        _matrix.Rows[1].Cells[3].Text = "0.25";
        string path = Path.GetTempFileName();
        try
        {
            CouplingMatrixCsv.Write(path, GridMatrix());
            // 0xEF would begin a UTF-8 byte order mark, so the file must be written without one.
            Assert.NotEqual(0xEF, File.ReadAllBytes(path)[0]);
            // Shrinking to 3 first makes Load rebuild the grid back to 6.
            _matrix.Reset(3);
            Complex[,] imported = CouplingMatrixCsv.Read(path);
            _matrix.Load(imported);
            // 6 − 2 = 4 resonators.
            _settings.NumberOfResonators = imported.GetLength(0) - 2;
        }
        finally
        {
            File.Delete(path);
        }
        Assert.Equal(6, _matrix.Size);
        Assert.Equal(4, _settings.NumberOfResonators);
        Assert.Equal(new Complex(0.25, 0), GridMatrix()[3, 1]);
    }
}

public class FilterSettingsViewModelTests
{
    private readonly FilterSettingsViewModel _settings = new();

    [Fact]
    public void Defaults_GiveValidSettingsWith100MHzBandwidth()
    {
        AnalysisSettings s = _settings.ToAnalysisSettings();
        Assert.Null(s.Validate());
        Assert.Equal(new AnalysisSettings(2, 100, 5, 1.8, 2.2, 1001), s);
        Assert.Equal(TransferFunction.Chebyshev, _settings.TransferFunction);
        Assert.Equal(4, _settings.NumberOfResonators);
        Assert.Equal(0.1, _settings.Ripple);
        Assert.Equal(Enum.GetValues<TransferFunction>(), _settings.TransferFunctions);
    }

    [Fact]
    public void ResonatorsOutOfRange_AreClampedWithANoticeFirst()
    {
        var events = new List<string>();
        _settings.Notice += message => events.Add("notice:" + message);
        _settings.PropertyChanged += (_, e) => events.Add("changed:" + e.PropertyName);

        // 9 exceeds the maximum and becomes 5. The notice must come before the single
        // PropertyChanged, and an in-range value raises no notice.
        _settings.NumberOfResonators = 9;

        Assert.Equal(5, _settings.NumberOfResonators);
        Assert.Equal(2, events.Count);
        Assert.StartsWith("notice:", events[0]);
        Assert.Contains("5", events[0]);
        Assert.Equal("changed:NumberOfResonators", events[1]);

        events.Clear();
        _settings.NumberOfResonators = 3;
        Assert.Equal(["changed:NumberOfResonators"], events);
    }

    [Fact]
    public void NotPositiveFiniteValue_ThrowsAndKeepsTheOldValue()
    {
        // Both setters throw and leave the defaults in place.
        Assert.Throws<ArgumentException>(() => _settings.Ripple = -0.1);
        Assert.Throws<ArgumentException>(() => _settings.StopFrequency = double.PositiveInfinity);
        Assert.Equal(0.1, _settings.Ripple);
        Assert.Equal(2.2, _settings.StopFrequency);
    }

    [Fact]
    public void Butterworth_MakesTheRippleNotEditable()
    {
        var changed = new List<string?>();
        _settings.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        Assert.True(_settings.IsLossEditable);

        // The derived flag flips, and its change is announced along with TransferFunction.
        _settings.TransferFunction = TransferFunction.Butterworth;

        Assert.False(_settings.IsLossEditable);
        Assert.Contains(nameof(FilterSettingsViewModel.IsLossEditable), changed);
    }
}

public class CouplingMatrixViewModelTests
{
    private readonly CouplingMatrixViewModel _matrix = new();

    [Fact]
    public void Reset_BuildsTheDefaultGridWithLockedCells()
    {
        int sizeChanges = 0;
        _matrix.SizeChanged += (_, _) => sizeChanges++;
        // SizeChanged is raised once for the first build. Adjacent nodes hold 1.0000000 on both
        // sides, and other cells hold "0". [0,0], [5,5] and [3,2] are read-only, while [2,2] and
        // [0,5] stay editable.
        _matrix.Reset(6);

        Assert.Equal(1, sizeChanges);
        Assert.Equal(6, _matrix.Size);
        Assert.Equal(6, _matrix.Rows.Count);
        Assert.All(_matrix.Rows, row => Assert.Equal(6, row.Cells.Length));
        Assert.Equal(["S", "1", "2", "3", "4", "L"], _matrix.Rows.Select(r => r.Header));
        Assert.Equal("1.0000000", _matrix.Rows[2].Cells[3].Text);
        Assert.Equal("1.0000000", _matrix.Rows[3].Cells[2].Text);
        Assert.Equal("0", _matrix.Rows[2].Cells[4].Text);
        Assert.True(_matrix.Rows[0].Cells[0].IsReadOnly);
        Assert.True(_matrix.Rows[5].Cells[5].IsReadOnly);
        Assert.True(_matrix.Rows[3].Cells[2].IsReadOnly);
        Assert.False(_matrix.Rows[2].Cells[2].IsReadOnly);
        Assert.False(_matrix.Rows[0].Cells[5].IsReadOnly);
    }

    [Fact]
    public void EditedCell_IsMirroredAndRead()
    {
        _matrix.Reset(6);
        // Surrounding spaces are trimmed in the mirrored text, and both positions read back as 0.5
        // − 0.1i.
        _matrix.Rows[1].Cells[4].Text = " 0.5-0.1i ";

        Assert.Equal("0.5-0.1i", _matrix.Rows[4].Cells[1].Text);
        Assert.True(_matrix.TryGetMatrix(out Complex[,] m, out string? error));
        Assert.Null(error);
        Assert.Equal(new Complex(0.5, -0.1), m[1, 4]);
        Assert.Equal(new Complex(0.5, -0.1), m[4, 1]);
    }

    [Fact]
    public void UnreadableCell_MakesTryGetMatrixFail()
    {
        _matrix.Reset(4);
        _matrix.Rows[0].Cells[1].Text = "0.3";
        // The valid edit is mirrored and the unreadable one is not, so [1,0] keeps 0.3. The error
        // names row 1, column 2 in 1-based terms.
        _matrix.Rows[0].Cells[1].Text = "1.2.3";

        Assert.True(_matrix.Rows[0].Cells[1].HasError);
        Assert.Equal("0.3", _matrix.Rows[1].Cells[0].Text);
        Assert.False(_matrix.TryGetMatrix(out _, out string? error));
        Assert.Equal("1 行 2 列目の値「1.2.3」を数値として読み込めません。", error);
    }

    [Fact]
    public void Load_ResizesOnlyWhenTheSizeDiffers()
    {
        _matrix.Reset(6);
        int sizeChanges = 0;
        _matrix.SizeChanged += (_, _) => sizeChanges++;

        // Going from 6 to 5 rebuilds once. Three Butterworth resonators also give size 5, so the
        // rows are reused and only the values change: [1,2] = 1/√2.
        _matrix.Load(CouplingMatrix.CreateDefault(5));
        _matrix.Load(CouplingMatrixSynthesizer.Synthesize(TransferFunction.Butterworth, 3, 0));

        Assert.Equal(1, sizeChanges);
        Assert.Equal(5, _matrix.Rows.Count);
        Assert.Equal("L", _matrix.Rows[4].Header);
        Assert.Equal("0.7071068", _matrix.Rows[1].Cells[2].Text);
    }

    [Fact]
    public void TabSeparatedText_CopiesTheCellsAsShown()
    {
        _matrix.Reset(3);
        // Text is copied as typed ("2i"), with cells joined by tabs and every row, the last
        // included, ended with CRLF.
        _matrix.Rows[1].Cells[1].Text = "2i";
        Assert.Equal("0\t1.0000000\t0\r\n1.0000000\t2i\t1.0000000\r\n0\t1.0000000\t0\r\n", _matrix.ToTabSeparatedText());
    }
}
