/*
 * Holds a parameter's name, value and instruction text, and setting Value raises PropertyChanged
 * for "Value" so that bindings pick up the change. Browsable(false) keeps the combo flag and combo
 * texts out of the columns that data binding generates.
 */
using System.ComponentModel;

namespace RMV_Utility
{
    class SystemConfig : INotifyPropertyChanged
    {
        private string ParamValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Parameters { get; set; }

        public string Value
        {
            get { return ParamValue; }
            set
            {
                ParamValue = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public string Intruction { get; set; }

        [Browsable(false)]
        public int IsComboType { get; set; }

        [Browsable(false)]
        public string[] ComboxText { get; set; }
    }
}
