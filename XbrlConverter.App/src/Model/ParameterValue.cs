using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Bound through IDataErrorInfo: validating UiValue also parses it into Value, so reading the
    /// indexer has a side effect.
    /// </summary>
    public class ParameterValue : ObservableObject, IDataErrorInfo
    {
        public string Name { get; set; }

        private string _uiValue;
        public string UiValue
        {
            get { return _uiValue; }
            set
            {
                _uiValue = value;
                OnPropertyChanged("UiValue");
            }
        }

        public bool IsChanged => OldValue != Value;

        private DateTime _value;
        public DateTime Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // Fills the text only when empty, so a date loaded from code shows as "2024-03-05"
                // without overwriting what the user typed.
                if (string.IsNullOrEmpty(UiValue)) UiValue = _value.ToString("yyyy-MM-dd");
                // DateTime.MinValue marks "never set", so only the first assigned date becomes
                // OldValue and IsChanged compares against it.
                if (OldValue == DateTime.MinValue) OldValue = _value;
                OnPropertyChanged("Value");
            }
        }

        public DateTime OldValue { get; set; } = DateTime.MinValue;

        private string errorText = "";
        public string Error => errorText;

        public string this[string columnName]
        {
            get
            {
                // Cleared on every call, so Error reflects only the latest column checked.
                errorText = string.Empty;

                if (columnName == "UiValue")
                {
                    if (string.IsNullOrWhiteSpace(UiValue)) errorText = "Требуется ввести значение";
                    else
                    {
                        if (DateTime.TryParse(UiValue, out DateTime d))
                            Value = d;
                        else errorText = "Не удалось преобразовать введенное значение в дату " + UiValue;
                    }
                }
                return errorText;
            }
        }
    }
}
