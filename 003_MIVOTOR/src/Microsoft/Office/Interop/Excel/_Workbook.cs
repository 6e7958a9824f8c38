/*
 * Dispatch interface for an open workbook, giving access to its Worksheets collection and to
 * Close.
 */
namespace Microsoft.Office.Interop.Excel
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	[Guid("000208DA-0000-0000-C000-000000000046")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _Workbook
	{
		/// <summary>
		/// All three Close arguments are optional, and omitted ones go as missing values;
		/// LCIDConversion(3) adds the locale ID after them.
		/// </summary>
		[DispId(277)]
		[LCIDConversion(3)]
		void Close([In][Optional][MarshalAs(UnmanagedType.Struct)] object SaveChanges, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Filename, [In][Optional][MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);

		Sheets Worksheets
		{
			[DispId(494)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
