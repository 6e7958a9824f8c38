/*
 * Dispatch interface over a workbook's sheet collection: Count, lookup by an index passed as a
 * VARIANT, and Add, which hands back an IDispatch object.
 */
namespace Microsoft.Office.Interop.Excel
{
	using System;
	using System.Collections;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("000208D7-0000-0000-C000-000000000046")]
	public interface Sheets : IEnumerable
	{
		int Count
		{
			[DispId(118)]
			get;
		}

		object this[[In][MarshalAs(UnmanagedType.Struct)] object Index]
		{
			[DispId(170)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		/// <summary>
		/// LCIDConversion(4) makes the interop layer pass a locale ID after the four arguments, so
		/// callers never supply it.
		/// </summary>
		[DispId(181)]
		[LCIDConversion(4)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object Add([In][Optional][MarshalAs(UnmanagedType.Struct)] object Before, [In][Optional][MarshalAs(UnmanagedType.Struct)] object After, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Count, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Type);
	}
}
