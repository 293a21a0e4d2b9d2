using System;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// The console layer of the command-line program: passes every call on to System.Console.
    /// </summary>
    public class ConsoleManager : IConsoleManager
    {
        /// <summary>
        /// Setting BufferWidth is supported only on Windows; other platforms throw.
        /// </summary>
        public int BufferWidth { get => Console.BufferWidth; set => Console.BufferWidth = value; }

        /// <summary>
        /// Console.KeyAvailable throws when input is redirected.
        /// </summary>
        public bool KeyAvailable => Console.KeyAvailable;

        public void Write(string text) => Console.Write(text);

        public void WriteLine(string text) => Console.WriteLine(text);

        public ConsoleKeyInfo ReadKey() => Console.ReadKey();

        public void SetCursorPosition(int left, int top) => Console.SetCursorPosition(left, top);
    }
}
