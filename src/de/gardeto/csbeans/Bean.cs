/*
 * Raises PropertyChange events only when a property's value has really changed. The methods are
 * overloads for objects, prebuilt event args, arrays and each built-in primitive type. The
 * primitive overloads compare with == first, then box both values and hand them to the object
 * overload. The object and args overloads suppress the event only when both values are non-null
 * and Equals. A null on either side therefore always raises the event.
 */
using System;

namespace de.gardeto.csbeans {

    /// <summary>
    /// Simple base class for bean style classes
    /// Allows FirePropertyChange and handling of corresponding events.
    /// </summary>
    public class Bean {
        public static readonly String SVN_ID = "$Id: Bean.cs 1007 2020-02-18 13:32:15Z gardeto $";

        /// <summary>
        /// Null while nobody has subscribed, which is why every fire method checks it before
        /// invoking.
        /// </summary>
        public event PropertyChangeEventHandler PropertyChange;

        protected void firePropertyChange(String propertyName, Object oldValue, Object newValue) {
            // Equals is only called when both sides are non-null. So null to null still raises an
            // event, and so does a change from or to null.
            if (oldValue != null && newValue != null && oldValue.Equals(newValue))
                return;  // definitely no change
            if (PropertyChange != null) {
                // The constructor receives newValue before oldValue, in that order.
                PropertyChangeEventArgs e =
                    new PropertyChangeEventArgs(propertyName, newValue, oldValue);
                PropertyChange(this, e);
            }
        } // FirePropertyChange(string, object, object)

        /// <summary>
        /// Passes the caller's args object through unchanged once the same equality test as the
        /// object overload lets it through. A null args throws NullReferenceException on the next
        /// line.
        /// </summary>
        protected void firePropertyChange(PropertyChangeEventArgs args) {
            Object oldValue = args.OldValue;
            Object newValue = args.NewValue;
            if (oldValue != null && newValue != null && oldValue.Equals(newValue))
                return;  // definitely no change
            if (PropertyChange != null) {
                PropertyChange(this, args);
            }
        } // FirePropertyChange(args)

        /// <summary>
        /// Arrays of the same length whose elements are all Equal raise no event. A different
        /// length or a null array always raises one. Null elements equal only null elements.
        /// </summary>
        protected void firePropertyChange(String propertyName, Array oldValue, Array newValue) {
            if (oldValue != null && newValue != null && oldValue.Length == newValue.Length) {
                bool equal = true;
                for (int i = 0; i < oldValue.Length; i++) {
                    // Static Object.Equals treats two null elements as equal and does not throw on
                    // null. GetValue boxes value-type elements, so int elements compare by value:
                    // {1,2} against {1,2} raises nothing, while {1,2} against {1,3} raises the
                    // event.
                    if (!Object.Equals(oldValue.GetValue(i), newValue.GetValue(i))) {
                        equal = false;
                        break;
                    }
                }
                if (equal) return; // definitely no change
            }
            if (PropertyChange != null) {
                PropertyChangeEventArgs e =
                    new PropertyChangeEventArgs(propertyName, newValue, oldValue);
                PropertyChange(this, e);
            }
        } // firePropertyChange(string, Array, Array)

        /// <summary>
        /// Every primitive overload below returns early on == and otherwise reuses the object
        /// overload. The boxed Equals there is reached only when the values differ by ==.
        /// </summary>
        protected void firePropertyChange(String propertyName, bool oldValue, bool newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, char oldValue, char newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, sbyte oldValue, sbyte newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, short oldValue, short newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, int oldValue, int newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, long oldValue, long newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, byte oldValue, byte newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, ushort oldValue, ushort newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, uint oldValue, uint newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, ulong oldValue, ulong newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, float oldValue, float newValue) {
            // 0.0f == -0.0f is true, so a change between them raises nothing.
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        /// <summary>
        /// NaN to NaN fails ==, but boxed Double.Equals treats NaN as equal to NaN, so the object
        /// overload still suppresses the event.
        /// </summary>
        protected void firePropertyChange(String propertyName, double oldValue, double newValue) {
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
        protected void firePropertyChange(String propertyName, decimal oldValue, decimal newValue) {
            // 1.0m == 1.00m is true, so a change in scale alone raises no event even though the
            // two values print differently.
            if (oldValue == newValue) return;
            firePropertyChange(propertyName, (Object)oldValue, (Object)newValue);
        }
    } // class Bean

} // namespace de.gardeto.csbeans
