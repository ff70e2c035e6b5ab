using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Nexo_Import_Kontrahentow_XLS
{
    public class SchematRow : INotifyPropertyChanged
    {
        private string _WybranePole;
        private List<string> _ListaPolTw;

        public string WybranePole
        {
            get { return _WybranePole; }
            set
            {
                if (_WybranePole != value)
                {
                    _WybranePole = value;
                    FirePropertyChanged("WybranePole");
                }
            }
        }
        public List<string> ListaPolTw
        {
            get { return _ListaPolTw; }
            // Raised only when a different list instance is assigned; changing items inside the
            // same list raises nothing.
            set { if (_ListaPolTw != value) { _ListaPolTw = value; FirePropertyChanged("ListaPolTw"); } }
        }
        /// <summary>
        /// Raises a PropertyChanged event passing the name of the property. 
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed</param>
        private void FirePropertyChanged(string propertyName)
        {
            // The null check skips raising when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Event raised when a property on this task has been changed. 
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
