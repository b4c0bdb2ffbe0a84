using System;
using System.Collections.Generic;

namespace Jegbor
{
    /// <summary>
    /// Jegbörze
    /// </summary>
    public class Jegbor
    {
        /// <summary>
        /// Selected cell as column (0..4) and row (0..7); it indexes cells as [column, row], the
        /// same order as GetCell(i, j).
        /// </summary>
        private int fCurrentX = 0; // A kiválasztott kordináták
        private int fCurrentY = 0;

        /// <summary>
        /// A kijelölt cellát adja vissza.
        /// </summary>
        public BaseCell CurrentCell
        {
            // No range check here, so it relies on fCurrentX and fCurrentY staying inside 0..4 and
            // 0..7.
            get {
                return cells[fCurrentX, fCurrentY];
            }
        }
 
        /// <summary>
        /// Az összes cella újraértékelése.
        /// </summary>
        public void EvaluateCells()
        {
            // Every cell is reset before any is evaluated, so formula cells already evaluated
            // through a reference do not return a value cached from an earlier pass. Those are
            // cells left in AfterEval by another cell's evaluation.
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0;j<8;j++)
                    cells[i, j].ResetEval();
            }

            // Evaluation order does not matter. A formula cell reached first through a reference
            // is evaluated then and cached, and the outer loop later gets its stored value.
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 8;j++)
                    cells[i, j].Evaluate(EvalType.Default);
            }
        }
        /// <summary>
        /// Always 5 columns by 8 rows. Every loop and range check in this class hard-codes those
        /// bounds.
        /// </summary>
        private BaseCell[,] cells; // A Jegbörzét layout-ban tároló mátrix


        /// <summary>
        /// A konstruktor inicializálja a jegbörze tömböt üres cellákkal.
        /// </summary>
        public Jegbor() {
            // Every slot gets a cell, so the rest of the class never checks an entry for null.
            cells = new BaseCell[5, 8];
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 8; j++)
                    cells[i, j] = new BaseCell(this);
            }
        }

        /// <summary>
        /// A visszaadott jegbörzecella
        /// </summary>
        /// <param name="i">Oszlop</param>
        /// <param name="j">Sor</param>
        /// <returns></returns>
        public BaseCell GetCell(int i, int j) {
            // Bounds-checked access. The string overload and the direct cells[] indexing further
            // down do their own checks or none.
            if (i >= 0 && i < 5 && j >= 0 && j < 8)
                return cells[i, j];
            throw new ArgumentOutOfRangeException("Táblázaton kívüli tartomány");
        }

        /// <summary>
        /// A visszaadott jegbörzecella ID-ja alapján
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns></returns>
        public BaseCell GetCell(String id)
        {
            int col = 0, row = 0;
            // ExtractCellPos matches upper-case letters only, so the id is upper-cased first, as
            // IsCell accepts "a1" too.
            ExtractCellPos(id.ToUpper(), ref col, ref row);
            return cells[col, row];
        }


        /// <summary>
        /// Megkeresi az első, zárójelen kívül álló ';' vagy ':' elválasztót.
        /// </summary>
        /// <param name="fx">Bemenet</param>
        /// <param name="type">Tipus 0 = semmi; 1 = ";" ; 2 = ":"</param>
        /// <returns>A megtalált operátoronak a pozíciója</returns>
        public int FindSeparator(string fx, ref int type) {
            // Separators inside nested parentheses belong to a sub-formula, so only those at depth
            // zero count. In "(A1;A2);B1" the match is at index 7.
            int bracketDepth = 0; // A zárójelek mélysége
            int sepPos = -1; // Az operátor pozíciója
            for (int i = 0;i<fx.Length;i++) {
                switch (fx[i]) { // zárójelek kezelése
                    case '(': bracketDepth++;break;
                    case ')': bracketDepth--;break;
                    case ';' :
                        if (bracketDepth == 0) {
                            sepPos = i;
                            type = 1;
                        }
                        break;
                    case ':':
                        if (bracketDepth == 0) {
                            sepPos = i;
                            type = 2;
                        }
                        break;
                }
                // Stops at the first top-level separator. Everything to its right becomes the
                // second operand, which is how "OSSZEG(1;OSSZEG(2;3))" splits into "1" and
                // "OSSZEG(2;3)".
                if (sepPos > -1)
                    break;
            }
            // Returns -1 when there is no top-level separator, and type then keeps the value it
            // was passed in with.
            return sepPos;
        }


        /// <summary>
        /// Jegbórze elmentése fájlba
        /// </summary>
        /// <param name="fn">A fájl neve</param>
        public void Save(string fn) {
            if (!(fn.IndexOf(' ') == -1))
                throw new ArgumentException("Hiba: Felesleges szóköz.");

            // The extension check is case-sensitive, so "a.xlh" becomes "a.xlh.XLH". The
            // ExecuteCommand path upper-cases the name first, so it always ends in ".XLH".
            if (fn.Length < 4 || !(fn.Substring(fn.Length - 4, 4) == ".XLH"))
                fn += ".XLH";

            // The old file is removed first so a shorter new sheet leaves no trailing lines from
            // the previous one.
            if (System.IO.File.Exists(fn))
                System.IO.File.Delete(fn);

            System.IO.FileStream fstr = System.IO.File.Create(fn);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fstr);
            string rowText;

            try {
                // Row-major file layout: 8 lines of 5 raw cell texts joined by '|'. Load expects
                // exactly this shape. A cell text containing '|' would break the column count on
                // reload.
                for (int i = 0; i <= 7; i++) {
                    rowText = "";
                    for (int j = 0; j <= 4; j++) {
                        // Saves the raw text, meaning the formula with its leading '=' or the number.
                        // Decimals are not written, so they are lost on reload except where SetCell
                        // keeps an existing cell's setting.
                        rowText += GetCell(j, i).GetText();
                        if (j != 4) rowText += "|";
                    }
                    sw.WriteLine(rowText);
                }
            }
            finally {
                sw.Close();
                fstr.Close();
            }
        }

        /// <summary>
        /// Jegbörze betöltése fájlból
        /// </summary>
        /// <param name="fn">A fájl neve</param>
        public void Load(string fn) {
            // Same name rules as Save, so a name saved through the program can be loaded with the
            // same argument.
            if (!(fn.IndexOf(' ') == -1))
                throw new ArgumentException("Hiba: Felesleges szóköz.");

            if (fn.Length < 4 || !(fn.Substring(fn.Length - 4, 4) == ".XLH"))
                fn += ".XLH";

            if (!System.IO.File.Exists(fn))
                throw new ArgumentException("Hiba: A megadott fájl nem létezik.");

            System.IO.FileStream fstr = System.IO.File.OpenRead(fn);
            System.IO.StreamReader sr = new System.IO.StreamReader(fstr);

            // Cells are set one at a time. If a later line fails, the rows already read stay
            // loaded and the sheet is left partly overwritten.
            try {
                for (int i = 0; i <= 7; i++) {
                    // If the file has fewer than 8 lines, ReadLine returns null and the Split that
                    // follows throws.
                    string line = sr.ReadLine();
                    string[] cellsStr = line.Split('|');
                    // A row must have exactly 5 fields. An empty field yields an empty BaseCell
                    // through SetCell.
                    if (cellsStr.Length != 5)
                        throw new ArgumentException("Hiba a fájlban: A(z) " + (i + 1) +". sorban nem megfelelő a cellák száma.");
                    for (int j = 0; j <= 4; j++) {
                        // SetCell keeps each target's Decimals, so loading replaces contents but
                        // keeps the current decimal settings.
                        SetCell(j, i, cellsStr[j]);
                    }
                }
            }
            finally {
                sr.Close();
                fstr.Close();
            }
        }

        /// <summary>
        /// Kiértékeli a megadott függvényt
        /// </summary>
        /// <param name="fx">Amit kiértékel</param>
        /// <param name="et">A kiértékelés típusa alapból EvalType.Default</param>
        /// <returns>A vissza adott érték</returns>
        public double ParseFunction(string fx, EvalType et)
        {
            if (IsCell(fx))
            {
                return GetCell(fx).Evaluate(et); // Ha egy cella, akkor visszadja azt.
            }
            else if (fx.IndexOf('(') == -1) // Ha nincs zárójel, az biztos, hogy szám
            {
                // ',' is turned into '.' and read with the invariant culture, as in SetCell, so
                // either separator works whatever the current culture.
                return System.Convert.ToDouble(fx.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture); // Ezért visszadjuk a beadott számot
            }
            else // Ha függvény, akkor kezeljük
            {
                string lastStr, funcStr; // A kivett kifejezések string értéke

                if (fx[fx.Length - 1] != ')') // Már csak a zárójeles verzió marad, így ellenőrzi, hogy van-e
                    throw new ArgumentException("Hiba: Hiányzó zárójel.");

                if (!(fx.IndexOf(' ') == -1))
                    throw new ArgumentException("Hiba: Felesleges szóköz.");

                int firstBr = fx.IndexOf('(');

                if (firstBr == -1) { // Ha nincs bent a zárójel, akkor hibás.
                    throw new ArgumentException("Hiba: A bemenet nem függvény.");
                }

                funcStr = fx.Substring(0, firstBr); // Az elején lévő rész lesz a function
                // Strips the function name and the outer parentheses: "OSSZEG(A1;B2)" gives
                // funcStr "OSSZEG" and lastStr "A1;B2". The length is total minus the name, '('
                // and the final ')'.
                lastStr = fx.Substring(firstBr + 1, fx.Length - (firstBr + 2)); // A zárójeles része

                
                string str1, str2;
                int sepType = 0;

                // Every function takes exactly two operands, or a single "X:Y" range. A
                // one-argument call ends in the "too few parameters" error below.
                int sepLoc = FindSeparator(lastStr, ref sepType); // Operátor helyének megkeresése

                if (sepLoc == -1) { // Ha nincs operátor
                throw new ArgumentException("Hiba: Túl kevés paraméter.");
                }

                str1 = lastStr.Substring(0, sepLoc); // Az operátortól balra eső rész
                str2 = lastStr.Substring(sepLoc + 1, lastStr.Length - (sepLoc + 1)); // Az operátortól jobbra eső rész

                funcStr = funcStr.ToUpper(); // Kisbetű nagybetű nem számít
                switch (funcStr) { // A felismert függvény alapján kiértékeli
                    // The function name overrides et, and et is passed down to operands. An empty
                    // cell used as an operand then returns the identity for the operation: 0 for
                    // sum, 1 for product.
                    case "OSSZEG": et = EvalType.Addition;
                        break;
                    case "SZORZAT": et = EvalType.Multiplication;
                        break;
                    case "HANYADOS": et = EvalType.Division;
                        break;
                    default: throw new ArgumentException("Hiba: Nem létező függvény.");
                }

                if (sepType == 1) { // Hagyományos függvény
                    double val1, val2;

                    // Both operands are evaluated recursively, so nested calls and cell references
                    // may appear on either side.
                    val1 = ParseFunction(str1, et);
                    val2 = ParseFunction(str2, et);
                    switch (et) {
                        case EvalType.Addition: return val1 + val2;
                        case EvalType.Multiplication: return val1 * val2;
                        case EvalType.Division:
                            // Catches exact zero only. A divisor that is merely tiny still
                            // divides.
                            if (val2 == 0)
                                throw new ArgumentException("Hiba: Nullával való osztás.");
                            return val1 / val2;
                    }
                }
                else if (sepType == 2) { // Ha intervallum
                    // Both range ends must be plain cell ids, not formulas.
                    if (!IsCell(str1) || !IsCell(str2))
                        throw new ArgumentException("Hiba: A ':' operátor mindkét oldalán cellának kell állnia!");
                    if (et == EvalType.Division)
                        throw new ArgumentException("Hiba: Cellaintervallumon nem végezhető osztás.");
                    else
                        return Interval(str1, str2, et);
                }
            }
            // Reached only when no case above returned a value.
            return 0;
        }

        /// <summary>
        /// Két sarokcellával megadott cellatartományt értékel ki
        /// </summary>
        /// <param name="acell">Az egyik koordináta</param>
        /// <param name="bcell">A másik koordináta</param>
        /// <param name="et">A kiértékelés típusa</param>
        /// <returns>A visszatérési érték</returns>
        public double Interval(string acell, string bcell, EvalType et) {
            // Only sum and product have a meaning over a range. Division is already rejected by
            // the caller.
            if (et != EvalType.Addition && et != EvalType.Multiplication ) 
                throw new ArgumentException("Hiba: Hibás műveletkód.");
            if (!IsCell(acell) || !IsCell(bcell)) 
                throw new ArgumentException("Hiba: Hibás cellaintervallum.");
            int col1 = 0, col2 = 0, row1, row2;
            char colC1 = acell.ToUpper()[0];
            // Row digit to 0-based index by subtracting the code of '1': "C3" gives row 2. IsCell
            // has already limited the digit to 1..8.
            row1 = acell[1] - 49;
            char colC2 = bcell.ToUpper()[0];
            row2 = bcell[1] - 49;
            switch (colC1) {
                case 'A': col1 = 0; break;
                case 'B': col1 = 1; break;
                case 'C': col1 = 2; break;
                case 'D': col1 = 3; break;
                case 'E': col1 = 4; break;
                default:
                    throw new ArgumentException("Hiba: Hibás cella");
            }
            switch (colC2) {
                case 'A': col2 = 0; break;
                case 'B': col2 = 1; break;
                case 'C': col2 = 2; break;
                case 'D': col2 = 3; break;
                case 'E': col2 = 4; break;
                default:
                    throw new ArgumentException("Hiba: Hibás cella");
            }
            double ret;

            // Corners may be given in either order: "C5:A2" covers the same block as "A2:C5".
            if (col1 > col2) // Növekvő sorrendbe rendez
            {
                int tmp = col1; col1 = col2; col2 = tmp;
            }
            if (row1 > row2) { // Növekvő sorrendbe rendez
                int tmp = row1; row1 = row2; row2 = tmp;
            }
            // Start values are the identities: 0 for sum, 1 for product.
            ret = 0;
            if (et == EvalType.Multiplication) // Ha szorzat akkor belepakolunk egy egyest
                ret = 1;
            for (int i = row1; i <= row2; i++) { // Végigmegyünk a tartományon
                for (int j = col1; j <= col2; j++) {
                    // Each cell is evaluated with the range's operation, so empty cells add 0 or
                    // multiply by 1 and never change the result.
                    if (et == EvalType.Addition)
                        ret += GetCell(j, i).Evaluate(EvalType.Addition);
                    else
                        ret *= GetCell(j, i).Evaluate(EvalType.Multiplication);
                }
            }
            return ret;
        }

        /// <summary>
        /// Eldönti, hogy a szöveg cellaazonosító-e
        /// </summary>
        /// <param name="str">A vizsgált szöveg</param>
        /// <returns></returns>
        public bool IsCell(string str) {
            // Strings that are not two characters, or whose first letter is outside A..E, are
            // simply "not a cell". A matching letter with a row outside 1..8 throws instead, so
            // "A9" is an error rather than a number.
            if (str.Length == 2) {
                string newStr = str.ToUpper();
                char chr = newStr[0];
                int row = str[1] - 48;
                if (chr == 'A' || chr == 'B' || chr == 'C' || chr == 'D' || chr == 'E') {
                    if (row <= 8 && row >= 1)
                        return true;
                    throw new ArgumentException("Hiba: Hibás cella.");
                }
            }
            return false;
        }

        public int CurrentX {
            get {
                return fCurrentX;
            }
            set {
                if (value < 0 || value >=5)
                    throw new ArgumentOutOfRangeException("A mező kordináta érvénytelen");
                fCurrentX = value; 
            }
        }
        public int CurrentY {
            get {
                return fCurrentY;
            }
            set {
                if (value < 0 || value >= 8)
                    throw new ArgumentOutOfRangeException("A mező kordináta érvénytelen");
                fCurrentY = value;
            }
        }

        /// <summary>
        /// Beállítja a cella tartalmát.
        /// </summary>
        /// <param name="col">Az oszlop</param>
        /// <param name="row">A sor</param>
        /// <param name="expr">A cella tartalma stringként</param>
        public void SetCell(int col,int row,string expr)
        {
            // The old cell is replaced rather than changed, so the cell's type can change. Only
            // Decimals is carried over from the old one.
            BaseCell target = cells[col,row], tmp = null;
            // Empty input clears the cell to an empty BaseCell.
            if (expr.Length < 1)
            {
                tmp = new BaseCell(this);
                tmp.Decimals = target.Decimals;
                cells[col, row] = tmp;
            }
            else
               if (expr[0] == '=')
            {
                // Anything starting with '=' is stored unparsed. Syntax errors appear only when
                // the sheet is next evaluated.
                tmp = new ExprCell(this, expr);
                tmp.Decimals = target.Decimals;
                cells[col, row] = tmp;
            }
            else
            {
                double val = 0.0;
                // ',' is turned into '.' so either separator can be typed, and the parse uses the
                // invariant culture, where '.' is the decimal separator.
                expr = expr.Replace(',', '.');
                if (!Double.TryParse(expr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
                        throw new ArgumentException("Hibás szám formátum");
                tmp = new NumberCell(this, val);
                tmp.Decimals = target.Decimals;
                cells[col, row] = tmp;
            }
        }

        /// <summary>
        /// A cella azonosítóból kiszedi a pozícióját a koordináta rendszerben
        /// </summary>
        /// <param name="id">String azonosító</param>
        /// <param name="col">Az oszlop visszaadására.</param>
        /// <param name="row">A sor visszaadására.</param>
        public static void ExtractCellPos(String id,ref int col,ref int row)
        {
            // Ids must be exactly two characters, an upper-case column A..E and a row 1..8.
            // Callers upper-case the input first where lower case should work.
            if (id.Length != 2)
                throw new ArgumentException("Érvénytelen mező azonosító \"" + id + "\"");
            int colId = 0, rowId = 0;

            switch (id[0])
            {
                case 'A': colId = 0; break;
                case 'B': colId = 1; break;
                case 'C': colId = 2; break;
                case 'D': colId = 3; break;
                case 'E': colId = 4; break;
                default: throw new ArgumentException("Érvénytelen mező azonosító \"" + id + "\"");
            }

            switch (id[1])
            {
                case '1': rowId = 0; break;
                case '2': rowId = 1; break;
                case '3': rowId = 2; break;
                case '4': rowId = 3; break;
                case '5': rowId = 4; break;
                case '6': rowId = 5; break;
                case '7': rowId = 6; break;
                case '8': rowId = 7; break;
                default: throw new ArgumentException("Érvénytelen mező azonosító \"" + id + "\"");
            }

            // col and row are written only after both characters have been checked, so on an error
            // the caller's values stay unchanged.
            col = colId;
            row = rowId;
        }

        /// <summary>
        /// Beállítja a kijelölt cella pozícióját az azonosító alapján
        /// </summary>
        /// <param name="id">Az azonosító</param>
        public void SetCurrentCellPosition(String id)
        {
            int x = 0, y = 0;
            ExtractCellPos(id, ref x, ref y);
            fCurrentX = x;
            fCurrentY = y;
        }

        /// <summary>
        /// Felismert funkciókat hajtja végre.
        /// </summary>
        /// <param name="command">Parancs</param>
        public void ExecuteCommand(String command)
        {
            String orig = command;
            // The whole command is upper-cased, so file names and formulas typed here are stored
            // in upper case. orig keeps the typed text for error messages.
            command = command.ToUpper();
            if (command.Length > 0)
                switch (command[0])
                { // Első karakter felismerése
                    case 'G':
                        {
                            SetCurrentCellPosition(command.Remove(0, 2));
                        } break;
                    case 'S':
                        {
                            Save(command.Remove(0, 2));
                        } break;
                    case 'L':
                        {
                            Load(command.Remove(0, 2));
                        } break;
                    case 'F':
                        {
                            int decimals = 0;
                            if (!int.TryParse(command.Remove(0, 2).Replace(',', '.'),out decimals))
                                throw new ArgumentException("A parancs hibás: \"" + orig + "\"");

                            // The Decimals setter enforces the 0..3 range.
                            CurrentCell.Decimals = decimals;
                        } break;
                    case 'C':
                        {
                            // "C A1;B2" copies A1 to B2.
                            string[] coords = command.Remove(0, 2).Split(';');
                            if (coords.Length != 2)
                                throw new ArgumentException("A paraméternek pontosan egy ;-t kell tartalmaznia");
                            int srcCol = 0, srcRow = 0;
                            int tarCol = 0, tarRow = 0;

                            ExtractCellPos(coords[0], ref srcCol, ref srcRow);
                            ExtractCellPos(coords[1], ref tarCol, ref tarRow);

                            // The copy is a new cell object, so later changes to the source do not
                            // reach the target. A copied formula keeps its exact text, with no
                            // reference shifting.
                            cells[tarCol, tarRow] = cells[srcCol, srcRow].CloneCell();

                        } break;
                    default:
                        {
                            // Any other first letter sets the selected cell's content. Input
                            // starting with G, S, L, F or C is always taken as a command, even
                            // when a cell value was meant.
                            SetCurrentCell(command);
                        } break;
                }
        }

        /// <summary>
        /// A számot szöveggé alakítja, tizedesvessző helyett tizedesponttal.
        /// </summary>
        /// <param name="d">Szám</param>
        /// <returns>Szám string-ként</returns>
        public static string DoubleToString(double d)
        {
            // The default ToString follows the current culture, so ',' is swapped back to '.' to
            // match the form that SetCell accepts.
            return d.ToString().Replace(',', '.');
        }

        /// <summary>
        /// A kijelölt cella tartalmát állítja be
        /// </summary>
        /// <param name="input"></param>
        public void SetCurrentCell(String input)
        {
            SetCell(fCurrentX, fCurrentY, input);
        }

        /// <summary>
        /// Kerekíti a számot és szöveggé alakítja
        /// </summary>

        public static string RoundToString(double d, int digits)
{
  // Math.Round without a mode rounds halves to even: 2.5 with 0 digits gives "2".
  return Math.Round(d,digits).ToString();
}
        /// <summary>
        /// Minden cella kiértékelési állapotának visszaállítása
        /// </summary>
        public void ResetEval()
        {
            // Only resets states. Unlike EvaluateCells it does not evaluate afterwards.
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 8;j++)
                    cells[i, j].ResetEval();
            }
        }

        /// <summary>
        /// Formázott Stringekhez
        /// </summary>
        /// <param name="x">A kerekítendő szám</param>
        /// <param name="decimals">A tizedesjegyek száma</param>
        /// <returns>Visszaad egy Formázott Stringet</returns>
        public static string FormatDouble(double x, int decimals)
        {
            // Works on the culture-formatted text and looks for '.' only. Decimals 0..3 pad or cut
            // the fraction, e.g. (1.5, 3) gives "1.500".
            string str = x.ToString();
            int decIndex = str.IndexOf('.');
            bool negativ = false;
            if (str[0] == '-')
                negativ = true;

            if (decIndex == -1)
            {
                // Integers are padded with zeros: (7, 2) gives "7.00".
                if (decimals == 0)
                   return str;
                else
                {
                    str += ".";
                    for (int i = 1; i <= decimals; i++)
                        str += "0";
                    return str;
                }
            }
            else
            {
                if (decimals == 0)
                {
                    // Rounds half away from zero, as the digit rounding below does.
                    return Math.Round(x, MidpointRounding.AwayFromZero).ToString();
                }

                int fracDigitCount = str.Length - (decIndex + 1);
                if (fracDigitCount < decimals)
                {
                    //When there are less digits in the number than needed fill it with 0's
                    for (int i = 1; i <= decimals - fracDigitCount; i++)
                    {
                        str = str + "0";
                    }
                    return str;
                }

                else
                {
                    if (decimals == fracDigitCount)
                    {
                        //return if the number is the right format
                        return str;
                    }
                    else if (decimals < fracDigitCount)
                    {

                        // Sized to the text. Index 0 is a spare slot for a carry out of the top digit
                        // and holds -1 until a carry writes to it.
                        int[] intDigits = new int[str.Length]; //The number's integer digits.
                        int[] fracDigits = new int[str.Length]; //The number's decimal digits, used to round/cut off the number.

                        int fracStart = decIndex + 1; //The index of the first decimal digit.

                        int intDigitCount = 0; // Non-decimal digits
                        // -1 marks "no leading carry digit", and the join loops below skip it.
                        intDigits[0] = -1;

                        int intCorrect = 0;
                        // For negative numbers, reading starts one character later so the '-' is
                        // skipped.
                        if (negativ)
                            intCorrect = 1;

                        for (int i = 0; i < decIndex - intCorrect; i++)
                        {
                            intDigits[i + 1] = str[i + intCorrect] - 48;
                            intDigitCount++;
                        }
                        for (int i = fracStart; i < str.Length; i++)
                        {
                            fracDigits[i - fracStart] = str[i] - 48;
                        }

                        if (!negativ)
                        {
                            //Round / Cut off
                            if (fracDigits[decimals] < 5)
                            {
                                str = str.Substring(0, decIndex + decimals + 1);
                            }
                            else
                            {
                                bool overflow = true;
                                for (int i = (decimals - 1); i >= 0; i--)
                                {
                                    if (overflow == false)
                                        break;
                                    fracDigits[i]++;
                                    if (fracDigits[i] == 10)
                                    {
                                        overflow = true;
                                        fracDigits[i] = 0;
                                    }
                                    else
                                        overflow = false;
                                }
                                if (overflow)
                                {
                                    for (int i = intDigitCount; i >= 0; i--)
                                    {
                                        if (overflow == false)
                                            break;
                                        intDigits[i] = Math.Max(intDigits[i], 0) + 1; // a carry into the spare -1 gives 1
                                        if (intDigits[i] == 10)
                                        {
                                            overflow = true;
                                            intDigits[i] = 0;
                                        }
                                        else
                                            overflow = false;
                                    }
                                }
                            }

                            //Put the intDigits array together and return it.
                            str = "";

                            for (int i = 0; i <= intDigitCount; i++)
                            {
                                if (intDigits[i] != -1)
                                    str += intDigits[i].ToString();
                            }

                            str += ".";

                            for (int i = 0; i < decimals; i++)
                            {
                                str = str + fracDigits[i];
                            }

                            return str;
                        }

                        else
                        {
                            //Negative
                            if (fracDigits[decimals] < 5)
                            {
                                str = str.Substring(0, decIndex + decimals + 1);
                            }

                            bool notnull = false;

                            for (int i = 1; i <= intDigitCount; i++)
                            {
                                if (str[i] != '0')
                                    notnull = true;
                            }
                            for (int i = (decIndex + 1); i < str.Length; i++)
                            {
                                if (str[i] != '0')
                                    notnull = true;
                            }

                            if (!notnull)
                            {
                                switch (decimals)
                                {
                                    case 1: return "0.0";
                                    case 2: return "0.00";
                                    case 3: return "0.000";
                                    default: return "0";
                                }
                            }

                            if (fracDigits[decimals] >= 5)
                            {
                                bool overflow = true;
                                for (int i = (decimals - 1); i >= 0; i--)
                                {
                                    if (overflow == false)
                                        break;
                                    fracDigits[i]++;
                                    if (fracDigits[i] == 10)
                                    {
                                        overflow = true;
                                        fracDigits[i] = 0;
                                    }
                                    else
                                        overflow = false;
                                }
                                if (overflow)
                                {
                                    for (int i = intDigitCount; i >= 0; i--)
                                    {
                                        if (overflow == false)
                                            break;
                                        intDigits[i] = Math.Max(intDigits[i], 0) + 1; // a carry into the spare -1 gives 1
                                        if (intDigits[i] == 10)
                                        {
                                            overflow = true;
                                            intDigits[i] = 0;
                                        }
                                        else
                                            overflow = false;
                                    }
                                }
                            }

                            str = "-";
                            for (int i = 0; i <= intDigitCount; i++)
                            {
                                if (intDigits[i] != -1)
                                    str += intDigits[i].ToString();
                            }

                            str += ".";

                            for (int i = 0; i < decimals; i++)
                            {
                                str = str + fracDigits[i];
                            }

                            return str;
                        }

                    }
                }


            }
            throw new ArgumentException("Hiba: Sikertelen formázási kísérlet.");
        }
    }

    /// <summary>
    /// Alapértelmezett jegbörze cella.
    /// </summary>
    public class BaseCell
    {
        /// <summary>
        /// Two decimals by default. SetCell copies this setting into every replacement cell.
        /// </summary>
        protected int fDecimals = 2;
        /// <summary>
        /// Evaluation state that ExprCell uses to detect cycles and cache results. Both
        /// EvaluateCells and ResetEval set it back to BeforeEval.
        /// </summary>
        protected CellState cellState = CellState.BeforeEval;
        protected Jegbor parent = null;

        /// <summary>
        /// Alapértelmezett cella klónozó
        /// </summary>
        /// <returns>A visszatérési érték egy BaseCell Klón</returns>
        public virtual BaseCell CloneCell()
        {
            // The parameterless constructor is used, with the parent copied in afterwards. The
            // clone always starts unevaluated.
            BaseCell ret = new BaseCell();
            ret.cellState = CellState.BeforeEval;
            ret.fDecimals = this.fDecimals;
            ret.parent = this.parent;
            return ret;
        }

        public BaseCell()
        {
            parent = null;
            fDecimals = 2;
            cellState = CellState.BeforeEval;
        }

        public BaseCell(Jegbor iparent)
        {
            parent = iparent;
            fDecimals = 2;
            cellState = CellState.BeforeEval;
        }
        /// <summary>
        /// A cella tartalma
        /// </summary>
        /// <returns>A Visszatérési érték a cella tartalmának szöveges érteke</returns>
        public virtual string GetText() { return ""; }
        /// <summary>
        /// Beállítja, hogy hány tizedes jegyre kell kerekíteni a cella értékét (0, 1, 2, 3)
        /// </summary>
        public int Decimals { get { return fDecimals; } 
            set { 
                if (value < 0 || value > 3)
                    throw new ArgumentOutOfRangeException("A tizedesjegyek számának 0 és 3 között kell lennie");
                fDecimals = value; 
            } 
        }
        /// <summary>
        /// Visszaadja a formázott jegbörze cella értéket
        /// </summary>
        /// <returns></returns>
        public virtual string GetFormatted() { return ""; }

        /// <summary>
        /// A kiértékelő metódus
        /// </summary>
        /// <param name="etyp">Összeadás vagy szorzás módú kiértékelés?</param>
        /// <returns>A cella értéke</returns>
        public virtual double Evaluate(EvalType etyp) {
            cellState = CellState.AfterEval;
            // An empty cell gives the identity for the operation, so it does not change sums or
            // products.
            if (etyp == EvalType.Addition) return 0;
            else if (etyp == EvalType.Multiplication) return 1;
            else if (etyp == EvalType.Default) return 0;
            else throw new ArgumentException("Osztás üres cellával");
        }

        /// <summary>
        /// A cella kiértékelési állapotának visszaállítása
        /// </summary>
        public void ResetEval()
        {
            cellState = CellState.BeforeEval;
        }
    }
    /// <summary>
    /// Jegbörzecella számként reprezentálva
    /// </summary>
    public class NumberCell : BaseCell
    {
        public double value = 0; // A cella értéke

        /// <summary>
        /// A NumberCell klónozásához
        /// </summary>
        /// <returns>Visszatérési érték egy Klónozott BaseCell</returns>
        public override BaseCell CloneCell()
        {
            NumberCell ret = new NumberCell(parent, value);
            ret.fDecimals = this.fDecimals;
            return ret;
        }

        public NumberCell(Jegbor iparent, double init)
        {
            parent = iparent;
            fDecimals = 2;
            cellState = CellState.BeforeEval;
            value = init;
        }
        /// <summary>
        /// Visszaadja a cella tartalmának szöveges reprezentációját
        /// </summary>
        /// <returns>A visszatérési érték a cella</returns>
        public override string GetText() { return value.ToString(); }
        /// <summary>
        /// Visszaadja a formázott érétket az értékhez
        /// </summary>
        /// <returns></returns>
        public override string GetFormatted()
        {
            // The value is rounded and shown in the current culture with no zero padding: 2.5 with
            // 2 decimals shows "2.5".
            return Math.Round(Evaluate(EvalType.Default),fDecimals).ToString();
        }

        /// <summary>
        /// A cella kiértékelése, ami meghatározza a cella értékét
        /// </summary>
        /// <param name="etyp">Az összeadás vagy szorzás módú kiértékelés</param>
        /// <returns>A cella értéke</returns>
        public override double Evaluate(EvalType etyp)
        {

            // A number has no dependencies, so the state is set only to stay consistent with other
            // cells.
            cellState = CellState.AfterEval;
            return value;
        }
    }

    public class ExprCell : BaseCell
    {
        // A kifejezés, amit vissza kell adnia.
        public String expr;
        /// <summary>
        /// The cached result of the last evaluation. It is only valid while cellState is AfterEval.
        /// </summary>
        public double value = 0;

        /// <summary>
        /// Egy klónozott ExprCell cella
        /// </summary>
        /// <returns>Visszatérési érték egy BaseCell ExprCell</returns>
        public override BaseCell CloneCell()
        {
            // The clone starts unevaluated and keeps the same formula text, references included.
            ExprCell ret = new ExprCell(parent, expr);
            ret.fDecimals = this.fDecimals;
            return ret;
        }


        public ExprCell(Jegbor iparent,String init)
            {
            parent = iparent;
            fDecimals = 2;
            cellState = CellState.BeforeEval;
            expr = init;
        }

        /// <summary>
        /// A cella tartalma szövegként
        /// </summary>
        public override string GetText() { return expr; }

        /// <summary>
        /// A cella értékének kiértékelése
        /// </summary>
        /// <param name="etyp">A kiértékelés típusa</param>
        /// <returns>A cella értéke</returns>
        public override double Evaluate(EvalType etyp)
        {
            // Reaching a cell that is still being evaluated means the formula refers back to
            // itself, as with A1 "=A1" or A1→B1→A1.
            if (cellState == CellState.DuringEval)
                throw new ArgumentException("Körkörös hivatkozás");
            // Cached value. A cell referenced by several formulas is computed once per pass.
            if (cellState == CellState.AfterEval)
                return value;
            cellState = CellState.DuringEval;
            // The leading '=' is removed before parsing. Each function name sets its own
            // operation, so Default is only the starting mode.
            value = parent.ParseFunction( expr.Remove(0,1),EvalType.Default);
            // If parsing throws, this line is skipped and the state stays DuringEval. Only the
            // next reset in EvaluateCells clears it.
            cellState = CellState.AfterEval;
            return value;
        }
        /// <summary>
        /// Visszaadja a formázott értéket
        /// </summary>
        /// <returns></returns>
        public override string GetFormatted()
        {
            // Evaluates lazily when drawn before the evaluation pass has reached this cell.
            if (cellState == CellState.BeforeEval)
                Evaluate(EvalType.Default);
            if (cellState == CellState.DuringEval)
                throw new ArgumentException();
            cellState = CellState.AfterEval;
            return Jegbor.RoundToString(value, fDecimals);
        }
    }

    /// <summary>
    /// A cella kiértékelési állapota
    /// </summary>
    public enum CellState
    {
        BeforeEval = 0,
        DuringEval = 1,
        AfterEval = 2
    }

    /// <summary>
    /// A kiértékelés típusa
    /// </summary>
    public enum EvalType
    {
        Addition = 0,
        Multiplication = 1,
        Division = 2,
        Default = 3
    }

}
