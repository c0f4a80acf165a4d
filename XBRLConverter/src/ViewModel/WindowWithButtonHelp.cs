/*
 * Window base class that replaces the minimize and maximize buttons with a title-bar help button
 * and routes clicks on it to HelpAction. Once the native handle exists, OnSourceInitialized
 * rewrites the window styles and installs HelpHook on the window's message loop; Escape closes the
 * window unless IsNotClose is set.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace XBRLConverter.ViewModel
{
    /// <summary>
    /// Представляет окно, которое позволяет добавить на него кнопку помощь из служебного меню
    /// </summary>
    public class WindowWithButtonHelp : Window
    {
        /// <summary>
        /// Флаг того, что окно будет находиться в открытом состоянии после обработки неоюходимых действий
        /// </summary>
        bool _isNotClose = false;

        /// <summary>
        /// Обратный вызов, который необходимо выполнить по нажатию на кнопку формы
        /// </summary>
        Action _helpAction;

        const uint WS_EX_CONTEXTHELP = 0x400;
        const uint WS_MINIMIZEBOX = 0x20000;
        const uint WS_MAXIMIZEBOX = 0x10000;

        const int GWL_STYLE = -16;
        const int GWL_EXSTYLE = -20;

        const int SWP_NOSIZE = 0x1;
        const int SWP_NOMOVE = 0x2;
        const int SWP_NOZORDER = 0x4;
        const int SWP_FRAMECHANGED = 0x20;

        const int WM_SYSCOMMAND = 0x0112;
        const int SC_CONTEXTHELP = 0xF180;

        [DllImport("user32.dll")]
        static extern uint GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hwnd, int index, uint newStyle);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        public Action HelpAction { get => _helpAction; set => _helpAction = value; }
        public bool IsNotClose { get => _isNotClose; set => _isNotClose = value; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            uint style = GetWindowLong(hwnd, GWL_STYLE);
            // Win32 ignores WS_EX_CONTEXTHELP while a minimize or maximize box is present, so both
            // bits are cleared before the help style is added.
            style = style & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, style);

            uint exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            exStyle |= WS_EX_CONTEXTHELP;
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle);

            // Style changes are not shown until the frame is recalculated; SWP_FRAMECHANGED forces
            // that, and the other flags keep position, size and z-order unchanged.
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED);

            ((HwndSource)HwndSource.FromVisual(this)).AddHook(HelpHook);
        }

        private IntPtr HelpHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The low four bits of a WM_SYSCOMMAND wParam are used by the system, so they are
            // masked off before comparing with SC_CONTEXTHELP.
            if ((msg == WM_SYSCOMMAND) && ((int)wParam & 0xFFF0) == SC_CONTEXTHELP)
            {
                HelpAction();
                // Marking the message handled stops default processing, so HelpAction is the only
                // response to the help button.
                handled = true;
            }
            return IntPtr.Zero;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!IsNotClose && e.Key == Key.Escape)
                Close();
        }
    }
}
