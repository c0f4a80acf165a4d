/*
 * Lets a TextBox drive a tree search with the Enter key. When Enter is pressed with non-empty
 * text, the text is pushed into TextFindInTree and either FindCommand or FindNextCommand is
 * executed. A private flag decides which command runs, and any text edit resets it so the next
 * Enter starts a fresh search. The dependency properties carry the search text, the
 * report-selected state and the two commands between the behavior and whatever they are bound to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace XBRLConverter.Behaviors
{
    public class TextBoxEnterBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// True while the next Enter should run FindCommand. It is cleared after a find and set
        /// again by TextBox_TextChanged, so a repeated Enter on unchanged text moves on to
        /// FindNextCommand.
        /// </summary>
        private bool _isEnterFirstlyPressed = true;

        /// <summary>
        /// The handlers are hooked only when a TextBox is present. OnDetaching removes the same two
        /// handlers before calling the base.
        /// </summary>
        protected override void OnAttached()
        {
            if (AssociatedObject != null)
            {
                base.OnAttached();
                AssociatedObject.PreviewKeyDown += TextBox_PreviewKeyDown;
                AssociatedObject.TextChanged += TextBox_TextChanged;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.PreviewKeyDown -= TextBox_PreviewKeyDown;
                AssociatedObject.TextChanged -= TextBox_TextChanged;
                base.OnDetaching();
            }
        }

        public static readonly DependencyProperty TextFindInTreeProperty = DependencyProperty.Register
            (
                "TextFindInTree",
                typeof(string),
                typeof(TextBoxEnterBehavior),
                new FrameworkPropertyMetadata(null)
            );

        public string TextFindInTree
        {
            get { return (string)GetValue(TextFindInTreeProperty); }
            set { SetValue(TextFindInTreeProperty, value); }
        }

        public static readonly DependencyProperty IsReportSelectedProperty = DependencyProperty.Register
                (
                    "IsReportSelected",
                    typeof(bool),
                    typeof(TextBoxEnterBehavior),
                    new FrameworkPropertyMetadata(null)
                );

        public bool IsReportSelected
        {
            get { return (bool)GetValue(IsReportSelectedProperty); }
            set { SetValue(IsReportSelectedProperty, value); }
        }

        public static readonly DependencyProperty FindCommandProperty = DependencyProperty.Register
                (
                    "FindCommand",
                    typeof(ICommand),
                    typeof(TextBoxEnterBehavior),
                    new FrameworkPropertyMetadata(null)
                );

        public ICommand FindCommand
        {
            get { return (ICommand)GetValue(FindCommandProperty); }
            set { SetValue(FindCommandProperty, value); }
        }

        public static readonly DependencyProperty FindNextCommandProperty = DependencyProperty.Register
                (
                    "FindNextCommand",
                    typeof(ICommand),
                    typeof(TextBoxEnterBehavior),
                    new FrameworkPropertyMetadata(null)
                );

        public ICommand FindNextCommand
        {
            get { return (ICommand)GetValue(FindNextCommandProperty); }
            set { SetValue(FindNextCommandProperty, value); }
        }

        /// <summary>
        /// Reads the text from e.OriginalSource rather than from AssociatedObject. Empty text, or
        /// any key other than Return, does nothing. Both commands run with a null parameter and
        /// without a CanExecute check.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!String.IsNullOrEmpty(((TextBox)e.OriginalSource).Text) && e.Key == Key.Return)
            {
                // Set before either command runs, so the search text is already in TextFindInTree
                // when the command executes.
                TextFindInTree = ((TextBox)e.OriginalSource).Text;
                // Example: with IsReportSelected true, typing text and pressing Enter twice runs
                // FindCommand and then FindNextCommand. With IsReportSelected false, every Enter
                // runs FindCommand.
                if (!IsReportSelected || _isEnterFirstlyPressed)
                {
                    FindCommand.Execute(null);
                    _isEnterFirstlyPressed = false;
                }
                else
                    FindNextCommand.Execute(null);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _isEnterFirstlyPressed = true;
        }
    }
}
