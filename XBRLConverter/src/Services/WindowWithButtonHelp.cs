/*
 * Dialog window that shows the Windows title bar help button in place of the minimize and maximize
 * buttons, and runs HelpAction when that button is used. The styles are changed through user32
 * once the native window exists, and a message hook catches the help command.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;


namespace XBRLConverter.Services
{
    public class WindowWithButtonHelp : Window
    {
        private Action _helpAction;

        /// <summary>
        /// действие, которое вызывается для вызова справки
        /// </summary>
        public Action HelpAction
        {
            get { return _helpAction; }
            set { _helpAction = value; }
        }

        #region DllImport
        /// <summary>
        /// Win32 style, window-position and system-command values used with the imports below.
        /// </summary>
        private const uint WS_EX_CONTEXTHELP = 0x400;
        private const uint WS_MINIMIZEBOX = 0x20000;
        private const uint WS_MAXIMIZEBOX = 0x10000;
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;

        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;

        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_CONTEXTHELP = 0xF180;

        [DllImport("user32.dll")]
        private static extern UInt32 GetWindowLong(IntPtr hwnd , int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, UInt32 newStyle);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        #endregion

        private bool _isNotClose = false;
        public bool IsNotClose
        {
            get
            {
                return _isNotClose;
            }

            set
            {
                _isNotClose = value;
            }
        }

        public WindowWithButtonHelp()
            {
            }

        /// <summary>
        /// Runs once the HWND exists, which the style calls need. Windows shows the help button
        /// only when the minimize and maximize buttons are absent, so both are cleared before the
        /// extended style is set.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            value &= ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX);
            SetWindowLong(hwnd, GWL_STYLE, value);

            value = GetWindowLong(hwnd, GWL_EXSTYLE);
            value |= WS_EX_CONTEXTHELP;
            SetWindowLong(hwnd, GWL_EXSTYLE, value);

            // FRAMECHANGED makes Windows redraw the frame with the new styles, while the size,
            // position and Z order stay as they are.
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
                         SWP_NOMOVE | SWP_NOSIZE | SWP_FRAMECHANGED | SWP_NOZORDER);

            var src = (HwndSource)PresentationSource.FromVisual(this);
            src.AddHook(HelpHook);

        }

        private IntPtr HelpHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The system uses the low four bits of wParam, so they are masked off before the
            // comparison with SC_CONTEXTHELP. HelpAction must be set by the time this message
            // arrives.
            if (msg == WM_SYSCOMMAND && ((int)wParam & 0xFFF0) == SC_CONTEXTHELP)
            {
                HelpAction.Invoke();
                // Marks the message as handled so that it is not passed on to default processing.
                handled = true;
            }

            return IntPtr.Zero;
        }
    }
}
