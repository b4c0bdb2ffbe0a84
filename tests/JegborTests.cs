/*
 * Tests for the Jegbor sheet that drive it the way a user would, by passing typed lines to
 * ExecuteCommand and then evaluating. The first class checks values, formulas, ranges, formatting,
 * copying and the error messages, all through the Type and Shown helpers. The second class also
 * redirects Console and the current folder, to run Program.Main, draw a cell, and save and load
 * files. Each of its tests gets a fresh temporary folder, and Dispose puts Console and the folder
 * back afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Xunit;

namespace Jegbor.Tests
{
    /// <summary>
    /// The jobs and their rules that need neither Console nor the current folder.
    /// </summary>
    public class JegborTests
    {
        /// <summary>
        /// Hands each line to ExecuteCommand, as Iras.WriteCellText does, then evaluates the sheet
        /// as the next round of Program.Main does.
        /// </summary>
        internal static Jegbor Type(params string[] lines)
        {
            // The sheet is evaluated only once, after every line has run, so a formula may refer
            // to a cell that is typed later.
            Jegbor sheet = new Jegbor();
            foreach (string line in lines)
                sheet.ExecuteCommand(line);
            sheet.EvaluateCells();
            return sheet;
        }

        internal static string Shown(Jegbor sheet, string id)
        {
            // Returns the text a cell shows, with its decimals format applied, rather than its raw
            // value.
            return sheet.GetCell(id).GetFormatted();
        }

        [Fact]
        public void NumberGoesIntoSelectedCell()
        {
            // No cell is chosen first, so "5" lands in A1. "2,5" is displayed as "2.5", so input
            // and output use different separators.
            Jegbor sheet = Type("5", "G B1", "2,5");
            Assert.Equal("5", Shown(sheet, "A1"));
            Assert.Equal("2.5", Shown(sheet, "B1"));

            // Where ',' is the decimal separator, both signs still work, in formulas too.
            CultureInfo old = CultureInfo.CurrentCulture;
            // CurrentCulture belongs to the running thread, so the finally block restores it.
            // Otherwise later tests on the same thread would parse with the comma culture.
            CultureInfo.CurrentCulture = new CultureInfo("hu-HU");
            try
            {
                // A formula mixes both separators: 1.5 + 2.5 gives 4.
                Jegbor hu = Type("2,5", "G B1", "1.5", "G C1", "=OSSZEG(1.5;2,5)");
                Assert.Equal(2.5, hu.GetCell("A1").Evaluate(EvalType.Default));
                Assert.Equal(1.5, hu.GetCell("B1").Evaluate(EvalType.Default));
                Assert.Equal(4, hu.GetCell("C1").Evaluate(EvalType.Default));
            }
            finally
            {
                CultureInfo.CurrentCulture = old;
            }
        }

        [Fact]
        public void FormulasComputeFromTypedCells()
        {
            // From A1=5 and B1=4 the sums, products and quotients are 9, 15 and 1.25. The nested
            // D2 gives 1 + 2·3 = 7.
            Jegbor sheet = Type("5", "G B1", "4",
                "G A2", "=OSSZEG(A1;B1)",
                "G B2", "=SZORZAT(A1;3)",
                "G C2", "=HANYADOS(A1;B1)",
                "G D2", "=OSSZEG(1;SZORZAT(2;3))");
            Assert.Equal("9", Shown(sheet, "A2"));
            Assert.Equal("15", Shown(sheet, "B2"));
            Assert.Equal("1.25", Shown(sheet, "C2"));
            Assert.Equal("7", Shown(sheet, "D2"));
        }

        [Fact]
        public void RangeCoversBlockInEitherOrder()
        {
            // C1 adds the four cells, 1+2+3+4 = 10. C2 names the same block from its other corner
            // and multiplies them, 1·2·3·4 = 24.
            Jegbor sheet = Type("1", "G B1", "2", "G A2", "3", "G B2", "4",
                "G C1", "=OSSZEG(A1:B2)",
                "G C2", "=SZORZAT(B2:A1)");
            Assert.Equal("10", Shown(sheet, "C1"));
            Assert.Equal("24", Shown(sheet, "C2"));
        }

        [Fact]
        public void EmptyCellsAreIdentityInRangeAndFailDivision()
        {
            // Only A1=2 and B2=3 hold values. The empty A2 and B1 add nothing to the sum (5) and
            // do not change the product (6).
            Jegbor sheet = Type("2", "G B2", "3",
                "G C1", "=OSSZEG(A1:B2)",
                "G C2", "=SZORZAT(A1:B2)");
            Assert.Equal("5", Shown(sheet, "C1"));
            Assert.Equal("6", Shown(sheet, "C2"));

            // B3 is empty, so the division throws instead of treating the cell as zero.
            Exception ex = Assert.ThrowsAny<ArgumentException>(() => Type("=HANYADOS(1;B3)"));
            Assert.Equal("Osztás üres cellával", ex.Message);
        }

        [Fact]
        public void GoSelectsCellForNextValue()
        {
            Jegbor sheet = Type("G C3", "7");
            Assert.Equal("7", Shown(sheet, "C3"));
            Assert.Equal("", Shown(sheet, "A1"));
            // 7 and 9 both fall outside the grid, so the setters reject them before any cell is
            // chosen.
            Assert.Throws<ArgumentOutOfRangeException>(() => sheet.CurrentX = 7);
            Assert.Throws<ArgumentOutOfRangeException>(() => sheet.CurrentY = 9);
        }

        [Fact]
        public void FormatSetsDecimalsOfSelectedCell()
        {
            // F changes the decimals of the selected cell. 1/3 shows as "0.333" with 3 decimals
            // and as "0" with none.
            Assert.Equal("0.333", Shown(Type("=HANYADOS(1;3)", "F 3"), "A1"));
            Assert.Equal("0", Shown(Type("=HANYADOS(1;3)", "F 0"), "A1"));

            Assert.Equal("1.23", Jegbor.FormatDouble(1.2345, 2));
            Assert.Equal("1.500", Jegbor.FormatDouble(1.5, 3));
            Assert.Equal("2", Jegbor.FormatDouble(1.7, 0));
            Assert.Equal("7.00", Jegbor.FormatDouble(7, 2));
            // Rounding can carry into the integer part: 9.996 at 2 decimals becomes "10.00". Zeros
            // are padded, as with 7 becoming "7.00".
            Assert.Equal("10.00", Jegbor.FormatDouble(9.996, 2));
            Assert.Equal("-1.25", Jegbor.FormatDouble(-1.254, 2));
            Assert.Equal("0.33", Jegbor.FormatDouble(1.0 / 3, 2));
        }

        [Fact]
        public void CopyKeepsValueWhenSourceChanges()
        {
            // The copy stores the value 5 in B2, not a link to A1. Typing 6 into A1, which stays
            // selected, leaves B2 at 5.
            Jegbor sheet = Type("5", "C A1;B2", "6");
            Assert.Equal("5", Shown(sheet, "B2"));
            Assert.Equal("6", Shown(sheet, "A1"));
        }

        [Theory]
        [InlineData("=OSSZEG(1;2", "Hiba: Hiányzó zárójel.")]
        [InlineData("=OSSZEG(1; 2)", "Hiba: Felesleges szóköz.")]
        [InlineData("=ATLAG(1;2)", "Hiba: Nem létező függvény.")]
        [InlineData("=OSSZEG(1)", "Hiba: Túl kevés paraméter.")]
        [InlineData("=HANYADOS(1;0)", "Hiba: Nullával való osztás.")]
        [InlineData("=HANYADOS(B1:B2)", "Hiba: Cellaintervallumon nem végezhető osztás.")]
        [InlineData("=OSSZEG(B1:5)", "Hiba: A ':' operátor mindkét oldalán cellának kell állnia!")]
        [InlineData("=OSSZEG(A9;1)", "Hiba: Hibás cella.")]
        public void FormulaErrorsAreRaisedOnEvaluation(string formula, string message)
        {
            // These errors come from EvaluateCells inside Type, not from ExecuteCommand. ThrowsAny
            // also accepts subclasses of ArgumentException.
            Exception ex = Assert.ThrowsAny<ArgumentException>(() => Type(formula));
            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void CircularReferenceIsRaisedUntilFixed()
        {
            Jegbor sheet = new Jegbor();
            // A1 points to B1 and B1 back to A1, so neither can be evaluated.
            sheet.ExecuteCommand("=B1");
            sheet.ExecuteCommand("G B1");
            sheet.ExecuteCommand("=A1");
            Exception ex = Assert.ThrowsAny<ArgumentException>(() => sheet.EvaluateCells());
            Assert.Equal("Körkörös hivatkozás", ex.Message);

            // B1 is still selected, so 3 replaces its formula. This breaks the loop, and A1 then
            // shows 3 through B1.
            sheet.ExecuteCommand("3");
            sheet.EvaluateCells();
            Assert.Equal("3", Shown(sheet, "A1"));
        }

        [Theory]
        [InlineData("12a", "Hibás szám formátum")]
        [InlineData("G Z1", "Érvénytelen mező azonosító \"Z1\"")]
        [InlineData("F 4", "A tizedesjegyek számának 0 és 3 között kell lennie")]
        [InlineData("C A1", "A paraméternek pontosan egy ;-t kell tartalmaznia")]
        public void CommandErrors(string command, string message)
        {
            Exception ex = Assert.ThrowsAny<ArgumentException>(() => new Jegbor().ExecuteCommand(command));
            // Contains, not Equal, lets the test pass when the exception adds text around the
            // expected message.
            Assert.Contains(message, ex.Message);
        }
    }

    /// <summary>
    /// Tests that change Console or the current folder, which the whole process shares; one class
    /// is one collection, so they never run at once.
    /// </summary>
    public class ConsoleAndFolderTests : IDisposable
    {
        /// <summary>
        /// These initializers run before the constructor, so the old Console streams and folder are
        /// captured before anything is changed. xUnit builds a new instance for each test.
        /// </summary>
        private readonly TextReader oldIn = Console.In;
        private readonly TextWriter oldOut = Console.Out;
        private readonly string oldDir = Directory.GetCurrentDirectory();
        private readonly string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ConsoleAndFolderTests()
        {
            Directory.CreateDirectory(tempDir);
            Directory.SetCurrentDirectory(tempDir);
        }

        public void Dispose()
        {
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
            Directory.SetCurrentDirectory(oldDir);
            // Deletes the temporary folder recursively, together with any files a test saved into
            // it.
            Directory.Delete(tempDir, true);
        }

        [Fact]
        public void StartDrawsGridAndQuitEnds()
        {
            StringWriter output = new StringWriter();
            // The input types 5 into A1, moves to B1, then enters q followed by an empty line.
            Console.SetIn(new StringReader("5\nG B1\nq\n\n"));
            Console.SetOut(output);
            // kilep is static, so an earlier run could leave it set; it is cleared so that Main
            // enters its loop.
            Program.kilep = false;

            // Main is not public, so it is found and called through reflection with an empty
            // argument list.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new string[0] });

            string shown = output.ToString();
            Assert.Contains("|     A     |", shown);
            Assert.Contains("|5          |", shown);
            Assert.Contains("Viszontlátásra! ;)", shown);
        }

        [Fact]
        public void WriteCellCutsLongValueToEleven()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // The cell holds a 15-digit number, but only its first 11 characters appear between
            // the bars.
            Iras.WriteCell(0, 0, JegborTests.Type("123456789012345"));
            Assert.Contains("|12345678901|", output.ToString());
        }

        [Fact]
        public void SaveThenLoadBringsBackSheet()
        {
            // A1=5 and B1=A1+1 are saved, then overwritten with 9 and 1. Loading brings back 5,
            // and the formula recomputes 6.
            Jegbor sheet = JegborTests.Type("5", "G B1", "=OSSZEG(A1;1)", "S proba",
                "G A1", "9", "G B1", "1", "L proba");
            // The file is found as PROBA.XLH, in upper case with that extension, even though the
            // command said "proba".
            Assert.True(File.Exists(Path.Combine(tempDir, "PROBA.XLH")));
            Assert.Equal("5", JegborTests.Shown(sheet, "A1"));
            Assert.Equal("6", JegborTests.Shown(sheet, "B1"));
        }

        [Fact]
        public void LoadErrors()
        {
            Exception missing = Assert.ThrowsAny<ArgumentException>(() => JegborTests.Type("L nincs"));
            Assert.Equal("Hiba: A megadott fájl nem létezik.", missing.Message);

            // The first row has five cells and the second only three, so loading fails on row 2.
            File.WriteAllText(Path.Combine(tempDir, "ROSSZ.XLH"), "1|2|3|4|5\n1|2|3\n");
            Exception badRow = Assert.ThrowsAny<ArgumentException>(() => JegborTests.Type("L rossz"));
            Assert.Equal("Hiba a fájlban: A(z) 2. sorban nem megfelelő a cellák száma.", badRow.Message);
        }
    }
}
