/*
 * Late-bound COM view of an Excel cell range. Calls go through IDispatch by the DispId on each
 * member rather than by vtable order.
 */
namespace Microsoft.Office.Interop.Excel
{
	using System;
	using System.Collections;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	[Guid("00020846-0000-0000-C000-000000000046")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Range : IEnumerable
	{
		/// <summary>
		/// IndexerName exposes the indexer as _Default, and DispId 0 makes it the default dispatch
		/// member. Both indices are optional and marshalled as VARIANTs.
		/// </summary>
		[IndexerName("_Default")]
		object this[[In][Optional][MarshalAs(UnmanagedType.Struct)] object RowIndex, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ColumnIndex]
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.PreserveSig)]
			get;
			[DispId(0)]
			[MethodImpl(MethodImplOptions.PreserveSig)]
			[param: In]
			[param: Optional]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}

		int Count
		{
			[DispId(118)]
			[MethodImpl(MethodImplOptions.PreserveSig)]
			get;
		}

		/// <summary>
		/// Cells, Rows and Columns each return another Range, so calls can chain within this
		/// interface.
		/// </summary>
		Range Cells
		{
			[DispId(238)]
			[MethodImpl(MethodImplOptions.PreserveSig)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		Range Rows
		{
			[DispId(258)]
			[MethodImpl(MethodImplOptions.PreserveSig)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		Range Columns
		{
			[DispId(241)]
			[MethodImpl(MethodImplOptions.PreserveSig)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
