// Stand-in for the default web browser that the help bricks start (DefaultBrowser): it opens nothing and appends
// every URL it is given as one line to urls.txt beside itself.
using System;
using System.IO;

namespace JaldeMex.Stubs.Browser
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            File.AppendAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "urls.txt"), args);
        }
    }
}
