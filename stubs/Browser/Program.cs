// Stand-in for the user's default web browser: a host program that is not rebuilt here.
// It opens nothing; it only records the arguments it was started with, one start a line,
// in a file beside itself named StubBrowser.log.
using System;
using System.IO;

namespace StubBrowser
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var log = Path.ChangeExtension(typeof(Program).Assembly.Location, ".log");
            File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
        }
    }
}
