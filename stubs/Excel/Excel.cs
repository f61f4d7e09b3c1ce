// Stand-in for Office's Excel interop: the members ValteNor's Excel export uses. A workbook is
// an .xls file opened and saved with NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        bool AlertBeforeOverwriting { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Workbooks
    {
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
            object AddToMru, object Local, object CorruptLoad);
        void Close();
    }

    public interface Workbook
    {
        object ActiveSheet { get; }
        void Save();
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public interface Worksheet
    {
        string Name { get; set; }
        Range get_Range(object Cell1, object Cell2);
    }

    public interface Range
    {
        object Value2 { get; set; }
    }

    public class ApplicationClass : Application
    {
        private readonly WorkbooksClass _workbooks = new WorkbooksClass();

        public bool AlertBeforeOverwriting { get; set; }
        public Workbooks Workbooks { get { return _workbooks; } }
        public void Quit() { _workbooks.Close(); }
    }

    internal class WorkbooksClass : Workbooks
    {
        private readonly List<WorkbookClass> _open = new List<WorkbookClass>();

        /// <summary>
        /// Every argument but Filename is ignored and the file is read as a legacy .xls through
        /// NPOI, so ReadOnly has no effect and other formats fail; Excel honours these arguments
        /// and opens its other formats.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
            object AddToMru, object Local, object CorruptLoad)
        {
            WorkbookClass workbook = new WorkbookClass(Filename);
            _open.Add(workbook);
            return workbook;
        }

        public void Close()
        {
            _open.Clear();
        }
    }

    internal class WorkbookClass : Workbook
    {
        private readonly string _path;
        private readonly HSSFWorkbook _workbook;

        public WorkbookClass(string path)
        {
            _path = path;
            using (FileStream file = File.OpenRead(path))
                _workbook = new HSSFWorkbook(file);
            if (_workbook.NumberOfSheets == 0)
                _workbook.CreateSheet("Sheet1");
        }

        public object ActiveSheet { get { return new WorksheetClass(_workbook, _workbook.ActiveSheetIndex); } }

        public void Save()
        {
            using (FileStream file = File.Create(_path))
                _workbook.Write(file);
        }

        /// <summary>
        /// SaveChanges is ignored and nothing is written on close; Excel saves first when
        /// SaveChanges is true.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            _workbook.Close();
        }
    }

    internal class WorksheetClass : Worksheet
    {
        private readonly HSSFWorkbook _workbook;
        private readonly int _index;

        public WorksheetClass(HSSFWorkbook workbook, int index)
        {
            _workbook = workbook;
            _index = index;
        }

        public string Name
        {
            get { return _workbook.GetSheetName(_index); }
            set { _workbook.SetSheetName(_index, value); }
        }

        /// <summary>One cell, named as "B2".</summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            CellReference reference = new CellReference((string)Cell1);
            ISheet sheet = _workbook.GetSheetAt(_index);
            IRow row = sheet.GetRow(reference.Row) ?? sheet.CreateRow(reference.Row);
            return new RangeClass(row.GetCell(reference.Col) ?? row.CreateCell(reference.Col));
        }
    }

    internal class RangeClass : Range
    {
        private readonly ICell _cell;

        public RangeClass(ICell cell)
        {
            _cell = cell;
        }

        public object Value2
        {
            get { return _cell.CellType == CellType.Numeric ? (object)_cell.NumericCellValue : _cell.StringCellValue; }
            set
            {
                if (value is double || value is int)
                    _cell.SetCellValue(Convert.ToDouble(value));
                else
                    _cell.SetCellValue(value == null ? "" : value.ToString());
            }
        }
    }
}
