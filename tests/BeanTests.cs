/*
 * Checks with xUnit that Bean raises PropertyChange only for a real change, comparing arrays
 * element by element. It also checks that FormHelp.getControlAtPoint finds the innermost control
 * under a screen point. TestBean records each event so that the tests can count the events and
 * read their values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using de.gardeto.csbeans;
using de.gardeto.win;
using Xunit;

namespace net.sf.loconetovertcp.tests {
    public class BeanTests {
        private class TestBean : Bean {
            public readonly List<PropertyChangeEventArgs> Events = new List<PropertyChangeEventArgs>();

            public TestBean() {
                PropertyChange += (s, e) => Events.Add(e);
            }

            /// <summary>
            /// The three overloads pick firePropertyChange by the static argument types object,
            /// Array or double.
            /// </summary>
            public void Fire(string name, object oldValue, object newValue) {
                firePropertyChange(name, oldValue, newValue);
            }

            public void Fire(string name, Array oldValue, Array newValue) {
                firePropertyChange(name, oldValue, newValue);
            }

            public void Fire(string name, double oldValue, double newValue) {
                firePropertyChange(name, oldValue, newValue);
            }
        }

        [Fact]
        public void OnlyChangesRaiseEventsWithNewAndOldValue() {
            TestBean bean = new TestBean();
            bean.Fire("p", "a", "a");
            bean.Fire("p", double.NaN, double.NaN);
            Assert.Empty(bean.Events);

            bean.Fire("p", "old", "new");
            // Two nulls are expected to raise an event, so together with "old" to "new" there are
            // two events.
            bean.Fire("p", null, null);
            Assert.Equal(2, bean.Events.Count);
            // firePropertyChange takes the old value first, while the event arguments' constructor
            // takes the new one first; these checks catch a swap.
            Assert.Equal("p", bean.Events[0].PropertyName);
            Assert.Equal("new", bean.Events[0].NewValue);
            Assert.Equal("old", bean.Events[0].OldValue);
        }

        [Fact]
        public void ArraysAreComparedElementByElement() {
            TestBean bean = new TestBean();
            bean.Fire("a", new[] { 1, 2 }, new[] { 1, 2 });
            Assert.Empty(bean.Events);
            bean.Fire("a", new[] { 1, 2 }, new[] { 1, 3 });
            bean.Fire("a", new[] { 1, 2 }, new[] { 1, 2, 3 });
            // Of these five calls, only the one with two arrays each holding a single null raises
            // nothing, which gives four events.
            bean.Fire("a", null, new[] { 1 });
            bean.Fire("a", new object[] { null }, new object[] { null });
            bean.Fire("a", new object[] { null }, new object[] { 1 });
            Assert.Equal(4, bean.Events.Count);
            Assert.Equal(new[] { 1, 3 }, bean.Events[0].NewValue);
        }

        [Fact]
        public void ControlAtPointIsTheInnermostOneUnderIt() {
            using (Form form = new Form())
            using (Panel panel = new Panel())
            using (Button button = new Button()) {
                panel.SetBounds(10, 10, 150, 100);
                button.SetBounds(10, 10, 50, 30);
                panel.Controls.Add(button);
                form.Controls.Add(panel);
                form.Show();
                // In panel coordinates the button covers 10 to 60 across and 10 to 40 down, so
                // panel point (100, 80) misses it. Form point 200 lies right of the panel, which
                // ends at 160.
                Assert.Same(button, FormHelp.getControlAtPoint(form, button.PointToScreen(new Point(5, 5))));
                Assert.Same(panel, FormHelp.getControlAtPoint(form, panel.PointToScreen(new Point(100, 80))));
                Assert.Same(form, FormHelp.getControlAtPoint(form, form.PointToScreen(new Point(200, 5))));
                Assert.Null(FormHelp.getControlAtPoint(form, form.PointToScreen(new Point(-5, -5))));
            }
        }
    } // class BeanTests
} // namespace
