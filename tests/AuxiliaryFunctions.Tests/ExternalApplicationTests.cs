/*
 * Checks that ExternalApplication raises OnShowKeyboard each time the tool is shown and
 * OnHideKeyboard when it is minimized, in the order of the calls.
 */
using System;
using System.Collections.Generic;
using AuxiliaryFunctions;
using Xunit;

namespace AuxiliaryFunctionsTests
{
    public class ExternalApplicationTests
    {
        [Fact]
        public void TheToolRaisesTheKeyboardEventsWhenShownAndMinimized()
        {
            // A harmless program standing for the rewinder tool; it ends by itself.
            var tool = new ExternalApplication("sleep", "20", false);
            var events = new List<string>();
            tool.OnShowKeyboard += window => events.Add("show");
            tool.OnHideKeyboard += window => events.Add("hide");

            tool.Show();
            tool.Minimize();
            tool.Show();

            // The second Show fires "show" again, so repeated showing is not swallowed after a
            // minimize.
            Assert.Equal(new[] { "show", "hide", "show" }, events);
        }
    }
}
