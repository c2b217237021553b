/*
 * Checks that Assign makes one observable collection hold exactly the items of another, in order
 * and with repeats, both when growing from two items to three and when shrinking back.
 */
using System.Collections.ObjectModel;
using AuxiliaryFunctions.Extensions;
using Xunit;

namespace AuxiliaryFunctionsTests
{
    public class CollectionTests
    {
        [Fact]
        public void AssignTakesOverRepeatedItemsInOrder()
        {
            var me = new ObservableCollection<string> { "x", "y" };
            me.Assign(new ObservableCollection<string> { "y", "x", "y" });
            Assert.Equal(new[] { "y", "x", "y" }, me);

            me.Assign(new ObservableCollection<string> { "x", "y" });
            Assert.Equal(new[] { "x", "y" }, me);
        }
    }
}
