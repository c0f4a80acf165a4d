/*
 * Turns a view type into a dialog behind IUIWindow. GetWindow creates the type and wraps a Window
 * unchanged in UIWindow, while a Control is placed inside a WindowWithButtonHelp by
 * UIWindowWithHelp. That wrapper sizes the window from the control and reads optional interfaces
 * on the control for the title and size limits. It also links help to F1 and to the title bar
 * button, and gives the DataContext view model OK and Cancel actions that close the dialog with a
 * result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonServiceLocator;
using XBRLConverter.UIDialogs;
using XbrlConverter.Services;

namespace XBRLConverter.Services
{
    /// <summary>
    /// фабрика для создания вариаций UIWindow
    /// </summary>
    public class UIWindowFactory : IUIWindowFactory
    {
        public IUIWindow GetWindow<T>()
        {
            // T needs a public parameterless constructor, otherwise Activator throws.
            T instance = Activator.CreateInstance<T>();

            // Window is itself a Control, so it has to be checked first; otherwise a Window would
            // be wrapped inside another window.
            if (instance is Window)
                return new UIWindow((instance as Window));

            if (instance is Control)
                return new UIWindowWithHelp((instance as Control));

            throw new ArgumentException("Переданный тип не является экзкмпляром Windows или Control");
        }
    }

    public class UIWindow : IUIWindow
    {
        public Window Window { get => _window; }

        private Window _window = null;

        public UIWindow(Window window)
        {
            _window = window;
        }
        public bool? ShowDialog()
        {
            return Window?.ShowDialog();
        }

    }


    /// <summary>
    /// класс генерирует оболочку для вью для отоброажения в диалоге
    /// присваивает окну настройки:
    /// если в контроле есть соответствующие интерфейсы - 
    /// Title; 
    /// Размер; 
    /// максимальный и минимальный размер окна; 
    /// действия для кнопок OK и Cancel
    /// эти интерфейсы нужно будет добавлять в VM
    /// </summary>
    public class UIWindowWithHelp : IUIWindow
    {
        public Window Window { get => _window; }

        /// <summary>
        /// Resolved from the service locator when the wrapper is created, so the locator must be
        /// configured before any dialog is built.
        /// </summary>
        private IContextHelpService _help = ServiceLocator.Current.GetInstance<IContextHelpService>();
        private WindowWithButtonHelp _window = null;

        public UIWindowWithHelp(Control control)
        {
            // The starting size is the control's minimum plus room for the frame: MinHeight 300
            // and MinWidth 400 give a 350 by 420 window. SizeToContent then lets the content set
            // the size, unless IWindowSizeToContent changes it below.
            _window = new WindowWithButtonHelp()
            {
                WindowState = WindowState.Normal,
                MinHeight = control.MinHeight + 50,
                Height = control.MinHeight + 50,
                MinWidth = control.MinWidth + 20,
                Width = control.MinWidth + 20,

                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = control,
                SizeToContent = SizeToContent.WidthAndHeight
            };

            // The help topic is the control's full type name, used both by the title bar button
            // and by F1.
            _window.HelpAction = () => _help.ShowHelp(control.GetType().ToString());

            _window.KeyDown += (k, e) =>
            {
                if (e.Key == Key.F1)
                    _help.ShowHelp(control.GetType().ToString());
            };

            //если в контроле есть соответствующие интерфейсы присваиваем 
            //Title, Размер, максимальный и минимальный размер окна, действия для кнопок Ok и Cancel
            //эти интерфейсы нужно будет добавлять в VM
            if (control is IWindowTitle ct)
            {
                _window.Title = ct.WindowTitle;
            }

            if (control is IWindowSizeToContent wcs)
                _window.SizeToContent = wcs.WindowSizeToContent;

            // An exact size pins the minimum and maximum to the same values and takes precedence.
            // The separate max and min interfaces are checked only when it is absent, and either
            // one replaces the starting minimums set above.
            if (control is IWindowExactSize csize)
            {
                _window.MaxWidth = csize.WindowWidth;
                _window.MaxHeight = csize.WindowHeight;

                _window.MinWidth = csize.WindowWidth;
                _window.MinHeight = csize.WindowHeight;
            }
            else
            {

                if (control is IWindowMaxSize csizemax)
                {
                    _window.MaxWidth = csizemax.WindowMaxWidth;
                    _window.MaxHeight = csizemax.WindowMaxHeight;
                }

                if (control is IWindowMinSize csizemin)
                {
                    _window.MinWidth = csizemin.WindowMinWidth;
                    _window.MinHeight = csizemin.WindowMinHeight;
                }

            }

            // Only a DataContext already set on the control at this point receives the actions.
            // Setting DialogResult ends the ShowDialog call with true or false.
            if (control.DataContext is IDlgControlViewModel contentviewmodel)
            {
                contentviewmodel.CancelAction = () =>
                {
                    _window.DialogResult = false;
                    _window.Close();
                };

                contentviewmodel.OKAction = () =>
                {
                    _window.DialogResult = true;
                    _window.Close();
                };
            }
        }
        public bool? ShowDialog()
        {
            return Window?.ShowDialog();
        }
    }
}
