namespace Microsoft.Office.Interop.Excel
{
	using System;
	using System.Collections;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	[TypeIdentifier]
	[ComImport]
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
	}
}
