// Stand-in for Microsoft.Office.Interop.Excel. Excel is a host program driven through COM automation,
// which no package serves and which does not exist off Windows, so this is a plain stand-in with only the
// members ucDocumento's export calls (Application, Workbooks.Add, Cells[fila, columna], Columns.AutoFit,
// Visible). It keeps the workbooks in memory: nothing is shown and nothing is saved.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The Excel application; "new Application()" creates an ApplicationClass, as with the real interop.
    /// </summary>
    [ComImport, Guid("6F1B3C2A-5D84-4E0B-9A7C-2B1E8D4F6A10"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application
    {
    }

    public interface _Application
    {
        Application Application { get; }
        Workbooks Workbooks { get; }
        Range Cells { get; }
        Range Columns { get; }
        bool Visible { set; }
    }

    public class ApplicationClass : Application
    {
        public ApplicationClass()
        {
            Workbooks = new Workbooks();
        }

        public Application Application => this;
        public Workbooks Workbooks { get; }
        public bool Visible { set { } }

        /// <summary>
        /// Cells and Columns belong to the active workbook, the one added last.
        /// </summary>
        public Range Cells => Workbooks.Activo.Hoja;
        public Range Columns => Workbooks.Activo.Hoja;
    }

    public class Workbooks
    {
        private readonly List<Workbook> libros = new List<Workbook>();

        public Workbook Add(object Template)
        {
            Workbook libro = new Workbook();
            libros.Add(libro);
            return libro;
        }

        internal Workbook Activo
        {
            get
            {
                if (libros.Count == 0)
                    throw new InvalidOperationException("No hay un libro abierto.");
                return libros[libros.Count - 1];
            }
        }
    }

    public class Workbook
    {
        internal readonly Range Hoja = new Range();
    }

    /// <summary>
    /// The cells of one sheet, numbered from 1 as in Excel.
    /// </summary>
    public class Range
    {
        private readonly Dictionary<Tuple<int, int>, object> celdas = new Dictionary<Tuple<int, int>, object>();

        public object this[object RowIndex, object ColumnIndex]
        {
            set { celdas[Clave(RowIndex, ColumnIndex)] = value; }
        }

        /// <summary>
        /// Nothing is shown, so there are no column widths to fit.
        /// </summary>
        public void AutoFit()
        {
        }

        private static Tuple<int, int> Clave(object fila, object columna)
        {
            int f = Convert.ToInt32(fila), c = Convert.ToInt32(columna);
            if (f < 1 || c < 1)
                throw new ArgumentOutOfRangeException(f < 1 ? "RowIndex" : "ColumnIndex", "Las filas y columnas empiezan en 1.");
            return Tuple.Create(f, c);
        }
    }
}
