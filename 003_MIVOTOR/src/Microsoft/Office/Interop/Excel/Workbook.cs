/*
 * Declares the late-bound COM interface for an Excel workbook, adding a read-only Sheets property
 * to _Workbook.
 */
namespace Microsoft.Office.Interop.Excel
{
	using System.Runtime.InteropServices;

	[ComImport]
	[Guid("000208DA-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Workbook : _Workbook
	{
		Sheets Sheets
		{
			[DispId(485)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
