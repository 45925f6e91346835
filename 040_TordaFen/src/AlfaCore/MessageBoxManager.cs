using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AlfaCore;

/// <summary>
/// Gives the buttons of the standard message boxes the captions set here (Tr puts the translated
/// texts in). Register hooks the calling thread: each message-box dialog that it creates gets its
/// buttons renamed when it is activated. Only Windows has that dialog; elsewhere Register and
/// Unregister do nothing and the system captions stay.
/// </summary>
public static class MessageBoxManager
{
	public static string OK = "&OK";
	public static string Cancel = "&Cancel";
	public static string Abort = "&Abort";
	public static string Retry = "&Retry";
	public static string Ignore = "&Ignore";
	public static string Yes = "&Yes";
	public static string No = "&No";

	private const int WH_CBT = 5;
	private const int HCBT_ACTIVATE = 5;

	private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

	[ThreadStatic]
	private static IntPtr hook;
	private static readonly HookProc hookProc = OnCbt;

	public static void Register()
	{
		if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			return;
		if (hook != IntPtr.Zero)
			throw new NotSupportedException("One hook per thread allowed.");
		hook = SetWindowsHookEx(WH_CBT, hookProc, IntPtr.Zero, GetCurrentThreadId());
	}

	public static void Unregister()
	{
		if (hook == IntPtr.Zero)
			return;
		UnhookWindowsHookEx(hook);
		hook = IntPtr.Zero;
	}

	private static IntPtr OnCbt(int nCode, IntPtr wParam, IntPtr lParam)
	{
		if (nCode == HCBT_ACTIVATE)
		{
			var className = new StringBuilder(10);
			GetClassName(wParam, className, className.Capacity);
			// "#32770" is the window class of the system dialogs, message boxes among them.
			if (className.ToString() == "#32770")
			{
				SetDlgItemText(wParam, 1, OK);
				SetDlgItemText(wParam, 2, Cancel);
				SetDlgItemText(wParam, 3, Abort);
				SetDlgItemText(wParam, 4, Retry);
				SetDlgItemText(wParam, 5, Ignore);
				SetDlgItemText(wParam, 6, Yes);
				SetDlgItemText(wParam, 7, No);
			}
		}
		return CallNextHookEx(hook, nCode, wParam, lParam);
	}

	[DllImport("user32.dll")]
	private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

	[DllImport("user32.dll")]
	private static extern bool UnhookWindowsHookEx(IntPtr idHook);

	[DllImport("user32.dll")]
	private static extern IntPtr CallNextHookEx(IntPtr idHook, int nCode, IntPtr wParam, IntPtr lParam);

	[DllImport("kernel32.dll")]
	private static extern int GetCurrentThreadId();

	[DllImport("user32.dll", CharSet = CharSet.Unicode)]
	private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

	[DllImport("user32.dll", CharSet = CharSet.Unicode)]
	private static extern bool SetDlgItemText(IntPtr hWnd, int nIDDlgItem, string lpString);
}
