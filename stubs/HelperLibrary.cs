// Stand-in for the helper library (namespaces brirelio, brirelio.Next, brirelio.Next.IO) that
// Program.cs imports and no registry serves. It holds only the members Program.cs calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace brirelio
{
    public static class StringExtensions
    {
        public static string RemoveLast(this string text, string tail) =>
            text.EndsWith(tail) ? text[..^tail.Length] : text;

        public static short ToInt16Anyway(this string text, short defaultValue) =>
            short.TryParse(text, out var value) ? value : defaultValue;
    }
}

namespace brirelio.Next.IO
{
    public static class PathExtensions
    {
        public static DirectoryInfo AsDirectoryInfo(this string path) => new DirectoryInfo(path);

        // Program.cs builds its paths with '\', which this system reads as '/' here.
        public static FileInfo AsFileInfo(this string path) =>
            new FileInfo(path.Replace('\\', Path.DirectorySeparatorChar));

        public static IEnumerable<(string, int)> ReadLines(this FileInfo file) =>
            File.ReadAllLines(file.FullName).Select((line, index) => (line, index));

        public static void WriteToFile(this IEnumerable<string> lines, FileInfo file) =>
            File.WriteAllLines(file.FullName, lines);
    }
}

namespace brirelio.Next
{
    public static class ConsoleHelper
    {
        public static string ReadLine(string prompt)
        {
            Console.Write(prompt);
            return Console.ReadLine();
        }

        public static void WriteLineInColor(string text, ConsoleColor color)
        {
            var previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            Console.ForegroundColor = previous;
        }
    }
}
