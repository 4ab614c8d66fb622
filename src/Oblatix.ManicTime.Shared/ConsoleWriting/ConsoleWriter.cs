/*
 * Writes messages to the console. Error saves the current foreground color, writes the line in
 * red, and then restores that color.
 */
using System;

namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
    public static class ConsoleWriter
    {
        public static void Info(string message)
        {
            Console.WriteLine(message);
        }

        public static void Error(string message)
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
            Console.ForegroundColor = color;
        }
    }
}
