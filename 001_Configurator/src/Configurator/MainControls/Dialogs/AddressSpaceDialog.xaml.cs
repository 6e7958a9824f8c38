/*
 * Shows tab-separated text in a grid: the first line supplies the column headers and the remaining
 * lines become rows of string arrays, each column bound by its index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Configurator.MainControls.Dialogs
{
    /// <summary>
    /// Таблица адресного пространства: строки - по переводу строки, ячейки - по табуляции, первая строка - заголовки
    /// </summary>
    public partial class AddressSpaceDialog : Window
    {
        public AddressSpaceDialog(string addrSpace)
        {
            InitializeComponent();
            // Lines are split on Environment.NewLine and empty lines are dropped; a null text
            // gives no rows and an empty grid.
            var rows = (addrSpace ?? string.Empty).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Select(r => r.Split('\t')).ToList();
            if (rows.Count == 0)
                return;
            // The widest line sets the column count, and a header missing from a short first line
            // is left blank.
            var columns = rows.Max(r => r.Length);
            for (var i = 0; i < columns; i++)
            {
                grid.Columns.Add(new DataGridTextColumn
                {
                    Header = i < rows[0].Length ? rows[0][i] : string.Empty,
                    Binding = new Binding("[" + i + "]")
                });
            }
            // Short rows are padded with empty strings so every [i] binding finds an element; e.g.
            // headers A, B, C and the row 1, 2 give the row 1, 2 and an empty cell.
            grid.ItemsSource = rows.Skip(1).Select(r => r.Concat(Enumerable.Repeat(string.Empty, columns - r.Length)).ToArray()).ToList();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
