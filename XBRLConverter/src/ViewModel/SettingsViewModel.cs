/*
 * View model for the settings control. The constructor resolves the configuration service and
 * reads the maximum leaf count, the default message role and the current leaf count from it. The
 * NumOfLeafs value is validated through the IDataErrorInfo indexer, which also sets the
 * HasErrorNufOfLeafs flag that the save command's CanExecute reads. Save writes the role and leaf
 * count back to configuration and then invokes SuccessAction. Cancel invokes RejectAction, and
 * callers set both actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Microsoft.Practices.ServiceLocation;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System.Windows.Controls;

using XBRLConverter.Log;
using XBRLConverter.Services;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.ViewModel
{
    public class SettingsViewModel : ViewModelBase, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Nullable so that an empty input can be stored and reported by the validator as missing.
        /// </summary>
        private int? _numOfLeafs;

        private Action _rejectAction;
        private Action _successAction;

        private RelayCommand _saveCommand;
        private RelayCommand _cancelCommand;
        
        public List<MessageRole> _availableMessageRoles = new List<MessageRole>();

        public IConfigurationService Settings { get; private set; }
        public List<MessageRole> AvailableMessageRoles
        {
            get
            {
                return this._availableMessageRoles;
            }
            set
            {
                this._availableMessageRoles = value;
                this.RaisePropertyChanged<List<MessageRole>>(() => this.AvailableMessageRoles);
            }
        }
        public MessageRole DefaultMessageRole { get; set; }

        public int? NumOfLeafs
        {
            get
            {
                return _numOfLeafs;
            }
            set
            {
                _numOfLeafs = value;
                RaisePropertyChanged(() => NumOfLeafs);
                // Notifying ErrorMessageNufOfLeafs makes bindings read it again, which re-runs the
                // indexer and refreshes HasErrorNufOfLeafs.
                RaisePropertyChanged(() => ErrorMessageNufOfLeafs);
            }
        }
        public int MaxNumOfLeafs { get; protected set; }
        public int MaxNumOfLeafsLength
        {
            get
            {
                // Gives the number of digits in the maximum; for example, a maximum of 250 gives
                // 3.
                return MaxNumOfLeafs.ToString().Length;
            }
        }

        public ICommand SaveCommand
        {
            // HasErrors only changes as a side effect of the indexer, so whether the command is
            // enabled depends on validation having run after the last change.
            get { return _saveCommand ?? (_saveCommand = new RelayCommand(SaveCommandExecute, () => NumOfLeafs.HasValue && !HasErrors)); }
        }
        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandExecute)); }
        }

        public Action RejectAction
        {
            get
            {
                return _rejectAction;
            }
            set
            {
                _rejectAction = value;
                RaisePropertyChanged(() => RejectAction);
            }
        }
        public Action SuccessAction
        {
            get
            {
                return _successAction;
            }
            set
            {
                _successAction = value;
                RaisePropertyChanged(() => SuccessAction);
            }
        }

        private void SaveCommandExecute()
        {
            try
            {
                // This check repeats the CanExecute condition, because Execute can still be called
                // when CanExecute is false.
                if (NumOfLeafs == null)
                {
                    MessageBox.Show("Значение количества разрезов не установлено!");
                    return;
                }

                // The cast assumes the role is a TaxonomyEnumItem. If the cast fails, the
                // exception is caught below and only logged.
                Settings.SetConfigurationValue("MessageRole", ((TaxonomyEnumItem)DefaultMessageRole).TaxonomyName);

                Settings.SetConfigurationValue("NumOfLeafsToBuildBranch", NumOfLeafs.Value);
                // SuccessAction runs only after both values are written. If either write throws,
                // it is skipped and the error is only logged.
                if (SuccessAction != null)
                    SuccessAction();
            }
            catch (Exception e)
            {
                Logger.Log.Error(String.Format("Ошибка при сохранении настроек: {0}", e.Message));
            }
        }

        private void CancelCommandExecute()
        {
            try
            {
                if (RejectAction != null)
                    RejectAction();
            }
            catch (Exception e)
            {
                Logger.Log.Error(String.Format("Ошибка при отмене сохранения настроек: {0}", e.Message));
            }
        }

        /// <summary>
        /// Marks the wheel event handled and raises a copy of it as MouseWheelEvent on the source's
        /// parent, so the scroll goes to the container.
        /// </summary>
        private void RadNumericUpDown_PreviewMouseWheel_Execute(MouseWheelEventArgs e)
        {
            e.Handled = true;

            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            eventArg.Source = e.Source;
            UIElement parent = ((Control)e.Source).Parent as UIElement;
            parent.RaiseEvent(eventArg);
        }

        public string this[string columnName]
        {
            get 
            {
                string result = string.Empty;
                switch (columnName)
                {
                    case "NumOfLeafs":
                        // The flag is reset first, so a value that was invalid before and is valid
                        // now clears the error.
                        HasErrorNufOfLeafs = false;

                        if (!NumOfLeafs.HasValue)
                        {
                            result = "Введите количество разрезов";
                            HasErrorNufOfLeafs = true;
                        }
                        else if (NumOfLeafs.Value < 1 || NumOfLeafs.Value > MaxNumOfLeafs)
                        {
                            result = String.Format("Значение количества разрезов долно быть не меньше {0} и не больше {1}", 1, MaxNumOfLeafs);
                            HasErrorNufOfLeafs = true;
                        }
                        break;
                    // Any other property name yields an empty string, which means no error.
                    default:
                        break;
                }
                return result;
            }
        }

        public string Error
        {
            // An empty name always falls to the default case, so the object-level error is always
            // an empty string.
            get { return this[string.Empty]; }
        }

        public string ErrorMessageNufOfLeafs
        {
            get
            {
                return this["NumOfLeafs"];
            }
        }

        public bool HasErrorNufOfLeafs { get; set; }
        public bool HasErrors
        {
            get
            {
                return HasErrorNufOfLeafs;
            }
        }

        public SettingsViewModel()
        {
            // The service comes from the ServiceLocator, so the locator must be configured before
            // this view model is constructed.
            this.Settings = ServiceLocator.Current.GetInstance<IConfigurationService>();

            this.MaxNumOfLeafs = Settings.GetConfigurationValue<int>("MaxNumOfLeafs");
            this.DefaultMessageRole = MessageRole.Parse(Settings.GetConfigurationValue<string>("MessageRole"));
            // Assigned through the setter, so change notifications are raised; the int converts
            // implicitly to int?.
            this.NumOfLeafs = Settings.GetConfigurationValue<int>("NumOfLeafsToBuildBranch");
            // AddRange fills the existing list in place, so no property change is raised for it.
            this.AvailableMessageRoles.AddRange(MessageRole.GetValues());
        }
    }
}
