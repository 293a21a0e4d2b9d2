using System;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Represents the Console Unmanaged Code Manager 
    /// </summary>
    public interface IConsoleManager
    {
        /// <summary>
        /// Gets or sets the buffer width of the Console window
        /// </summary>
        int BufferWidth { get; set; }

        /// <summary>
        /// Gets a value indicating whether a key press is available in the Console or not
        /// </summary>
        bool KeyAvailable { get; }

        /// <summary>
        /// Writes the specified text to the console window.
        /// </summary>
        /// <param name="text">The string containing the text to be written to the console window.</param>
        void Write(string text);

        /// <summary>
        /// Writes the specified text to the console window concatenated the specified text with the current line terminator.
        /// </summary>
        /// <param name="text">The specified text to be written to the Console Window</param>
        void WriteLine(string text);

        /// <summary>
        /// Reads the next character from the Console Window depending on the availability
        /// </summary>
        /// <returns>An object that describes the System.ConsoleKey constant and Unicode character, if any, that correspond to the pressed console key.</returns>
        ConsoleKeyInfo ReadKey();

        /// <summary>
        /// Sets the position of the cursor.
        /// </summary>
        /// <param name="left">The column position of the cursor.</param>
        /// <param name="top">The row position of the cursor.</param>
        void SetCursorPosition(int left, int top);
    }
}
