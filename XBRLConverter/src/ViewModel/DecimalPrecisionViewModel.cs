/*
 * View model for a dialog that takes one whole-number value in one of two modes, decimal or
 * precision. Both mode flags read the single _isDecimalSelected field, so exactly one of them is
 * true at any time. Flipping either flag clears Value, so a number entered for one mode never
 * carries into the other. SaveCommand stops while Value is empty and otherwise calls
 * SuccessAction, and CancelCommand calls RejectAction. Both callbacks are assigned by the code
 * hosting the view, and they are the only way this view model reports back or closes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;
using XBRLConverter.Log;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace XBRLConverter.ViewModel
{
    public class DecimalPrecisionViewModel : ViewModelBase
    {

        /// <summary>
        /// Defaults to true, so a new instance starts in decimal mode with Value empty.
        /// </summary>
        private bool _isDecimalSelected = true;

        public bool IsDecimalSelected
        {
            get
            {
                return this._isDecimalSelected;
            }

            set
            {
                // The equality check stops a binding that writes back the same value from clearing
                // Value and raising change events.
                if (this._isDecimalSelected != value)
                {
                    this._isDecimalSelected = value;
                    // Cleared on every real switch so the number typed for the other mode is not
                    // saved under this one; the Value setter raises its own change event.
                    Value = null;

                    // Both names are raised because the two properties share one field, and a view
                    // bound to either one must refresh when the other is set.
                    this.RaisePropertyChanged("IsDecimalSelected");
                    this.RaisePropertyChanged("IsPrecisionSelected");
                }
            }
        }

        public bool IsPrecisionSelected
        {
            get
            {
                return !this._isDecimalSelected;
            }

            set
            {
                // Compares against the negation because this property is stored inverted: setting
                // true while _isDecimalSelected is true flips the field to false, but setting true
                // when the field is already false does nothing.
                if (this._isDecimalSelected != !value)
                {
                    this._isDecimalSelected = !value;
                    Value = null;

                    this.RaisePropertyChanged("IsPrecisionSelected");
                    this.RaisePropertyChanged("IsDecimalSelected");
                }
            }
        }

        /// <summary>
        /// Nullable so that null means nothing has been entered yet; SaveCommandExecute treats null
        /// as a missing value.
        /// </summary>
        private long? _value;
        public long? Value
        {
            get
            {
                return this._value;
            }

            set
            {
                if (this._value != value)
                {
                    this._value = value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Callbacks supplied by the host; when one is null, the matching command does nothing
        /// beyond its own checks.
        /// </summary>
        private Action _rejectAction;

        private Action _successAction;

        /// <summary>
        /// Действие при закрытии вью.
        /// </summary>
        public Action RejectAction
        {
            get
            {
                return this._rejectAction;
            }

            set
            {
                this._rejectAction = value;
                this.RaisePropertyChanged("RejectAction");
            }
        }

        /// <summary>
        /// Действие при успешном применении настроек.
        /// </summary>
        public Action SuccessAction
        {
            get
            {
                return this._successAction;
            }

            set
            {
                this._successAction = value;
                this.RaisePropertyChanged("SuccessAction");
            }
        }

        private RelayCommand _saveCommand;

        /// <summary>
        /// Created on first read and then reused, so every binding shares one command instance;
        /// with no CanExecute it is always enabled, and the check for a value happens inside the
        /// handler.
        /// </summary>
        public ICommand SaveCommand => this._saveCommand ?? (this._saveCommand = new RelayCommand(this.SaveCommandExecute));

        /// <summary>
        /// Соханить и закрыть.
        /// </summary>
        private void SaveCommandExecute()
        {
            try
            {
                // An empty Value shows a message and returns before SuccessAction runs, so nothing
                // is applied until a number is given.
                if (!Value.HasValue || Value == null)
                {
                    MessageBox.Show("Значение точности или разрядности не задано!");
                    return;
                }

                if (SuccessAction != null)
                {
                    // Exceptions thrown by the host's callback are caught below and logged with
                    // their message only; the user is not shown an error.
                    SuccessAction();
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Ошибка при установке точности: " + e.Message);
            }
        }

        private RelayCommand _cancelCommand;

        public ICommand CancelCommand => this._cancelCommand ?? (this._cancelCommand = new RelayCommand(this.CancelCommandExecute));

        /// <summary>
        /// Отменить изменения и закрыть.
        /// </summary>
        private void CancelCommandExecute()
        {
            try
            {
                // With no RejectAction assigned, cancel does nothing.
                if (this.RejectAction != null)
                {
                    this.RejectAction();
                }
            }
            catch (Exception exception)
            {
                Logger.Log.Error("Ошибка при отмене установки точности: " + exception.Message);
            }
        }

        private void RadNumericUpDown_PreviewExecuted_Execute(ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                try
                {
                    string text = Clipboard.GetText();
                    text = text?.Replace(',', '.').Replace("\n", "").Replace("\r", "").Replace("\"", "");
                    double value;
                    if (text.Length <= 15 && double.TryParse(text.Replace(".", ","), out value))
                    {
                        if (text.Contains(".") && (e.Source as RadNumericUpDown).NumberDecimalDigits == 0)
                        {
                            e.Handled = true;
                            return;
                        }

                        (e.Source as RadNumericUpDown).Value = value;
                        (e.Source as RadNumericUpDown).GetBindingExpression(RadNumericUpDown.ValueProperty).UpdateSource();
                        (e.Source as RadNumericUpDown).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        (e.Source as RadNumericUpDown).MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        (e.Source as RadNumericUpDown).Focus();
                    }

                    e.Handled = true;
                }
                catch (Exception exception)
                {
                    Logger.Log.Error("RadNumericUpDown_PreviewExecuted_Execute", exception);
                }
            }
        }

        /// <summary>
        /// Передаёт прокрутку колесом мыши родительскому элементу вместо изменения значения RadNumericUpDown
        /// </summary>
        private void RadNumericUpDown_PreviewMouseWheel_Execute(MouseWheelEventArgs e)
        {
            e.Handled = true;

            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = Telerik.Windows.Controls.RadNumericUpDown.MouseWheelEvent,
            };

            eventArg.Source = e.Source;

            var parent = ((System.Windows.Controls.Control)e.Source).Parent as UIElement;
            parent.RaiseEvent(eventArg);
        }



    }
}
