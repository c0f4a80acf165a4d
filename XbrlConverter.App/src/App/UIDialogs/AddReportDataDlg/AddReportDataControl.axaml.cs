/*
 * Defines a dialog window that loads its XAML layout, then binds each named radio button and text
 * box to a field.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.ApplicationLifetimes;
using XbrlConverter.App.ViewModels;
using HanumanInstitute.MvvmDialogs;
using XbrlConverter.App.UIDialogs.AddReportDataDlg;
using Avalonia.Data;

namespace XbrlConverter.App.UIDialogs.AddReportDataDlg
    {
    public class AddReportDataControl : Window
        {
        /// <summary>
        /// These fields stay unset until InitializeComponent runs; each is looked up by its XAML
        /// name.
        /// </summary>
        internal Window AddDataWindow;
        internal RadioButton radio1;
        internal TextBox f5;
        internal RadioButton radio2;
        internal TextBox f6;
        internal TextBox f1;
        internal TextBox f2;
        internal TextBox f3;
        internal TextBox f4;
        public AddReportDataControl()
            {
            this.InitializeComponent();
            }

        /// <summary>
        /// With loadXaml false, the layout is not loaded, so the lookups only search controls
        /// already in the window.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
            {
            if (loadXaml)
                {
                AvaloniaXamlLoader.Load(this);
                }
            AddDataWindow = this.FindControl<Window>("AddDataWindow");
            radio1 = this.FindControl<RadioButton>("radio1");
            f5 = this.FindControl<TextBox>("f5");
            radio2 = this.FindControl<RadioButton>("radio2");
            f6 = this.FindControl<TextBox>("f6");
            f1 = this.FindControl<TextBox>("f1");
            f2 = this.FindControl<TextBox>("f2");
            f3 = this.FindControl<TextBox>("f3");
            f4 = this.FindControl<TextBox>("f4");

            }
        }
    }
