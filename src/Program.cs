/*
 * Runs the sheet's main loop: each pass re-evaluates all cells, redraws the screen, then reads and
 * runs one command, until a Q input sets kilep. An error from evaluating or drawing is shown at
 * row 20 and cleared after Enter, and the prompt still follows.
 */
using System;

namespace Jegbor
{
    public class Program
    {
        /// <summary>
        /// Set only by Iras.WriteCellText when the input is Q or q; the loop checks it after each
        /// command.
        /// </summary>
        public static bool kilep = false;
        private static void Main(string[] args)
        {
            Jegbor jegbörze = new Jegbor();
            do
            {
                try
                {
                    jegbörze.EvaluateCells();
                    Iras.Plot(jegbörze);
                }
                catch (Exception ex)
                {
                    Console.SetCursorPosition(2, 20); // Hiba megjelenítése
                    string resetStr = "";
                    while (resetStr.Length < 80)
                        resetStr += " ";
                    for (int i = 0; i < 2; i++)
                    {
                        Console.WriteLine(resetStr);
                    }
                    
                    Console.SetCursorPosition(2, 20);
                    Console.WriteLine(ex.Message);
                    Console.ReadLine();
                    // Blanks rows 20 and 21 again, where the prompt's input line will be written.
                    Console.SetCursorPosition(2, 20); // Hiba mező törlése
                    resetStr = "";
                    while (resetStr.Length < 80)
                        resetStr += " ";
                    for (int i = 0; i < 2; i++)
                    {
                        Console.WriteLine(resetStr);
                    }

                    Console.SetCursorPosition(2, 20);

                }
                Iras.WriteCellText(jegbörze); // Kiírás
            } while (!kilep);
            
            Console.Clear(); // kilépési üzenetek
            Console.SetCursorPosition(30, 10);
            Console.Write("Viszontlátásra! ;)");
            Console.ReadLine();
        }
    }
}
