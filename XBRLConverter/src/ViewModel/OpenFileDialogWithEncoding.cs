using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using WinAppInterop = System.Windows.Application;
using WinMessageBox = System.Windows.MessageBox;
using WinMessageBoxButton = System.Windows.MessageBoxButton;
using WinMessageBoxImage = System.Windows.MessageBoxImage;


namespace XBRLConverter.ViewModel
{
	/// <summary>
	/// Wraps the Win32 GetOpenFileName dialog and uses a hook to add an encoding label and
	/// drop-down list below the file type box.
	/// </summary>
	public class OpenFileDialogWithEncoding
	{
		protected static System.Text.EncodingInfo[] awailableEncodings;

		static OpenFileDialogWithEncoding()
		{
			// Only encodings whose display name mentions Cyrillic or Unicode, in English or
			// Russian, are offered. Array positions match combo box positions, and GetEncodingInfo
			// and EncodingType need at least one match.
			awailableEncodings = System.Text.Encoding.GetEncodings().Where(enc => (enc.DisplayName.ToLower().Contains("cyrillic"))|| (enc.DisplayName.ToLower().Contains("unicode")) ||  (enc.DisplayName.ToLower().Contains("кирилл")) || enc.DisplayName.ToLower().Contains("юникод")).ToArray();
		}

		/// <summary>
		/// The name match ignores case. An unknown name falls back to the first offered encoding
		/// instead of null, and name must not be null.
		/// </summary>
		public static EncodingInfo GetEncodingInfo(string name)
		{
			EncodingInfo encInfo = awailableEncodings.Where(enc => enc.Name.ToLower().Equals(name.ToLower())).FirstOrDefault();
			if (encInfo == null)
			{
				encInfo = awailableEncodings[0];
			}
			return encInfo;
		}

        // From Win32 API
        private delegate int OFNHookProcDelegate(int hdlg, int msg, int wParam,
			int lParam);

		// From Win32 API
		private const int OFN_ENABLEHOOK = 0x00000020;
		// From Win32 API
		private const int OFN_EXPLORER = 0x00080000;
		// From Win32 API
		private const int OFN_FILEMUSTEXIST = 0x00001000;
		// From Win32 API
		private const int OFN_HIDEREADONLY = 0x00000004;
		// From Win32 API
		private const int OFN_CREATEPROMPT = 0x00002000;
		// From Win32 API
		private const int OFN_NOTESTFILECREATE = 0x00010000;
		// From Win32 API
		private const int OFN_OVERWRITEPROMPT = 0x00000002;
		// From Win32 API
		private const int OFN_PATHMUSTEXIST = 0x00000800;
		// From Win32 API
		private const int SWP_NOSIZE = 0x0001;
		// From Win32 API
		private const int SWP_NOMOVE = 0x0002;
		// From Win32 API
		private const int SWP_NOZORDER = 0x0004;
		// From Win32 API
		private const int WM_INITDIALOG = 0x0110;
		// From Win32 API
		private const int WM_DESTROY = 0x0002;
		// From Win32 API
		private const int WM_SETFONT = 0x30;
		// From Win32 API
		private const int WM_GETFONT = 0x31;
		// From Win32 API
		private const int CBS_DROPDOWNLIST = 0x3;
		// From Win32 API
		private const int CBS_HASSTRINGS = 0x200;
		// From Win32 API
		private const int CB_ADDSTRING = 0x143;
		// From Win32 API
		private const int CB_SETCURSEL = 0x14E;
		// From Win32 API
		private const int CB_GETCURSEL = 0x147;

        // From Win32 API
        // Window styles
        private const uint WS_VISIBLE = 0x10000000;
		private const uint WS_CHILD = 0x40000000;
		private const uint WS_TABSTOP = 0x10000;

		// From Win32 API
		private const int CDN_FILEOK = -606;

        // From Win32 API
        private const int WM_NOTIFY = 0x004E;

		[DllImport("Comdlg32.dll", SetLastError = true,
			CharSet = CharSet.Auto, EntryPoint = "GetOpenFileName")]
		private static extern bool GetOpenFileName(ref OPENFILENAME
			lpofn);

		[DllImport("Comdlg32.dll")]
		private static extern int CommDlgExtendedError();

		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(int hWnd,
			int hWndInsertAfter, int X, int Y, int cx, int cy,
			uint uFlags);

		[DllImport("user32.dll")]
		private static extern bool GetWindowRect(int hWnd,
			ref RECT lpRect);

		[DllImport("user32.dll")]
		private static extern int GetParent(int hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool SetWindowText(int hWnd, String lpString);

		[DllImport("user32.dll")]
		private static extern int SendMessage(int hWnd, int Msg,
			int wParam, int lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int SendMessage(int hWnd, int Msg,
			int wParam, String lParam);

		[DllImport("user32.dll")]
		private static extern bool DestroyWindow(int hwnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetDlgItem(int hDlg, int nIDDlgItem);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int CreateWindowEx(int dwExStyle,
			String lpClassName, String lpWindowName, uint dwStyle,
			int x, int y, int nWidth, int nHeight, int hWndParent,
			int hMenu, int hInstance, int lpParam);

		[DllImport("user32.dll")]
		private static extern bool ScreenToClient(int hWnd, ref POINT lpPoint);

		[DllImport("user32.dll")]
		private static extern IntPtr GetActiveWindow();

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct OPENFILENAME
		{
			public int lStructSize;
			public IntPtr hwndOwner;
			public int hInstance;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrFilter;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrCustomFilter;
			public int nMaxCustFilter;
			public int nFilterIndex;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrFile;
			public int nMaxFile;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrFileTitle;
			public int nMaxFileTitle;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrInitialDir;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrTitle;
			public int Flags;
			public short nFileOffset;
			public short nFileExtension;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrDefExt;
			public int lCustData;
			public OFNHookProcDelegate lpfnHook;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpTemplateName;
			public int pvReserved;
			public int dwReserved;
			public int FlagsEx;
		}

		private struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		private struct POINT
		{
			public int X;
			public int Y;
		}

		private struct NMHDR
		{
			public int HwndFrom;
			public int IdFrom;
			public int Code;
		}

		/// <summary>
		/// Index into awailableEncodings and into the combo box items, which share one order; it
		/// starts at 0.
		/// </summary>
		private int m_EncodingType;
		private int m_LabelHandle = 0;
		private int m_ComboHandle = 0;
		private string m_Filter = "";
		private string m_DefaultExt = "";
		private string m_FileName = "";

		/// <summary>
		/// Always returns 0, so the default dialog procedure still handles every message.
		/// </summary>
		private int HookProc(int hdlg, int msg, int wParam, int lParam)
		{
			switch (msg)
			{

				// Upon initialization, move the file dialog box and make room for custom controls
				case WM_INITDIALOG:
					
					// Get file dialog handle by getting parent of the hook dialog
						RECT rect = new RECT();

					// The hook receives the child dialog created for the hook, so the visible file
					// dialog is its parent.
					int parent = GetParent(hdlg);

					GetWindowRect(parent, ref rect);

					// Make dialog box larger
					var mainWindow = WinAppInterop.Current.MainWindow;
					// The dialog's top-left corner goes to the centre of the main window. Its
					// height grows by the value of OFN_ENABLEHOOK, 0x20 = 32 pixels, to make room
					// for the new controls.
					int pos_x = (int)(mainWindow.Left + (mainWindow.Width / 2.0d));
					int pos_y = (int)(mainWindow.Top + (mainWindow.Height / 2.0d));
					SetWindowPos(parent, 0, pos_x , pos_y, rect.Right - rect.Left,
						rect.Bottom - rect.Top + OFN_ENABLEHOOK, SWP_NOZORDER);

					// Get file dialog file name rectangle
					int fileNameControl = GetDlgItem(parent, 1089);
					RECT rectControl = new RECT();
					GetWindowRect(fileNameControl, ref rectControl);
					POINT pointControl = new POINT();

					// Get bottom left of file name rectange relative to file dialog
					pointControl.X = rectControl.Left;
					pointControl.Y = rectControl.Bottom;
					// Child windows are placed in the parent's client coordinates, so the screen
					// point is converted first.
					ScreenToClient(parent, ref pointControl);

					// Create a label control at the bottom left of the file name
					int childLabel = CreateWindowEx(0, "STATIC", "mylabel",
						WS_TABSTOP | WS_CHILD | WS_VISIBLE, pointControl.X,
						pointControl.Y + 12, 200, 100, parent, 0, 0, 0);
					// The ampersand makes the next letter the label's access key.
					SetWindowText(childLabel, "К&одировка:");
					// The new controls copy the file name box's font so they match the rest of the
					// dialog.
					int font = SendMessage(fileNameControl, WM_GETFONT, 0, 0);
					SendMessage(childLabel, WM_SETFONT, font, 0);

                    // Get file type rectangle
                    int fileTypeControl = GetDlgItem(parent, 1136);
					rectControl = new RECT();
					GetWindowRect(fileTypeControl, ref rectControl);

					// Get bottom left of file type rectange relative to file dialog
					pointControl = new POINT();
					pointControl.X = rectControl.Left;
					pointControl.Y = rectControl.Bottom;
					ScreenToClient(parent, ref pointControl);

					// Get top right of file type
					POINT pointControlRight = new POINT();
					pointControlRight.X = rectControl.Right;
					pointControlRight.Y = rectControl.Top;
					// The combo box width is the file type box's right edge minus its left edge.
					ScreenToClient(parent, ref pointControlRight);

					// Create a combobox control with left x the same as the label, and
					// right x the same as the file type control
					int childCombobox = CreateWindowEx(0, "ComboBox", "mycombobox",
						WS_CHILD | WS_VISIBLE | WS_TABSTOP | CBS_DROPDOWNLIST |
						CBS_HASSTRINGS, pointControl.X, pointControl.Y + 8,
						pointControlRight.X - pointControl.X, 300, parent, 0, 0, 0);
					// The height of 300 given above includes the drop-down list, since a combo box
					// window's height covers its list.
					SendMessage(childCombobox, WM_SETFONT, font, 0);
					// Items are added in array order into an unsorted list, so a combo index is
					// also an array index.
					foreach (EncodingInfo encoding in awailableEncodings)
					{
						SendMessage(childCombobox, CB_ADDSTRING, 0,
							encoding.DisplayName);
					}
					// Preselects m_EncodingType, so a value assigned through EncodingType before
					// ShowDialog is shown.
					SendMessage(childCombobox, CB_SETCURSEL, m_EncodingType, 0);

					m_LabelHandle = childLabel;
					m_ComboHandle = childCombobox;

					break;

				// Destroy the controls
				case WM_DESTROY:
					// A zero handle means the controls were never created.
					if (m_ComboHandle != 0){
						DestroyWindow(m_ComboHandle);
					}
					if (m_LabelHandle != 0){
						DestroyWindow(m_LabelHandle);
					}
					break;

				// Remember the selected encoding on every notification
				case WM_NOTIFY:
					// Read on every notification, including the one sent when the user confirms,
					// so the last choice survives after the dialog closes. CB_GETCURSEL returns -1
					// when nothing is selected.
					m_EncodingType = SendMessage(m_ComboHandle, CB_GETCURSEL, 0, 0);
					break;
			}
			return 0;
		}

		// Default file extension
		public string DefaultExt
		{
			get  
			{
				return m_DefaultExt;  
			}
			set  
			{
				m_DefaultExt = value;  
			}
		}
		// Controls the file type filters
		public string Filter
		{
			get  
			{
				return m_Filter;  
			}
			set  
			{
				m_Filter = value;  
			}
		}
		// The returned file name
		public string FileName
		{
			get  
			{
				return m_FileName;  
			}
			set  
			{
				m_FileName = value;  
			}
		}
		// Selected encoding after ShowDialog
		public System.Text.EncodingInfo EncodingType
		{
			get  
			{
				// Before ShowDialog this is the first offered encoding unless a value was
				// assigned.
				return awailableEncodings[m_EncodingType];  
			}
			set  
			{
				// A value not in the list leaves the current selection unchanged.
				for (int i = 0; i < awailableEncodings.Length; i++)
				{
					if (awailableEncodings[i].Equals(value))
					{
						m_EncodingType = i;
						break;
					}
				}
			}
		}

		// Shows the open file dialog
		public DialogResult ShowDialog()
		{
			OPENFILENAME OFN = new OPENFILENAME();
			OFN.lStructSize = Marshal.SizeOf(OFN);
			// Win32 expects null-separated pairs, so "XML (*.xml)|*.xml" becomes "XML
			// (*.xml)\0*.xml\0", and marshaling adds the closing null.
			OFN.lpstrFilter = m_Filter.Replace('|', '\0') + '\0';
			// The spaces give the dialog room to write the chosen path; for "a.xml" the buffer
			// length is 5 + 512 = 517.
			OFN.lpstrFile = m_FileName + new string(' ', 512);
			OFN.nMaxFile = OFN.lpstrFile.Length;
			OFN.lpstrFileTitle = Path.GetFileName(m_FileName) + new string(' ', 512);
			OFN.nMaxFileTitle = OFN.lpstrFileTitle.Length;
			OFN.lpstrTitle = "Открыть";
			OFN.lpstrDefExt = m_DefaultExt;
			// Owning the dialog by the active window keeps the dialog modal to it.
			OFN.hwndOwner = GetActiveWindow();

			// OFN_ENABLEHOOK makes the dialog call lpfnHook, and OFN_EXPLORER gives the
			// explorer-style dialog whose hook runs as a child of it.
			OFN.Flags = OFN_ENABLEHOOK | OFN_EXPLORER |
				OFN_HIDEREADONLY | OFN_NOTESTFILECREATE |
				OFN_OVERWRITEPROMPT | OFN_PATHMUSTEXIST;

			OFN.lpfnHook = new OFNHookProcDelegate(HookProc);
			// small hack
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				OFN.lStructSize -= 12;

			// False with extended error 0 means the user cancelled. Any other code is raised with
			// that code in the message.
			if (!GetOpenFileName(ref OFN))
			{
				int error = CommDlgExtendedError();
				if (error != 0)
					throw new ApplicationException("Couldn't show file open dialog - " + error);
				else
					// canceled by user
					return System.Windows.Forms.DialogResult.Cancel;
			}
			else 
			{
				// get chosen file name and selected encoding type
				m_FileName = OFN.lpstrFile;
				// Only the path is copied back; the encoding is read through EncodingType.
				return System.Windows.Forms.DialogResult.OK;
			}
		}
	}

}
