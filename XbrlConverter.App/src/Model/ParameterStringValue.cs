/*
 * A text parameter in which UiValue and Value share one field. Setting UiValue goes through Value,
 * whose first non-null assignment becomes OldValue, and IsChanged compares the current text with
 * that value. The indexer always returns empty text, so the value never reports a validation
 * error.
 */
using CommunityToolkit.Mvvm.ComponentModel;
namespace XbrlConverter.Model;

public class ParameterStringValue : ObservableObject, IParameterValue
{
    public string Name { get; set; }

    private string _value;

    public string UiValue 
    { 
        get => _value; 
        set 
        { 
            Value = value;
            OnPropertyChanged(nameof(UiValue));
        }
    }

    private string errorText = "";

    public string OldValue { get; set; }

    public bool IsChanged => OldValue != Value;

    public bool Required { get; set; }

    public IRecalcValues Recalc { get; set; }

    public string Value
    {
        get => _value;
        set
        {
            _value = value;
            // OldValue is captured only while it is null. Example: setting a gives OldValue a with
            // IsChanged false; setting b makes IsChanged true; setting a again makes it false.
            if (OldValue == null) 
                OldValue = _value;
            
            OnPropertyChanged(nameof(Value));
        }
    }

    public string Error => errorText;

    public string this[string columnName]
    {
        get
        {
            // Every column validates as error-free.
            errorText = string.Empty;
            return errorText;
        }
    }

}
