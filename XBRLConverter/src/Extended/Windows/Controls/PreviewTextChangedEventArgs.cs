/*
 * Carries the data of a routed event: the kind of text change and the text involved. Both are
 * fixed at construction and read-only afterwards.
 */
using System;
using System.Windows;

namespace Extended.Windows.Controls
{
    public class PreviewTextChangedEventArgs : RoutedEventArgs
    {
        #region Construction & destruction

        public PreviewTextChangedEventArgs(RoutedEvent routedEvent, TextChangedType type, string text)
            : base(routedEvent)
        {
            this.Type = type;
            this.Text = text;
        }

        /// <summary>
        /// Passes the source to the base, so the event's Source is already set when the args are
        /// created.
        /// </summary>
        public PreviewTextChangedEventArgs(RoutedEvent routedEvent, object source, TextChangedType type, string text)
            : base(routedEvent, source)
        {
            this.Type = type;
            this.Text = text;
        }

        #endregion

        #region Public Properties

        public string Text { get; private set; }

        public TextChangedType Type { get; private set; }

        #endregion
    }

}
