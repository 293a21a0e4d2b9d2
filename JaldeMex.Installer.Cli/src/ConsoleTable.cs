/*
 * Prints a plain-text table to the console. Headers are fixed when the table is built, and AddRow
 * stores each row as strings. Write then measures each column and prints the header line, a dash
 * rule and the rows, with each cell left-aligned and padded to its column width. Widths are
 * measured only inside Write and added to a list that is never cleared, so rows added after the
 * first Write do not widen the columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace JaldeMex.Installer.Cli
{
    public class ConsoleTable
    {
        private readonly List<string> _headers;
        private List<int> _columnWidths;
        /// <summary>
        /// Each entry is a List&lt;string&gt; built by AddRow, and the casts in
        /// CalculateColumnWidth and WriteRows rely on that.
        /// </summary>
        private ArrayList _rows;
        private const int MARGIN_BETWEEN_COLUMNS = 3;

        public ConsoleTable(string[] headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException("headers", "Array of headers cannot be null!");
            }
            this._headers = new List<string>(headers);
            this._rows = new ArrayList();
            this._columnWidths = new List<int>();
        }

        /// <summary>
        /// A null array adds no row, and a null value becomes an empty cell. Values beyond the
        /// header count are stored but are never measured or printed.
        /// </summary>
        public void AddRow(object[] values)
        {
            if (values != null)
            {
                List<string> item = new List<string>();
                foreach (object value in values)
                {
                    if (value != null)
                    {
                        item.Add(value.ToString());
                    }
                    else
                    {
                        item.Add(string.Empty);
                    }
                }
                this._rows.Add(item);
            }
        }

        /// <summary>
        /// A column's width is its widest text plus the margin. For example, header "Name" (4) with
        /// cells "Al" and "Roberta" (7) gives 7 + 3 = 10.
        /// </summary>
        private int CalculateColumnWidth(int columnIndex)
        {
            int length = this._headers[columnIndex].Length;
            for (int i = 0; i < this._rows.Count; i++)
            {
                List<string> list = (List<string>)this._rows[i];
                if ((columnIndex < list.Count) && (list[columnIndex] != null))
                {
                    length = (list[columnIndex].Length > length) ? list[columnIndex].Length : length;
                }
            }
            return (length + MARGIN_BETWEEN_COLUMNS);
        }

        private void CalculateColumnWidths()
        {
            for (int i = 0; i < this._headers.Count; i++)
            {
                this._columnWidths.Add(this.CalculateColumnWidth(i));
            }
        }

        private void WriteDashes()
        {
            int totalLineLength = 0;
            foreach (int columnWidth in this._columnWidths)
            {
                totalLineLength += columnWidth;
            }
            // The margin is taken off so the rule stops at the end of the last column's text. For
            // example, widths 10 and 8 give 15 dashes.
            Console.WriteLine("-".PadRight(totalLineLength - MARGIN_BETWEEN_COLUMNS, '-'));
        }

        private void WriteHeaders()
        {
            StringBuilder builder = new StringBuilder("");
            for (int i = 0; i < this._headers.Count; i++)
            {
                builder.Append(this._headers[i].PadRight(this._columnWidths[i], ' '));
            }
            Console.WriteLine(builder.ToString());
        }

        private void WriteRows()
        {
            for (int i = 0; i < this._rows.Count; i++)
            {
                StringBuilder builder = new StringBuilder("");
                List<string> list = (List<string>)this._rows[i];
                for (int j = 0; j < this._headers.Count; j++)
                {
                    // A row with fewer values than headers simply ends early.
                    if ((j < list.Count) && (list[j] != null))
                    {
                        builder.Append(list[j].PadRight(this._columnWidths[j], ' '));
                    }
                }
                Console.WriteLine(builder.ToString());
            }
        }

        /// <summary>
        /// Widths must be calculated before anything is printed, because every write pads to them.
        /// </summary>
        public void Write()
        {
            this.CalculateColumnWidths();
            this.WriteHeaders();
            this.WriteDashes();
            this.WriteRows();
        }
    }
}
