/*
 * Code-behind for a user control whose constructor only loads its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.Views
{
    public partial class AddFootNote : UserControl
    {
        public AddFootNote()
        {
            InitializeComponent();
        }
    }
}
