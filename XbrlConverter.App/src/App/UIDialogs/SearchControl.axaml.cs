/*
 * Avalonia user control whose constructor loads its paired XAML markup when created.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs
{
    public class SearchControl : UserControl
    {
        public SearchControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing false skips the XAML load, leaving the control without its markup content.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
