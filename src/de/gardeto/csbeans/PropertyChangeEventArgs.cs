using System;

namespace de.gardeto.csbeans {

    /// <summary>
    /// Arguments of a PropertyChange event: the name of the property with its new and old value.
    /// </summary>
    public class PropertyChangeEventArgs : EventArgs {
        private readonly String propertyName;
        private readonly Object newValue;
        private readonly Object oldValue;

        /// <summary>
        /// The new value comes before the old one.
        /// </summary>
        public PropertyChangeEventArgs(String propertyName, Object newValue, Object oldValue) {
            this.propertyName = propertyName;
            this.newValue = newValue;
            this.oldValue = oldValue;
        }

        public String PropertyName { get { return propertyName; } }
        public Object NewValue { get { return newValue; } }
        public Object OldValue { get { return oldValue; } }
    } // class PropertyChangeEventArgs

    public delegate void PropertyChangeEventHandler(Object source, PropertyChangeEventArgs e);

} // namespace de.gardeto.csbeans
