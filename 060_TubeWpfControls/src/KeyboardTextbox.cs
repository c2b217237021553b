/*
 * A TextBox that opens an input keyboard when a mouse button or touch is released on it, chosen by
 * UseKeyboardType. Extended starts the system on-screen keyboard process and keeps focus on the
 * box; None does nothing; Default and any other value call
 * nqTextKeyboard.GetStringFromTextKeyboard with the current text, Hint, AdditionalKeys and, when
 * UpdateTargetImmediately is true, a callback that writes typed text to Text. A non-empty result
 * then replaces Text, and KeyboardClosed is raised with the result, even an empty one.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TubeContracts.Enums;
using TubeControls;
using TubeResources;

namespace TubeWpfControls
{
    /// <summary>
    /// Provides a TextBox that opens an on screen keyboard on touch
    /// </summary>
    /// <seealso cref="System.Windows.Controls.TextBox" />
    public class KeyboardTextbox : TextBox
    {
        /// <summary>
        /// Shared class logger, used only to record a failure to start osk.exe.
        /// </summary>
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Occurs when [keyboard closed].
        /// </summary>
        public event Action<object, KeyboardClosedEventArgs> KeyboardClosed = (d, e) => { };

        /// <summary>
        /// Plain CLR property, so it can't be a binding target; it is passed to the keyboard call
        /// as the hint.
        /// </summary>
        public string Hint { get; set; } = string.Empty;

        public bool UpdateTargetImmediately
        {
            get => (bool)this.GetValue(UpdateTargetImmediatelyProperty);

            set => this.SetValue(UpdateTargetImmediatelyProperty, value);
        }

        /// <summary>
        /// Defaults to true, so text is pushed into Text through the callback while typing.
        /// </summary>
        public static readonly DependencyProperty UpdateTargetImmediatelyProperty =
            DependencyProperty.Register(nameof(UpdateTargetImmediately),
            typeof(bool), typeof(KeyboardTextbox), new PropertyMetadata(true));

        public KeyboardType UseKeyboardType
        {
            get => (KeyboardType)this.GetValue(UseKeyboardTypeProperty);

            set => this.SetValue(UseKeyboardTypeProperty, value);
        }

        public static readonly DependencyProperty UseKeyboardTypeProperty =
            DependencyProperty.Register(nameof(UseKeyboardType),
            typeof(KeyboardType), typeof(KeyboardTextbox), 
            new PropertyMetadata(KeyboardType.Default));

        public AdditionalKeys AdditionalKeys
        {
            get => (AdditionalKeys)this.GetValue(AdditionalKeysProperty);

            set => this.SetValue(AdditionalKeysProperty, value);
        }

        public static readonly DependencyProperty AdditionalKeysProperty =
            DependencyProperty.Register(nameof(AdditionalKeys),
            typeof(AdditionalKeys), typeof(KeyboardTextbox),
            new PropertyMetadata(AdditionalKeys.None));

        public enum KeyboardType
        {
            Default,
            Extended,
            None
        }

        /// <summary>
        /// Opens the keyboard before the base handler runs, marks the event handled so it doesn't
        /// bubble further, then raises the owning window.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            this.ShowKeyboard();

            base.OnMouseUp(e);

            e.Handled = true;

            this.BringToFront();
        }

        /// <summary>
        /// Brings to front.
        /// </summary>
        private void BringToFront()
        {
            var window = Window.GetWindow(this);

            if (window != null)
            {
                window.Activate();

                // Toggling Topmost on and off brings the window above others in z-order without
                // leaving it pinned on top.
                window.Topmost = true;
                window.Topmost = false;
                window.Focus();
            }
        }

        /// <summary>
        /// Unlike the mouse path, the base handler runs first and the window is not brought to
        /// front.
        /// </summary>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);

            this.ShowKeyboard();

            e.Handled = true;
        }

        /// <summary>
        /// Shows the on screen keyboard.
        /// </summary>
        private void ShowKeyboard()
        {
            switch (this.UseKeyboardType)
            {
                case KeyboardType.Extended:
                    try
                    {
                        Process.Start("osk.exe");

                        this.Focus();
                    }
                    catch (Exception ex)
                    {
                        // m_AlreadyShown limits the error dialog to the first failure per text
                        // box; later failures are only logged.
                        if (!m_AlreadyShown)
                        {
                            var message = new Utilities.InteractionWindow(
                                                              String.Format(UserMessages.PROCESS_FAILED_TO_START, "Touch Keyboard (osk.exe)"),
                              TubeContracts.Enums.InteractionWindowStatus.Error);

                            message.Focus();
                            message.ShowDialog();
                            m_AlreadyShown = true;
                        }

                        log.Warn(ex, "Could not start osk.exe");
                    }
                    return;    
                case KeyboardType.Default:
                default:
                    // Read through TextProperty and handed to the keyboard call together with the
                    // hint and keys.
                    var text = this.GetValue(TextBox.TextProperty) as string;
                    var onTyping = UpdateTargetImmediately ? new Action<string>(this.OnKeyboardTextChanged) : null;
                    var keys = AdditionalKeys;

                    var closedText = nqTextKeyboard.GetStringFromTextKeyboard(text, Hint, onTyping, keys);

                    // A null or empty result leaves Text unchanged, so an empty result never
                    // clears the box.
                    if (!String.IsNullOrEmpty(closedText))
                    {
                        this.SetValue(TextBox.TextProperty, closedText);
                    }

                    this.KeyboardClosed(this, new KeyboardClosedEventArgs { Text = closedText });
                    return;

                case KeyboardType.None:
                    return;
            }
        }

        private void OnKeyboardTextChanged(string newText)
        {
            this.Text = newText;
        }

        /// <summary>
        /// Per-instance flag, set once the first error dialog has been shown.
        /// </summary>
        private bool m_AlreadyShown = false;
    }
}
