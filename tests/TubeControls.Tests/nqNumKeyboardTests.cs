/*
 * Drives the numeric keyboard dialog through its static entry points and checks the nullable
 * number each call returns. Each test hands Drive the call that opens the dialog and an action
 * that presses named buttons on the shown form, ending with OK or Escape.
 */
using System;
using Xunit;
using static TubeControls.Tests.Dialogs;

namespace TubeControls.Tests
{
    public class nqNumKeyboardTests
    {
        [Fact]
        public void DigitKeysReplaceTheStartValueAndGiveTheInteger()
        {
            // The start value "7" is replaced, not extended: the first digit press discards it, so
            // 4 then 2 give 42 and not 742.
            int? value = Drive<nqNumKeyboard, int?>(() => nqNumKeyboard.GetIntFromNumericalKeyboard("7"),
                f => Press(f, "butLet4", "butLet2", "butOK"));
            Assert.Equal(42, value);
        }

        [Fact]
        public void UpDownStepTakesTheValueTheHandlerAccepts()
        {
            // The caller's handler keeps the value within -100..100.
            ValueEventHandler clamp = (object sender, object v, out object accepted) => accepted = Math.Max(-100, Math.Min(100, (int)v));
            // Starting at 99, two up steps would pass 100, and the handler's clamp keeps the
            // accepted value at 100.
            int? value = Drive<nqNumKeyboard, int?>(() => nqNumKeyboard.GetIntFromNumericalKeyboard("99", true, clamp),
                f => Press(f, "butUp", "butUp", "butOK"));
            Assert.Equal(100, value);
        }

        [Fact]
        public void DecimalInputGivesNoInteger()
        {
            // The typed "1.5" is not an integer, so the integer keyboard gives null instead of a
            // rounded value.
            int? value = Drive<nqNumKeyboard, int?>(() => nqNumKeyboard.GetIntFromNumericalKeyboard(""),
                f => Press(f, "butLet1", "butDecPoint", "butLet5", "butOK"));
            Assert.Null(value);
        }

        [Fact]
        public void FloatingPointTakesOnePointAndTheMinusSign()
        {
            double? value = Drive<nqNumKeyboard, double?>(() => nqNumKeyboard.GetDoubleFromNumericalKeyboard(""),
                f => Press(f, "butLet1", "butDecPoint", "butLet5", "butDecPoint", "butLet2", "butLet9", "butLetDel", "butMinus", "butOK"));
            Assert.Equal(-1.52, value);
        }

        [Fact]
        public void CancelGivesNoValue()
        {
            // Escape discards both the start value "3" and the typed 1, so no value comes back.
            double? value = Drive<nqNumKeyboard, double?>(() => nqNumKeyboard.GetDoubleFromNumericalKeyboard("3"),
                f => Press(f, "butLet1", "butESC"));
            Assert.Null(value);
        }
    }
}
