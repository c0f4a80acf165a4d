/*
 * A log row for CSV loading, exposed as an Excel tab whose attributes give each column a header
 * text and a number. Every setter raises PropertyChanged with its property's name so bound views
 * refresh.
 */
using System.ComponentModel;
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    [ExcelTab("Журнал загрузки")]
    public class LogLoadCsvRecord : INotifyPropertyChanged
    {
        private string _numberString;
        [ExcelColumn("Номер строки", 100)]
        public string NumberString
        {
            get
            {
                return (_numberString);
            }
            set
            {
                // The event is raised on every set, even when the value is unchanged.
                _numberString = value;
                // This string must match the property name exactly, or listeners will not match
                // the change to the property.
                OnPropertyChanged("NumberString");
            }
        }
        private string _values_Context_Unit;
        [ExcelColumn("Values/Context/Unit", 150)]
        public string Values_Context_Unit
        {
            get
            {
                return (_values_Context_Unit);
            }
            set
            {
                _values_Context_Unit = value;
                OnPropertyChanged("Values_Context_Unit");
            }
        }
        private string _comment;
        [ExcelColumn("Сообщение", 500)]
        public string Comment
        {
            get
            {
                return (_comment);
            }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
