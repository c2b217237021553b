/*
 * Lets a test run a modal dialog without a user: Drive hooks Application.Idle, waits for a visible
 * form of type T, then runs act on it while showModal sits in the dialog's message loop. An
 * exception from act is kept, the dialog is closed with Abort, and the exception is rethrown
 * wrapped once showModal returns. Press clicks buttons by control name, PressKeys keyboard keys by
 * their text.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TubeControls.Tests
{
    /// <summary>
    /// Drives a modal keyboard: once the form of type T is shown, act presses its keys.
    /// </summary>
    static class Dialogs
    {
        /// <summary>
        /// Returns showModal's result.
        /// </summary>
        public static R Drive<T, R>(Func<R> showModal, Action<T> act) where T : Form
        {
            Exception error = null;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                // Idle fires before the dialog is visible as well; those calls do nothing.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // Unhooked first so act runs only once, even if it pumps messages.
                Application.Idle -= idle;
                // On failure, Abort closes the modal dialog so showModal returns instead of
                // waiting.
                try { act(form); }
                catch (Exception ex) { error = ex; form.DialogResult = DialogResult.Abort; }
            };
            Application.Idle += idle;
            R result = showModal();
            // Unhooked again in case the form never became visible.
            Application.Idle -= idle;
            if (error != null)
                throw new Exception("while the dialog was shown", error);
            return result;
        }

        public static void Press(Form form, params string[] names)
        {
            // Controls[name] finds only direct children of the form.
            foreach (string name in names)
                ((Button)form.Controls[name]).PerformClick();
        }

        public static void PressKeys(Form form, params string[] texts)
        {
            // First throws if no key has that text.
            foreach (string text in texts)
                form.Controls.OfType<nqKeyButton>().First(b => b.Text == text).PerformClick();
        }
    }
}
