/*
 * xUnit tests for the core library, with one class per area. The areas are prototype and
 * coupling-matrix synthesis, frequency analysis with its input checks and linear solver,
 * normalized/bandpass conversion, CSV reading and writing, complex-number text, phase unwrapping
 * and specification conversions. Each test calls the static core APIs directly and compares values
 * to a stated number of decimals.
 */
using System.Numerics;
using BelveRa.Core.Analysis;
using BelveRa.Core.Filters;
using BelveRa.Core.IO;
using BelveRa.Core.Numerics;
using Xunit;

namespace BelveRa.Tests;

public class SynthesisTests
{
    [Fact]
    public void Chebyshev_ThreeResonators_GivesTabulatedPrototypeAndMatrix()
    {
        // g values for three resonators at 0.1 dB ripple, including the unit source and load
        // terms, so the array has n + 2 entries.
        double[] expected = [1, 1.0316, 1.1474, 1.0316, 1];
        double[] g = LowpassPrototype.Chebyshev(3, 0.1);
        Assert.Equal(expected.Length, g.Length);
        for (var k = 0; k < g.Length; k++)
        {
            Assert.Equal(expected[k], g[k], 4);
        }

        Complex[,] m = CouplingMatrixSynthesizer.Synthesize(TransferFunction.Chebyshev, 3, 0.1);
        Assert.Equal(5, m.GetLength(0));
        for (var i = 1; i < 5; i++)
        {
            // Adjacent couplings follow 1/sqrt(g[i-1]·g[i]); for i = 1 that is 1/sqrt(1.0316) ≈
            // 0.9846, and the matrix must be symmetric.
            Assert.Equal(1 / Math.Sqrt(expected[i - 1] * expected[i]), m[i - 1, i].Real, 3);
            Assert.Equal(m[i - 1, i], m[i, i - 1]);
        }
        // Non-adjacent nodes are uncoupled, and resonators carry no self-coupling.
        Assert.Equal(Complex.Zero, m[0, 2]);
        Assert.Equal(Complex.Zero, m[2, 2]);
    }

    [Fact]
    public void Butterworth_IgnoresRipple()
    {
        Complex[,] m = CouplingMatrixSynthesizer.Synthesize(TransferFunction.Butterworth, 2, 0);
        // For two resonators the g values are 1, √2, √2, 1. That gives 1/2^(1/4) ≈ 0.8409 at the
        // source and 1/√2 ≈ 0.7071 between the resonators; a ripple of 0 is accepted here.
        Assert.Equal(1 / Math.Sqrt(Math.Sqrt(2)), m[0, 1].Real, 6);
        Assert.Equal(1 / Math.Sqrt(2), m[1, 2].Real, 6);
        Assert.Equal(m[0, 1], m[2, 3]);
    }

    /// <summary>
    /// Zero resonators fail for both functions, and a zero or negative ripple fails for Chebyshev.
    /// </summary>
    [Theory]
    [InlineData(TransferFunction.Chebyshev, 0, 0.1)]
    [InlineData(TransferFunction.Butterworth, 0, 0.1)]
    [InlineData(TransferFunction.Chebyshev, 3, 0)]
    [InlineData(TransferFunction.Chebyshev, 3, -0.5)]
    public void InvalidOrderOrRipple_IsRefused(TransferFunction function, int resonators, double ripple) =>
        Assert.Throws<ArgumentOutOfRangeException>(() => CouplingMatrixSynthesizer.Synthesize(function, resonators, ripple));
}

public class AnalysisTests
{
    private static readonly AnalysisSettings Valid = new(2, 100, 5, 1.8, 2.2, 1001);

    /// <summary>
    /// Each row breaks one rule compared with Valid: a bandwidth of 4000 against a centre of 2,
    /// stop equal to start, a single point, and a NaN centre. Analyze must throw with a message
    /// that begins with the same text.
    /// </summary>
    [Theory]
    [InlineData(2, 4000, 5, 1.8, 2.2, 1001, "周波数帯域幅が中心周波数に対して広すぎます。")]
    [InlineData(2, 100, 5, 2.2, 2.2, 1001, "ストップ周波数はスタート周波数より大きくしてください。")]
    [InlineData(2, 100, 5, 1.8, 2.2, 1, "計算点数は 2 以上にしてください。")]
    [InlineData(double.NaN, 100, 5, 1.8, 2.2, 1001, "中心周波数は正の値にしてください。")]
    public void InvalidSettings_AreRefusedWithTheirMessage(double center, double bandwidth, double fbw, double start, double stop, int points, string message)
    {
        var settings = new AnalysisSettings(center, bandwidth, fbw, start, stop, points);
        Assert.Equal(message, settings.Validate());
        var ex = Assert.Throws<ArgumentException>(() => FrequencyAnalyzer.Analyze(CouplingMatrix.CreateDefault(4), settings));
        Assert.StartsWith(message, ex.Message);
    }

    [Fact]
    public void MatrixThatIsNotSquareOrTooSmall_IsRefused()
    {
        // 2×2 is below the three-node minimum, and 4×3 is not square.
        Assert.Throws<ArgumentException>(() => FrequencyAnalyzer.Analyze(new Complex[2, 2], Valid));
        Assert.Throws<ArgumentException>(() => FrequencyAnalyzer.Analyze(new Complex[4, 3], Valid));
    }

    [Fact]
    public void Analyze_ReadsTheUpperTriangle()
    {
        Complex[,] m = CouplingMatrixSynthesizer.Synthesize(TransferFunction.Chebyshev, 2, 0.1);
        Complex[,] upperOnly = (Complex[,])m.Clone();
        // Zeroing the lower subdiagonal leaves S21 unchanged, so the couplings come from the upper
        // triangle. The sweep must start at exactly 1.8 and end at exactly 2.2.
        upperOnly[1, 0] = upperOnly[2, 1] = upperOnly[3, 2] = 0;
        FrequencyResponse a = FrequencyAnalyzer.Analyze(m, Valid);
        FrequencyResponse b = FrequencyAnalyzer.Analyze(upperOnly, Valid);
        Assert.Equal(a.S21, b.S21);
        Assert.Equal(1.8, a.FrequenciesGHz[0], 12);
        Assert.Equal(2.2, a.FrequenciesGHz[^1], 12);
    }

    [Fact]
    public void SingularMatrix_Throws()
    {
        // An all-zero matrix is singular, and a right-hand side of the wrong length is an argument
        // error.
        Assert.Throws<InvalidOperationException>(() => ComplexLinearAlgebra.Solve(new Complex[3, 3], new Complex[3]));
        Assert.Throws<ArgumentException>(() => ComplexLinearAlgebra.Solve(new Complex[3, 3], new Complex[2]));
    }

    [Fact]
    public void Solve_PivotsOnAZeroDiagonal()
    {
        // Row 0 gives x1 = 3. Row 1 then gives 2·x0 + 3i = 4, so x0 = 2 − 1.5i. The zero at [0,0]
        // requires a row swap.
        var a = new Complex[,] { { 0, 1 }, { 2, Complex.ImaginaryOne } };
        Complex[] x = ComplexLinearAlgebra.Solve(a, [3, 4]);
        Assert.Equal(3, x[1].Real, 12);
        Assert.Equal(new Complex(2, -1.5), x[0]);
    }
}

public class ConverterTests
{
    [Fact]
    public void UnitExternalCoupling_AtFivePercent_IsQe20()
    {
        // The default 3×3 matrix has unit external couplings. At 5 % bandwidth each becomes 20
        // (1/0.05), and the zero self-coupling becomes the centre frequency, 2.
        Complex[,] b = BandpassParameterConverter.ToBandpass(CouplingMatrix.CreateDefault(3), 2, 0.05);
        Assert.Equal(20, b[0, 1].Real, 10);
        Assert.Equal(20, b[1, 2].Real, 10);
        Assert.Equal(2, b[1, 1].Real, 10);
        Assert.Equal(Complex.Zero, b[0, 2]);
        Assert.Equal(b[0, 1], b[1, 0]);
    }

    [Fact]
    public void RoundTrip_GivesTheMatrixBack()
    {
        Complex[,] m = CouplingMatrixSynthesizer.Synthesize(TransferFunction.Chebyshev, 4, 0.1);
        // An offset diagonal, a negative cross coupling and a negated input coupling check that
        // signs survive: the input stays negative, and the positive offset lands below the centre
        // of 2.
        m[2, 2] = 0.3;
        m[1, 4] = m[4, 1] = -0.2;
        m[0, 1] = m[1, 0] = -m[0, 1];
        Complex[,] b = BandpassParameterConverter.ToBandpass(m, 2, 0.05);
        Assert.True(b[0, 1].Real < 0);
        Assert.True(b[2, 2].Real < 2);
        Complex[,] back = BandpassParameterConverter.ToNormalized(b, 2, 0.05);
        for (var i = 0; i < 6; i++)
        {
            for (var j = 0; j < 6; j++)
            {
                Assert.Equal(m[i, j].Real, back[i, j].Real, 10);
                Assert.Equal(m[i, j].Imaginary, back[i, j].Imaginary, 10);
            }
        }
    }
}

public class CsvTests
{
    [Fact]
    public void MatrixCsv_RoundTrips()
    {
        Complex[,] m = CouplingMatrixSynthesizer.Synthesize(TransferFunction.Chebyshev, 3, 0.1);
        m[1, 2] = new Complex(0.5, -0.1);
        string text = CouplingMatrixCsv.Format(m);
        // Cells are separated by ", ", the first adjacent coupling is about 0.9846, and Parse must
        // give back exactly the same matrix.
        Assert.StartsWith("0, 0.98", text);
        Assert.Contains("0.5-0.1i", text);
        Assert.Equal(m, CouplingMatrixCsv.Parse(text));
    }

    [Fact]
    public void MatrixCsv_SkipsBlankLinesTrailingEmptyCellsAndQuotes()
    {
        // Covers a quoted cell, trailing empty cells, a blank line, a trailing cell holding one
        // space, and mixed CRLF and LF endings; the result is still a 3×3 matrix.
        Complex[,] m = CouplingMatrixCsv.Parse("\"1\",2,3,,\r\n\r\n4,5i,6\n7,8,9-1i, \n");
        Assert.Equal(new Complex(0, 5), m[1, 1]);
        Assert.Equal(new Complex(9, -1), m[2, 2]);
    }

    [Theory]
    [InlineData("1,2,3\n4,5\n7,8,9", "結合行列は正方行列にしてください。")]
    [InlineData("1,2\n3,4", "結合行列のサイズは3以上にしてください。")]
    [InlineData("\n \n", "ファイルにデータがありません。")]
    [InlineData("1,2,3\n4,5,6\n7,x,9", "3 行 2 列目の値「x」を数値として読み込めません。")]
    public void MatrixCsv_RefusesBadFiles(string text, string message) =>
        Assert.Equal(message, Assert.Throws<InvalidDataException>(() => CouplingMatrixCsv.Parse(text)).Message);

    [Fact]
    public void ResponseCsv_WritesHeaderThenRows()
    {
        // Header and rows are joined with ", ", and each line ends in CRLF. A header count or
        // column length that disagrees throws.
        string text = ResponseCsv.Format(["Freq.(GHz)", "S11(dB)", "S21(dB)"], [1.5, 2], [-0.25, 0], [-20, -3]);
        Assert.Equal("Freq.(GHz), S11(dB), S21(dB)\r\n1.5, -0.25, -20\r\n2, 0, -3\r\n", text);
        Assert.Throws<ArgumentException>(() => ResponseCsv.Format(["f", "a"], [1], [1], [1]));
        Assert.Throws<ArgumentException>(() => ResponseCsv.Format(["f", "a", "b"], [1, 2], [1], [1, 2]));
    }
}

public class ComplexTextTests
{
    /// <summary>
    /// Accepted forms: exponents (also after a space), j as the imaginary unit, +- as minus, a bare
    /// or upper-case i, a full-width plus and a minus-sign character.
    /// </summary>
    [Theory]
    [InlineData("1.227+0.1577i", 1.227, 0.1577)]
    [InlineData("3.2 e-4i", 0, 3.2e-4)]
    [InlineData("1e-3-2e+2j", 1e-3, -200)]
    [InlineData("1+-2i", 1, -2)]
    [InlineData("-i", 0, -1)]
    [InlineData("I", 0, 1)]
    [InlineData("1.2 ＋ 3i", 1.2, 3)]
    [InlineData("−0.5", -0.5, 0)]
    public void Parse_AcceptsTheListedForms(string text, double re, double im) =>
        Assert.Equal(new Complex(re, im), ComplexText.Parse(text));

    /// <summary>
    /// Both entry points must refuse empty text, NaN or infinity in either part, plain words, a
    /// second term without i, and a doubled sign.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("NaN")]
    [InlineData("Infinity")]
    [InlineData("1+NaNi")]
    [InlineData("abc")]
    [InlineData("1+2")]
    [InlineData("1+--2i")]
    public void Parse_RefusesGarbage(string text)
    {
        Assert.False(ComplexText.TryParse(text, out _));
        Assert.Throws<FormatException>(() => ComplexText.Parse(text));
    }

    [Fact]
    public void Format_DisplayAndRoundTrip()
    {
        // Display uses seven decimals. A part of size 1e-12 prints as zero, and when both parts
        // are that small the whole value is "0". Round-trip text uses the shortest form and parses
        // back exactly.
        Assert.Equal("0.5000000-0.1000000i", ComplexText.FormatDisplay(new Complex(0.5, -0.1)));
        Assert.Equal("0.0000000+2.0000000i", ComplexText.FormatDisplay(new Complex(1e-12, 2)));
        Assert.Equal("0", ComplexText.FormatDisplay(new Complex(-1e-12, 1e-12)));
        Assert.Equal("1-2.5i", ComplexText.FormatRoundTrip(new Complex(1, -2.5)));
        Assert.Equal("0", ComplexText.FormatReal(-0.0));
        var v = new Complex(0.1 / 3, -1.0 / 7);
        Assert.Equal(v, ComplexText.Parse(ComplexText.FormatRoundTrip(v)));
    }
}

public class PhaseAndSpecificationTests
{
    [Fact]
    public void Unwrap_JoinsJumpsAcross180()
    {
        // 170 to −175 is a step of −345, so 360 is added, giving 185; −170 to 170 becomes −190.
        // The third sequence comes back unchanged.
        Assert.Equal([170, 185, 165], PhaseUnwrapper.Unwrap([170, -175, 165]));
        Assert.Equal([-170, -190], PhaseUnwrapper.Unwrap([-170, 170]));
        Assert.Equal([10, -20, -320], PhaseUnwrapper.Unwrap([10, -20, -320]));
        Assert.Empty(PhaseUnwrapper.Unwrap([]));
    }

    [Fact]
    public void RoundRange_WidensTo180Steps()
    {
        // Bounds are widened outward to multiples of 180, with NaN ignored: −10 and 190 give −180
        // and 360. Equal zeros still span one step, and only NaN gives ±180.
        Assert.Equal((-180.0, 360.0), PhaseUnwrapper.RoundRange([-10, double.NaN, 190]));
        Assert.Equal((0.0, 180.0), PhaseUnwrapper.RoundRange([0, 0]));
        Assert.Equal((-180.0, 180.0), PhaseUnwrapper.RoundRange([double.NaN]));
    }

    [Fact]
    public void Specification_ConvertsBandwidthRippleAndClamps()
    {
        // 5 % of 2 is 100, and back again. A 0.1 dB ripple matches about 16.43 dB of return loss
        // in both directions. 9 resonators clamp to 5, 0 clamps to 1, and 20000 points clamp to
        // 10000.
        Assert.Equal(100, FilterSpecification.BandwidthFromFbwPercent(5, 2));
        Assert.Equal(5, FilterSpecification.FbwPercentFromBandwidth(100, 2));
        double rl = FilterSpecification.ReturnLossFromRipple(0.1);
        Assert.Equal(16.43, rl, 2);
        Assert.Equal(0.1, FilterSpecification.RippleFromReturnLoss(rl), 6);
        Assert.Equal(5, FilterSpecification.ClampResonators(9));
        Assert.Equal(1, FilterSpecification.ClampResonators(0));
        Assert.Equal(10000, FilterSpecification.ClampFrequencyPoints(20000));
    }
}
