/*
 * Names the game window after its MMBase window type and keeps its size and position in the
 * current user's registry. After a few startup frames it restores the saved size and then the
 * saved position; from then on it saves the window rectangle every two seconds of unscaled time,
 * under value names ending with the title.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Microsoft.Win32;
using Type = System.Type;

public class MMWindowsizer : MonoBehaviour
{
	private int force;
	[DllImport("user32.dll")]
	static extern IntPtr GetActiveWindow();
	[DllImport("user32.dll")]
	public static extern bool SetWindowText(IntPtr hwnd, string lpString);
	[DllImport("user32.dll")]
	static extern bool SetWindowPos(IntPtr hwnd, Int32 hWndInsertAfter, Int32 x, Int32 Y, Int32 cx, Int32 cy, int wFlags);
	[DllImport("user32.dll")]
	public static extern IntPtr FindWindow(string className, string windowName);
	[DllImport("user32.dll", SetLastError = true)]
	static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);

	private float saverefresh;
	private string REGROOT;

	public struct RECT
	{
		public int Left;        // x position of upper-left corner
		public int Top;         // y position of upper-left corner
		public int Right;       // x position of lower-right corner
		public int Bottom;      // y position of lower-right corner
		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{{Left={0},Top={1},Right={2},Bottom={3}}}", Left, Top, Right, Bottom);
		}
	}

	private static string title = String.Empty;
	/// <summary>
	/// Finds the window by the title set in Awake.
	/// </summary>
	public static void SetPosition(int x, int y, int w, int h)
	{
		SetWindowPos(FindWindow(null, title), 0, x, y, w, h, 0);
	}

	void Awake()
	{
		REGROOT = "HKEY_CURRENT_USER\\SOFTWARE\\" + Application.companyName + "\\" + Application.productName + "_win";
		// force counts frames: down to 3 nothing happens, at 2 the resolution is set, at 1, 0 and
		// -1 the window is moved, and after that only saving runs.
		force = 10;
		saverefresh = 2f;
		switch (MMBase.instance.wintype)
		{
			case MMBase.WINTYPE.ADIRS:
				title = "ADIRS";
				break;
			case MMBase.WINTYPE.DBRITE:
				title = "DBRITE";
				break;
			case MMBase.WINTYPE.STRIP:
				title = "STRIP";
				break;
		}
		SetWindowText(GetActiveWindow(), title);
	}
	

	void Update()
	{
		// Saving waits until the restore is done, so the rectangle is not stored before the window
		// has been moved.
		if (force < 0 && saverefresh < 0f)
		{
			saverefresh = 2f;
			RECT rect;
			rect = new RECT();
			IntPtr hwnd = FindWindow(null, title);
			GetWindowRect(hwnd, out rect);
			Registry.SetValue(REGROOT, "T3Dex_X" + title, rect.Left, RegistryValueKind.DWord);
			Registry.SetValue(REGROOT, "T3Dex_Y" + title, rect.Top, RegistryValueKind.DWord);
			// Width and height come from the corners, e.g. Left 100 and Right 900 store 800.
			Registry.SetValue(REGROOT, "T3Dex_W" + title, rect.Right - rect.Left, RegistryValueKind.DWord);
			Registry.SetValue(REGROOT, "T3Dex_H" + title, rect.Bottom - rect.Top, RegistryValueKind.DWord);
			Registry.CurrentUser.Flush();
		}
		saverefresh -= Time.unscaledDeltaTime;
		if (force < 0)
		{
			return;
		}
		force--;

		if (force > 2)
		{
			return;
		}
		
		// Missing values read as 0, so a window that was never saved keeps its default size and
		// place.
		int w = Convert.ToInt32(Registry.GetValue(REGROOT, "T3Dex_W" + title, 0));
		int h = Convert.ToInt32(Registry.GetValue(REGROOT, "T3Dex_H" + title, 0));
		int x = Convert.ToInt32(Registry.GetValue(REGROOT, "T3Dex_X" + title, 0));
		int y = Convert.ToInt32(Registry.GetValue(REGROOT, "T3Dex_Y" + title, 0));
		if (w > 0 && h > 0)
		{
			if (force > 1)
			{
				Screen.SetResolution(w,h, false);
			}
			else
			{
				SetPosition(x, y, w, h);
			}
		}
	}
}
