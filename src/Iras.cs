/*
 * Draws a 5-column, 8-row sheet on the console and handles one line of user input. Plot clears the
 * screen and prints the header and the row labels. It then draws every cell through WriteCell, and
 * draws the selected cell again on a green background. WriteCellText shows the selected cell's raw
 * text below the grid and reads a line. It sets Program.kilep on Q; otherwise it passes the line
 * to ExecuteCommand and prints any exception at row 20.
 */
using System;

namespace Jegbor {
    /// <summary>
    /// A táblázat konzolos megjelenítését végző statikus osztály.
    /// </summary>
    public static class Iras
    {
        /// <summary>
        /// Egy cellát rajzol ki a képernyőre
        /// </summary>
        /// <param name="cx"> Cella X koordinátája</param>
        /// <param name="cy"> Cella Y koordinátája</param>
        /// <param name="array"> A Jegbörze</param>
        public static void WriteCell(int cx, int cy, Jegbor array) {
            string hf, cont;
            int cox, coy;
            hf = "+-----------+";
            // Cells share borders, so columns are 12 characters apart after the row-label column,
            // and rows are 2 lines apart below the header; for example, cell (2,3) starts at x 29,
            // y 8.
            cox = 5+12*cx;
            coy = 2+2*cy;
            Console.SetCursorPosition(cox, coy);
            Console.Write(hf);

            Console.SetCursorPosition(cox, coy + 1);
            cont = array.GetCell(cx,cy).GetFormatted();

            // Text longer than the 11-character interior is cut to 11 characters and drawn in red
            // to show it is truncated.
            if (cont.Length <= 11) {
                Console.Write("|"+cont.PadRight(11,' ')+"|");
            }
            else {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Write("|" + cont.Substring(0, 11) + "|");
                Console.ForegroundColor = ConsoleColor.Gray;
            }


            Console.SetCursorPosition(cox, coy+2);
            Console.Write(hf);
        }
        
        /// <summary>
        /// Kiírja a kijelölt cella tartalmát, majd beolvas és végrehajt egy parancsot
        /// </summary>
        /// <param name="array">A Jegbörze</param>
        public static void WriteCellText(Jegbor array) {
            Console.SetCursorPosition(0, 19);
            Console.BackgroundColor = ConsoleColor.Red;
            Console.WriteLine(array.CurrentCell.GetText());
            Console.ResetColor();
            Console.Write(">>");
            try {
                string q = Console.ReadLine();
                if (q == "Q" || q == "q")
                {
                    Program.kilep = true;
                }
                else
                {
                    array.ExecuteCommand(q);
                }
            }
            catch (Exception e) {
                Console.SetCursorPosition(2, 20);
                // Two 80-space lines blank rows 20 and 21 before the message is written there.
                string resetStr = "";
                while (resetStr.Length < 80)
                    resetStr += " ";
                for (int i = 0; i < 2; i++)
                {
                    Console.WriteLine(resetStr);
                }

                Console.SetCursorPosition(2, 20);
                Console.WriteLine("Hiba a kifejezés kiértékelése közben:");
                Console.WriteLine(e.Message);
                Console.WriteLine("Nyomjon Enter-t a folytatáshoz.");
                Console.ReadLine();
            }

        }


        /// <summary>
        /// Kirajzolja a teljes táblázatot, kiemelve a kijelölt cellát
        /// </summary>
        /// <param name="array">A Jegbörze</param>
        public static void Plot(Jegbor array) {
            Console.Clear();
            Console.SetCursorPosition(0, 0);
            string hfelso, hfejlec;
            hfelso = "+----+-----------+-----------+-----------+-----------+-----------+";
            hfejlec = "|    |     A     |     B     |     C     |     D     |     E     |";
            Console.WriteLine(hfelso);
            Console.WriteLine(hfejlec);
            Console.WriteLine(hfelso);
            for (int i = 0; i <= 7; i++)
            {
                Console.WriteLine("|  {0} |",i+1);
                Console.WriteLine(hfelso);
                for (int j = 0;j<=4;j++)
                {
                    WriteCell(j, i, array);
                }
                // Moves the cursor off the bottom border where the last cell left it, so the next
                // row label lands on that row's text line.
                Console.WriteLine("");
            }

            // The selected cell is drawn again last so the grid pass does not overwrite its
            // highlight.
            Console.BackgroundColor = ConsoleColor.Green;
            WriteCell(array.CurrentX, array.CurrentY, array);
            Console.ResetColor();
        }
    }
}
