/*
 * Exports contacts to an Excel workbook through COM interop. The embedded template is written to
 * the target path and opened in Excel. The sheet then gets a localized name and header row,
 * followed by one row per contact, and is saved and closed. COM objects are released explicitly,
 * and Excel is quit in the finally block whether or not filling succeeded. On failure the partly
 * written file is deleted and the exception is rethrown.
 */
using Pritebex.Contacts;
using ValteNor.Infrastructure;
using ValteNor.Services;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace ValteNor.Tasks
{
	public class SaveVCardContactsAsExcelTask : UserTask<object>
	{
		#region Constructors (1)

		public SaveVCardContactsAsExcelTask(IEnumerable<VCardContact> contacts, string path)
		{
			Contacts = contacts;
			Path = path;
		}

		#endregion Constructors

		#region Properties (2)

		public IEnumerable<VCardContact> Contacts
		{
			get;
			private set;
		}

		public string Path
		{
			get;
			private set;
		}

		#endregion Properties

		#region Methods (2)

		// Public Methods (1) 

		[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
		public override object Execute()
		{            
			Application excelApp = new ApplicationClass();
			excelApp.AlertBeforeOverwriting = false;
			Workbooks workbooks = excelApp.Workbooks; 
			Workbook workbook = null;
			Worksheet workSheet = null;
			Exception exception = null;
			string fileName = Path;
			ResourceManager resourceManager = ResourceManager.Current;
			try
			{
				// The template is copied to the destination first, so the workbook is edited in
				// place at Path.
				resourceManager.WriteResourceToFile("Resources/ContactsTemplate.xls", fileName);
				workbook = workbooks.Open(fileName, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 
					Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 
					Missing.Value, Missing.Value, Missing.Value, Missing.Value);
				workSheet = (Worksheet)workbook.ActiveSheet;
				var resDictionary = resourceManager.GetLocalizationResource("PhoneFeature");
				workSheet.Name = resDictionary["ExcelPhoneContactsSheetName"] as string;
				var valueStrings = new string[] { 
					resDictionary["ExcelPhoneContactsSheetNameColumnHeader"] as string, 
					resDictionary["ExcelPhoneContactsSheetPreferredColumnHeader"] as string, 
					resDictionary["ExcelPhoneContactsSheetMobileColumnHeader"] as string, 
					resDictionary["ExcelPhoneContactsSheetBusinessColumnHeader"] as string, 
					resDictionary["ExcelPhoneContactsSheetHomeColumnHeader"] as string };
				var column = 'A';
				for (int i = 0; i < valueStrings.Length; i++)
				{
					// Column letters come from 'A' plus the index: i = 3 gives 'D' and cell "D1";
					// this only works for single-letter columns, which the five headers fit.
					var cell = new string(new char[] { (char)(column + i), '1' });
					var range = workSheet.get_Range(cell, Missing.Value);
					range.Value2 = valueStrings[i];
					// Each Range is released right after use, so its COM reference is not left
					// waiting for the finalizer.
					Marshal.ReleaseComObject(range);
				}

				// Data starts under the header row; the name column joins LastName and FirstName
				// with no separator.
				int row = 2;
				foreach (var currContact in Contacts)
				{
					workSheet.SetValue(row, 'A', currContact.LastName + currContact.FirstName);
					workSheet.SetValue(row, 'B', currContact.PrimaryPhone);
					workSheet.SetValue(row, 'C', currContact.MobilePhone);
					workSheet.SetValue(row, 'D', currContact.BusinessPhone1);
					workSheet.SetValue(row, 'E', currContact.HomePhone1);
					row += 1;
				}
			}
			catch (Exception ex)
			{
				exception = ex;
				// Recording the exception lets the finally block delete the output file; a bare
				// throw keeps the original stack trace.
				throw;
			}
			finally
			{
				if (workSheet != null)
				{
					Marshal.ReleaseComObject(workSheet);
				}
				if (workbook != null)
				{
					// Runs even after a failure, so a partial workbook is saved before it is
					// deleted below.
					workbook.Save();
					workbook.Close(Missing.Value, Missing.Value, Missing.Value);
					Marshal.ReleaseComObject(workbook);
				}
				if (workbooks != null)
				{
					workbooks.Close();
					Marshal.ReleaseComObject(workbooks);
				}
				excelApp.Quit();
				Marshal.ReleaseComObject(excelApp);

				if (exception != null && File.Exists(fileName))
				{
					File.Delete(fileName);
				}
			}
			// The task has no result; success means returning without an exception.
			return null;
		}

		// Private Methods (1) 

		private static void SetValueToWorksheetCell(Worksheet worksheet, char column, int row, object value)
		{
			string cell = string.Format("{0}{1}", column, row);
			Range range = worksheet.get_Range(cell, Missing.Value);
			range.Value2 = value;
			Marshal.ReleaseComObject(range);
		}

		#endregion Methods
	}

	internal static class ExcelWorksheetExtensions
	{
		#region Methods (1)

		// Public Methods (1) 

		public static void SetValue(this Worksheet worksheet, int row, char column, object value)
		{
			// Row 7 with column 'C' gives cell "C7".
			string cell = string.Format("{0}{1}", column, row);
			Range range = worksheet.get_Range(cell, Missing.Value);
			range.Value2 = value;
			Marshal.ReleaseComObject(range);
		}

		#endregion Methods
	}
}
