/*
 * A date parameter edited as text: UiValue holds the text, Value holds the parsed date, and
 * setting Value rewrites UiValue as yyyy-MM-dd. Validation goes through the string indexer, which
 * also parses UiValue into Value; GetErrors reuses the indexer. When Value differs from OldValue,
 * the new value is recorded, IsChanged is set and Recalc is asked to recalculate.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
namespace XbrlConverter.Model;

public class ParameterDateValue : ObservableObject, INotifyDataErrorInfo, IParameterValue
{
    public string Name { get; set; }

    private string _uiValue;

    public string UiValue
    {
        get => _uiValue;
        set
        {
            _uiValue = value;
            OnPropertyChanged(nameof(UiValue));
        }
    }

    private string errorText = "";

    public DateTime? OldValue { get; set; }

    private bool _isChanged = false;

    public bool IsChanged
    {
        get => _isChanged;
        private set
        {
            _isChanged = value;
        }
    }

    public bool Required { get; set; }

    public IRecalcValues Recalc { get; set; }

    private DateTime? _value;

    public DateTime? Value
    {
        get => _value;
        set
        {
            _value = value;

            if (_value.HasValue)
            {
                var newValue = _value.Value.ToString("yyyy-MM-dd");
                // The text is rewritten only when it differs from the formatted date, so an equal
                // text is not reassigned and raises no extra UiValue notification.
                if (string.IsNullOrEmpty(UiValue) || !newValue.Equals(UiValue))
                    UiValue = _value.Value.ToString("yyyy-MM-dd");
            }
            else if (!string.IsNullOrEmpty(UiValue))
                UiValue = "";

            // Nullable equality is used, so assigning the same date or null again triggers no
            // recalculation; IsChanged is set only here.
            if (!_value.Equals(OldValue))
            {
                OldValue = _value;
                IsChanged = true;
                // Recalc is optional; with none assigned, the change is only recorded.
                Recalc?.RecalcValues(this);
            }

            OnPropertyChanged(nameof(Value));
        }
    }

    public string Error => errorText;


    public bool HasErrors => !string.IsNullOrEmpty(errorText);

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public string this[string columnName]
    {
        get
        {
            // The error is reset on each read, and only the UiValue column is checked; any other
            // name yields empty text.
            errorText = string.Empty;
            if (columnName == "UiValue")
            {
                // An empty value is an error when Required is set or when Name is refPeriodEnd;
                // otherwise empty text clears Value.
                if ((Required || "refPeriodEnd".Equals(Name)) && string.IsNullOrWhiteSpace(UiValue))
                    errorText = "Требуется ввести значение";
                else if (string.IsNullOrWhiteSpace(UiValue))
                    Value = null;
                else
                {
                    // Parsed with DateTime.TryParse in the current culture; on success, Value's
                    // setter normalises the text to yyyy-MM-dd.
                    if (DateTime.TryParse(UiValue, out DateTime result))
                    {
                        Value = result;
                    }
                    else
                        errorText = "Не удалось преобразовать введенное значение в дату " + UiValue;

                }
            }

            return errorText;
        }
    }


    public IEnumerable GetErrors(string propertyName)
    {
        List<string> errorList = new();

        // Runs the indexer, so asking for UiValue errors also updates Value as a side effect.
        var res = this[propertyName];
        if (!string.IsNullOrEmpty(res))
        {
            errorList.Add(res);
        }

        return errorList;
    }
}
