/*
 * Avalonia user control whose constructor builds its visual content from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using XbrlConverter.Model;
using XbrlConverter.XbrlCsv;
using Avalonia.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Controls.Primitives;

namespace XbrlConverter.App.UIDialogs
{
    // Контрол пакета файлов
    public partial class PackageFilesControl : UserControl
    {
        public PackageFilesControl()
        {
            // Loads the paired XAML, so child controls declared there do not exist until this call
            // returns.
            InitializeComponent();
        }
    }
}
