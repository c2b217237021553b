using System;
using System.Linq;
using System.Windows.Forms;
using TubeControls;

// Opens the numeric keyboard with "12.5", reports that it is shown, then presses OK so the
// program ends by itself: xvfb-run -a mono NumKeyboardExample.exe
static class Program
{
    [STAThread]
    static void Main()
    {
        Application.Idle += OnIdle;
        double? value = nqNumKeyboard.GetDoubleFromNumericalKeyboard("12.5");
        Console.WriteLine("nqNumKeyboard closed with OK, value " + value);
    }

    static void OnIdle(object sender, EventArgs e)
    {
        nqNumKeyboard frm = Application.OpenForms.OfType<nqNumKeyboard>().FirstOrDefault(f => f.Visible);
        if (frm == null)
            return;
        Application.Idle -= OnIdle;
        Button[] keys = frm.Controls.OfType<Button>().Where(b => !(b is nqKeyButtonSmall)).ToArray();
        Console.WriteLine("nqNumKeyboard opened: {0}x{1}, {2} keys, {3} without image",
            frm.ClientSize.Width, frm.ClientSize.Height, keys.Length, keys.Count(b => b.Image == null));
        ((Button)frm.Controls["butOK"]).PerformClick();
    }
}
