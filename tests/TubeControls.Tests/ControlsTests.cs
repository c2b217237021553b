/*
 * Exercises the custom WinForms controls: nqComboBox selecting by key and holding back
 * SelectedIndexChanged between BeginSetup and EndSetup, nqCustomListBox with its own nqVScrollBar
 * that counts in pixels, nqGradientFillLevel sizing its inner bar, and nqNumericTextBox opening a
 * numeric keyboard when clicked. The keyboard runs as a modal dialog driven through Dialogs.Drive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TubeControls.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void ComboSelectedKeyPicksTheLocalizedEntry()
        {
            using (var combo = new nqComboBox())
            {
                // Keys map to display texts, so key "b" selects "Beta" at index 1 and SelectedKey
                // reads back "b".
                combo.Items_AddLocalizedRange(new Dictionary<string, string> { { "a", "Alpha" }, { "b", "Beta" } });
                combo.SelectedKey = "b";
                Assert.Equal(1, combo.SelectedIndex);
                Assert.Equal("Beta", combo.SelectedItem.ToString());
                Assert.Equal("b", combo.SelectedKey);
            }
        }

        [Fact]
        public void ComboRaisesNoSelectionChangeDuringSetup()
        {
            using (var combo = new nqComboBox())
            {
                int changes = 0;
                combo.SelectedIndexChanged += (s, e) => changes++;
                // Plain strings without keys; SelectedKey "y" still finds the item with that text.
                combo.Items.AddRange(new object[] { "x", "y" });
                combo.BeginSetup();
                combo.SelectedKey = "y";
                combo.EndSetup();
                // No event inside the setup bracket, and EndSetup raises none afterwards.
                Assert.Equal(0, changes);
                combo.SelectedKey = "x";
                Assert.Equal(1, changes);
            }
        }

        [Fact]
        public void ListBoxSelectsItemsAndItsScrollBarFollowsTheList()
        {
            using (var form = new Form())
            {
                var list = new nqCustomListBox();
                form.Controls.Add(list);
                form.Show();
                int changes = 0;
                list.SelectedIndexChanged += (s, e) => changes++;
                for (int i = 0; i < 30; i++)
                    list.Items.Add("item" + i);
                list.SelectedIndex = 3;
                Assert.Equal("item3", list.SelectedItem);
                Assert.Equal(1, changes);

                var bar = list.Controls.OfType<nqVScrollBar>().Single();
                // The bar counts in pixels: its maximum is the last item index 29 times the font
                // height, and TopIndex 10 sets its value to 10 rows.
                Assert.Equal(29 * list.Font.Height, bar.Maximum);
                list.TopIndex = 10;
                Assert.Equal(10 * list.Font.Height, bar.Value);
            }
        }

        [Fact]
        public void FillLevelSetsTheBarHeightFromTheBottom()
        {
            // The bar works within a 48 × 100 area of the 50 × 102 control.
            using (var fill = new nqGradientFillLevel { Size = new Size(50, 102) })
            {
                Control bar = fill.Controls[0];
                fill.FillLevel = 0.25;
                // 0.25 of 100 gives height 25, anchored at the bottom, so top 75.
                Assert.Equal(new Rectangle(0, 75, 48, 25), bar.Bounds);
                // 2.0 is held to the full 100.
                fill.FillLevel = 2.0;
                Assert.Equal(new Rectangle(0, 0, 48, 100), bar.Bounds);
            }
        }

        [Fact]
        public void NumericBoxTakesAKeyboardValueAsTheWholeNumberItsCallerParses()
        {
            // Set up as the traversing camera window does; its handler takes the boxed int.
            using (var box = new nqNumericTextBox { FloatingPointFormat = "0.0", MinimumValue = "-100", MaximumValue = "100", ReadOnly = true, Text = "5" })
            {
                object handed = null;
                // The handler casts the value to int and returns it as accepted, recording it on
                // the way.
                box.ValueChanged += (object s, object v, out object accepted) => accepted = handed = (int)v;
                // OnClick is protected, so reflection calls it to open the keyboard as a click
                // would.
                var click = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // Keys are pressed by control name and OK closes the dialog; the asserts expect
                // the result held to MaximumValue 100.
                Dialogs.Drive<nqNumKeyboard, object>(() => click.Invoke(box, new object[] { EventArgs.Empty }),
                    f => Dialogs.Press(f, "butLet4", "butLet2", "butLet0", "butOK"));
                // The handler got the boxed int 100 and the text reads back as 100.
                Assert.Equal(100, handed);
                Assert.Equal(100, int.Parse(box.Text));
            }
        }
    }
}
