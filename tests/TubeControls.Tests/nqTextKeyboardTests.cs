/*
 * Drives the text keyboard dialog through GetStringFromTextKeyboard and checks the string it
 * returns along with the change callback it is given. PressKeys types through the letter keys;
 * Press clicks buttons by their control names.
 */
using System.Windows.Forms;
using Xunit;
using static TubeControls.Tests.Dialogs;

namespace TubeControls.Tests
{
    public class nqTextKeyboardTests
    {
        [Fact]
        public void KeysTypeTextAndReportEachChange()
        {
            string seen = null;
            // The callback runs on each change, so seen holds the latest text: A, B and 1 are
            // typed, delete removes the 1, then C gives "ABC".
            string text = Drive<nqTextKeyboard, string>(() => nqTextKeyboard.GetStringFromTextKeyboard(null, "Code", t => seen = t),
                f =>
                {
                    PressKeys(f, "A", "B", "1");
                    Press(f, "butLetDel");
                    PressKeys(f, "C");
                    Press(f, "butOK");
                });
            Assert.Equal("ABC", text);
            Assert.Equal("ABC", seen);
        }

        [Fact]
        public void OnlyTheChosenAdditionalKeysAreShown()
        {
            bool percentShown = true;
            // Only the Colon and Backslash flags are passed, so other additional keys such as the
            // percent key stay hidden.
            string text = Drive<nqTextKeyboard, string>(
                () => nqTextKeyboard.GetStringFromTextKeyboard(null, null, null, AdditionalKeys.Colon | AdditionalKeys.Backslash),
                f =>
                {
                    percentShown = f.Controls["nqKeyButtonPercent"].Visible;
                    Press(f, "nqKeyButtonColon", "nqKeyButtonBackslash", "butOK");
                });
            Assert.False(percentShown);
            // The C# literal "\\" is one backslash, so the typed text is a colon followed by a
            // backslash.
            Assert.Equal(":\\", text);
        }

        [Fact]
        public void EscapeRestoresTheInitialTextAndGivesNull()
        {
            string seen = null;
            string text = Drive<nqTextKeyboard, string>(() => nqTextKeyboard.GetStringFromTextKeyboard("init", null, t => seen = t),
                f =>
                {
                    PressKeys(f, "X");
                    Press(f, "butESC");
                });
            Assert.Null(text);
            // Escape passes the initial text to the callback once more, so a live display goes
            // back to "init" while the result is null.
            Assert.Equal("init", seen);
        }
    }
}
