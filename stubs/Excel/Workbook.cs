// Stand-in for the spreadsheet reader Rave.EdlToReaper calls (namespace Excel: Workbook,
// worksheet, Row, Cell). Only the members it calls, reading .xlsx files through ExcelDataReader.
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace Excel
{
    public static class Workbook
    {
        /// <summary>
        /// Every sheet of the workbook, its rows read whole.
        /// </summary>
        public static IEnumerable<worksheet> Worksheets(string path)
        {
            List<worksheet> sheets = new List<worksheet>();
            using (FileStream stream = File.OpenRead(path))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    worksheet sheet = new worksheet();
                    while (reader.Read())
                    {
                        Row row = new Row();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object value = reader.GetValue(i);
                            row.Cells.Add(value == null ? null : new Cell { Text = value.ToString() });
                        }
                        sheet.Rows.Add(row);
                    }
                    sheets.Add(sheet);
                }
                while (reader.NextResult());
            }
            return sheets;
        }
    }

    public class worksheet
    {
        public List<Row> Rows { get; } = new List<Row>();
    }

    /// <summary>
    /// A row's cells in column order; an empty cell is null.
    /// </summary>
    public class Row
    {
        public List<Cell> Cells { get; } = new List<Cell>();
    }

    public class Cell
    {
        public string Text { get; set; }
    }
}
