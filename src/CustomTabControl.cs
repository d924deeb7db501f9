/*
 * Raises a bubbling TabItemSelectionChanged routed event only when this control's own selected tab
 * differs from the last one recorded, filtering out SelectionChanged events that bubble up from
 * child selectors.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIAudioFX {

    public class CustomTabControl : TabControl
    {
        private object _selectedItem;
        /// <summary>
        /// Handlers are kept in the element's routed-event store, so they run as the event bubbles.
        /// </summary>
        public event RoutedEventHandler TabItemSelectionChanged
        {
            add
            {
                AddHandler(TabItemSelectionChangedEvent, value);
            }

            remove
            {
                RemoveHandler(TabItemSelectionChangedEvent, value);
            }
        }

        public CustomTabControl()
        {
            Loaded += CustomTabControl_Loaded;
            SelectionChanged += CustomTabControl_SelectionChanged;
        }

        void RaiseTabItemSelectionChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CustomTabControl.TabItemSelectionChangedEvent);
            RaiseEvent(newEventArgs);
        }

        private void CustomTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // A ComboBox inside a tab also raises SelectionChanged here, but SelectedItem stays
            // the same, so nothing is raised.
            if (this.SelectedItem != _selectedItem)
            {
                RaiseTabItemSelectionChangedEvent();
                _selectedItem = this.SelectedItem;
            }
        }

        private void CustomTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Baseline for the first comparison.
            _selectedItem = this.SelectedItem;
        }

        /// <summary>
        /// Bubble routing lets ancestors handle it.
        /// </summary>
        public static readonly RoutedEvent TabItemSelectionChangedEvent = EventManager.RegisterRoutedEvent("TabItemSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomTabControl));
    }
}
