using XbrlConverter.App.Helpers;
using XbrlConverter.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Hold the list of footnotes included in the table rendering.
    /// </summary>
    public class FootNoteVM : ObjectWrapperBase<FootNote>
    {
        /// <summary>
        /// Create instance for a given footnote.
        /// </summary>
        /// <param name="model">Is the footnote instance that is encapsulated.</param>
        public FootNoteVM(FootNote model) : base(model)
        {
        }

        /// <summary>
        /// The visible label of the footnote. This is used for de-duplication and for
        /// the few cases where user can add footnotes in the renering application.
        /// </summary>
        public string Label
        {
            // Reads and writes go straight to the wrapped footnote, so the wrapper keeps no copy
            // that could drift from the model.
            get => this.Model.Label;
            set
            {
                // The model is updated before the notification, so bindings that react to the
                // change read the new label.
                this.Model.Label = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is the actual value of the footnote.
        /// </summary>
        public string Value
        {
            get => this.Model.Value;
            set
            {
                this.Model.Value = value;
                OnPropertyChanged();
            }
        }
    }
}
