using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AlbeTec;

/// <summary>
/// The program's start: Main hands the module handle and the command line to WinMain as the
/// native start-up did, and WinMain hands them on to handle_WinMain_input.
/// </summary>
internal partial class Module
{
	private const int SW_SHOWNORMAL = 1;

	[STAThread]
	internal static unsafe void Main(string[] args)
	{
		HINSTANCE__* hInst = (HINSTANCE__*)Marshal.GetHINSTANCE(typeof(Module).Module).ToPointer();
		// The command line without the program name, as WinMain gets it.
		IntPtr pCmdLine = Marshal.StringToHGlobalAnsi(string.Join(" ", args));
		try
		{
			WinMain(hInst, null, (sbyte*)pCmdLine.ToPointer(), SW_SHOWNORMAL);
		}
		finally
		{
			Marshal.FreeHGlobal(pCmdLine);
		}
	}

	/// <summary>
	/// Creates the main window and runs the program until it exits. hInst is the module the tray and
	/// status icons are loaded from. -h (the start with Windows that MainWdw.ApplySettings2 sets up)
	/// starts it hidden, in the tray.
	/// </summary>
	public static void handle_WinMain_input(long hInst, string cmdLine)
	{
		MainWdw.m_hInst = hInst;

		bool bHide = false;
		foreach (string sArg in cmdLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
		{
			if (string.Compare(sArg, "-h", true) == 0)
				bHide = true;
		}

		MainWdw pMainWdw = new MainWdw();
		if (bHide)
		{
			// Application.Run(Form) would show the window, so the hidden start runs the message
			// loop alone; TerminateApp2 ends it with Application.Exit.
			pMainWdw.ShowWindow(true);
			Application.Run();
		}
		else
			Application.Run(pMainWdw);
	}
}
