/*
 * Declares the late-bound COM interface for an Excel worksheet: its used range and cells as Range
 * objects, and a name that can only be set.
 */
namespace Microsoft.Office.Interop.Excel
{
	using System.Runtime.InteropServices;

	[ComImport]
	[Guid("000208D8-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Worksheet
	{
		Range UsedRange
		{
			[DispId(412)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		string Name
		{
			[DispId(110)]
			set;
		}

		Range Cells
		{
			[DispId(238)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
