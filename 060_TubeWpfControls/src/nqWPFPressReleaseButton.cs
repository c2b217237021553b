// File: TubeWpfControls\nqWPFPressReleaseButton.cs
namespace TubeWpfControls
{
    using System.Windows;
    using System.Windows.Controls;

    //
    // Summary:
    //     Provides a push button control that remains in a pressed or released state.
    public class nqWPFPressReleaseButton : Button
    {
        /// <summary>
        /// Adds bindable pressed state to a plain Button; nothing here changes it on click, so
        /// callers set IsChecked or PressReleaseState.
        /// </summary>
        public nqWPFPressReleaseButton()
        {
        }

        /// <summary>
        /// Gets or sets if the button state is pressed
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Independent of PressReleaseState; setting one does not update the other.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(nqWPFPressReleaseButton), new PropertyMetadata(false));

        public State PressReleaseState
        {
            get { return (State)GetValue(PressReleaseStateProperty); }
            set { SetValue(PressReleaseStateProperty, value); }
        }

        /// <summary>
        /// Starts Released; the state is only changed by whoever sets this property.
        /// </summary>
        public static readonly DependencyProperty PressReleaseStateProperty =
            DependencyProperty.Register("PressReleaseState", typeof(State), typeof(nqWPFPressReleaseButton), new PropertyMetadata(State.Released));

        public enum State
        {
            Released, Pressed
        }
    }
}
