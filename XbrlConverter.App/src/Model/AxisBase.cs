/*
 * Observable base for dimension axes and their members. Label and IsSelected raise PropertyChanged
 * only when the value actually changes, while Id, IsTyped and IsCurrentAxis are plain properties
 * that raise nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace XbrlConverter.Model
{
    public abstract class AxisBase : ObservableObject
    {
        protected string _label;
        private bool _isSelected;

        public string Id { get; set; }
        public virtual string Label
        {
            get => _label;
            set
            {
                if (_label != value)
                {
                    _label = value;
                    OnPropertyChanged(nameof(Label));
                }
            }
        }
        public bool IsTyped { get; set; }
        public bool IsCurrentAxis { get; set; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Each subclass decides what counts as a selection beneath it.
        /// </summary>
        public abstract bool HasSelectedMembers();
    }
}
