using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ImageUI.Common
{
    /// <summary>
    /// The buttons of a panel as a strip that folds to its dominant button: a click on the folded
    /// strip unfolds it, a click on a button of the unfolded strip makes that button dominant.
    /// </summary>
    public class ButtonStrip
    {
        private readonly List<Button> buttons;
        private readonly Dictionary<Button, Point> locations;
        private Button dominant;
        private bool collapsed;

        public ButtonStrip(Panel panel, string dominantButtonName, Form owner)
        {
            Panel = panel;
            buttons = panel.Controls.OfType<Button>().OrderBy(b => b.Left + b.Top).ToList();
            locations = buttons.ToDictionary(b => b, b => b.Location);
            dominant = buttons.FirstOrDefault(b => b.Name == dominantButtonName) ?? buttons.FirstOrDefault();
            buttons.ForEach(b => b.Click += (s, e) => OnButtonClick(b));
        }

        public Panel Panel { get; }

        /// <summary>
        /// Shows only the dominant button, at the place of the first one.
        /// </summary>
        public void Collapse()
        {
            collapsed = true;
            foreach (var button in buttons)
            {
                button.Visible = button == dominant;
                button.Location = button == dominant ? locations[buttons[0]] : locations[button];
            }
        }

        /// <summary>
        /// True for the strip's panel and its buttons.
        /// </summary>
        public bool ItsMe(Control control)
        {
            return control != null && (control == Panel || control.Parent == Panel);
        }

        private void OnButtonClick(Button button)
        {
            dominant = button;
            if (!collapsed)
                return;
            collapsed = false;
            foreach (var b in buttons)
            {
                b.Location = locations[b];
                b.Visible = true;
            }
        }
    }
}
