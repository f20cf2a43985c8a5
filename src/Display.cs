/*
 * Clears the console and prints the given lines, then draws a single-line progress bar. The bar is
 * redrawn only when the percentage differs from the last one drawn.
 */
using System;

namespace lwftp
{
    class Display
    {
        /// <summary>
        /// Starts at -1 so the first call draws for any percentage from 0 to 100.
        /// </summary>
        private int lastPercent = -1;
        public Display(string[] msg)
        {
            Console.Clear();
            foreach (string item in msg)
            {
                Console.WriteLine(item);
            }
        }

        public void RenderConsoleProgress(int percentage)
        {
            if (lastPercent != percentage)
            {
                Console.CursorVisible = false;
                ConsoleColor oldColor = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Yellow;

                // Moving back to column 0 makes each redraw overwrite the same line.
                Console.CursorLeft = 0;
                var width = Console.WindowWidth - 1;
                // Example: a window width of 81 gives width 80. At 25%, this gives 20 red blocks
                // and 60 gray ones.
                var chars = (int)(width * percentage / 100D);
                var doneBars = new string('▐', chars);
                var waitBars = new string('▐', width - chars);
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Write(doneBars);
                Console.ForegroundColor = ConsoleColor.Gray;
                Console.Write(waitBars);
                Console.ForegroundColor = oldColor;
                Console.CursorVisible = true;
                lastPercent = percentage;
            }
        }
    }
}
