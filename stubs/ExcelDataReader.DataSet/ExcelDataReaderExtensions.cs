// Stands for the ExcelDataReader.DataSet package (not served): AsDataSet() on an IExcelDataReader,
// built on the reader's own Read / GetValue / FieldCount / NextResult / Name.
using System;
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// One table per sheet, named after the sheet, with columns Column0, Column1, ... of type
        /// object; every row is kept (no header row), empty cells are DBNull.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader self)
        {
            var result = new DataSet();
            do
            {
                var table = new DataTable(self.Name);
                while (self.Read())
                {
                    while (table.Columns.Count < self.FieldCount)
                    {
                        table.Columns.Add("Column" + table.Columns.Count, typeof(object));
                    }

                    var row = table.NewRow();
                    for (int i = 0; i < self.FieldCount; i++)
                    {
                        row[i] = self.GetValue(i) ?? DBNull.Value;
                    }

                    table.Rows.Add(row);
                }

                result.Tables.Add(table);
            }
            while (self.NextResult());

            return result;
        }
    }
}
