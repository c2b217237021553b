/*
 * Checks that the refresh button of the test-run tab lists the counters of the registered factory
 * service in lvTestRun, one row per counter, each looked up by counter name with Row. The counters
 * are set through the service's indexer, in one test after and in the other before the main form
 * is shown.
 */
using System.Linq;
using System.Windows.Forms;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using Xunit;

namespace TS_Factory_Settings.Tests
{
    public class TestRunTests
    {
        /// <summary>
        /// Returns the second column of the row whose first column is name; First throws if there
        /// is no such row.
        /// </summary>
        private static string Row(ListView lv, string name)
        {
            return lv.Items.Cast<ListViewItem>().First(i => i.Text == name).SubItems[1].Text;
        }

        [Fact]
        public void RefreshListsTheFactoryCountersOfTheRun()
        {
            Ui.Run(dir =>
            {
                var factory = (IFactoryService)ServiceExtensions.Services[ServiceType.Factory];
                var form = Ui.ShowMainForm();
                factory[FactoryData.Speed] = 125;
                factory[FactoryData.SpeedDrops] = 3;
                factory[FactoryData.MachineStops] = 2;
                // Refresh's question, if any, is answered Yes, and the texts of the boxes shown
                // are kept.
                var shown = Ui.Answering(DialogResult.Yes, () => Ui.Click(form, "btnRefresh"));
                System.Console.WriteLine("MSG: " + string.Join("|", shown));
                var lv = Ui.Find<ListView>(form, "lvTestRun");
                Assert.Equal("3", Row(lv, "SpeedDrops"));
                Assert.Equal("2", Row(lv, "MachineStops"));
                var speed = lv.Items.Cast<ListViewItem>().First(i => i.Text == "Speed");
                // The Speed row's third column is expected to show one tenth of the counter: 125
                // gives 12.5.
                Assert.Equal("12.5", speed.SubItems[2].Text);
            });
        }

        [Fact]
        public void DefectiveAndNotInspectedRepeatsShowTheirOwnCounters()
        {
            Ui.Run(dir =>
            {
                var factory = (IFactoryService)ServiceExtensions.Services[ServiceType.Factory];
                // Set before the form is shown; the refresh must still pick them up.
                factory[FactoryData.RepeatCount] = 100;
                factory[FactoryData.DefectiveRepeatCount] = 7;
                factory[FactoryData.NotInspectedRepeatCount] = 4;
                var form = Ui.ShowMainForm();
                Ui.Answering(DialogResult.Yes, () => Ui.Click(form, "btnRefresh"));
                var lv = Ui.Find<ListView>(form, "lvTestRun");

                Assert.Equal("100", Row(lv, "RepeatCount"));
                Assert.Equal("7", Row(lv, "DefectiveRepeatCount"));
                Assert.Equal("4", Row(lv, "NotInspectedRepeatCount"));
            });
        }
    }
}
