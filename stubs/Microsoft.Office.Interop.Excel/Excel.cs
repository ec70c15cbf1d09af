// Stand-in for Microsoft.Office.Interop.Excel. Excel is a host program driven through COM automation,
// which no package serves and which does not exist off Windows, so this is a plain stand-in with only the
// members ucDocumento's export calls (Application, Workbooks.Add, Cells[fila, columna], Columns.AutoFit,
// Visible). It keeps the workbook in memory: nothing is shown and nothing is saved.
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
        internal Workbook Activo { get; private set; }

        public Workbook Add(object Template)
        {
            Activo = new Workbook();
            return Activo;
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
            set { celdas[Tuple.Create(Convert.ToInt32(RowIndex), Convert.ToInt32(ColumnIndex))] = value; }
        }

        /// <summary>
        /// Nothing is shown, so there are no column widths to fit.
        /// </summary>
        public void AutoFit()
        {
        }
    }
}
