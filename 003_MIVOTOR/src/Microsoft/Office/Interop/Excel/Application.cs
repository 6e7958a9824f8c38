/*
 * Declares a minimal COM binding to the Excel Application object. It has the coclass GUID and a
 * dispatch interface that exposes only the Workbooks getter, setters for ScreenUpdating, Visible
 * and Interactive, and Quit. The CoClass attribute lets new Application() create the COM object,
 * and each member is invoked through IDispatch by its DispId.
 */
namespace Microsoft.Office.Interop.Excel
{
	using System.Runtime.InteropServices;

	[ComImport]
	[Guid("00024500-0000-0000-C000-000000000046")]
	public class ApplicationClass
	{
	}

	[ComImport]
	[Guid("000208D5-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[CoClass(typeof(ApplicationClass))]
	public interface Application
	{
		Workbooks Workbooks
		{
			[DispId(572)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		bool ScreenUpdating
		{
			[DispId(382)]
			set;
		}

		bool Visible
		{
			[DispId(558)]
			set;
		}

		bool Interactive
		{
			[DispId(361)]
			set;
		}

		[DispId(302)]
		void Quit();
	}
}
