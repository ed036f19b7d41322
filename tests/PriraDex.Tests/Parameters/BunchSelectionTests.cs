using System.Collections.Generic;
using System.Collections.ObjectModel;
using IXDELIA.PriraDex.Parameters.ViewModels;
using Xunit;

namespace PriraDex.Tests.Parameters
{
    /// <summary>
    /// The slave tree of the bunch page, as BunchParameterViewModel builds it from the bus: a group
    /// per drive model, a leaf per slave index. (The page and the SelectRange popup derive from WPF
    /// bases, so their own view models do not load under Mono.)
    /// </summary>
    public class BunchSelectionTests
    {
        private static TreeViewModel Group(params int[] indexes)
        {
            var group = new TreeViewModel { IsGroup = true, Name = "FD 536S_F", Children = new ObservableCollection<TreeViewModel>() };
            foreach (var index in indexes)
            {
                group.Children.Add(new TreeViewModel { Index = index, Name = $"Slave{index}", Parent = group });
            }
            return group;
        }

        [Fact]
        public void ChoosingAGroupChoosesItsSlavesAndAGroupIsChosenOnlyWhileAllItsSlavesAre()
        {
            var group = Group(3, 4, 5);
            var raised = new List<TreeViewModel>();
            group.ChooseEvent += raised.Add;
            foreach (var slave in group.Children) slave.ChooseEvent += raised.Add;

            group.Choose = true;
            Assert.All(group.Children, c => Assert.True(c.Choose));
            // Only the node chosen directly reports it (the page loads that model's parameters).
            Assert.Equal(new[] { group }, raised);

            group.Children[1].Choose = false;
            Assert.False(group.Choose);
            group.Children[1].Choose = true;
            Assert.True(group.Choose);
            Assert.Equal(new[] { group, group.Children[1] }, raised);
        }

        [Fact]
        public void RangeOfAGroupIsTheHighestAndLowestSlaveIndex()
        {
            Assert.Equal(System.Tuple.Create(9, 2), Group(5, 9, 2).GetMaxMinIndex());
            Assert.Equal(System.Tuple.Create(0, 0), Group().GetMaxMinIndex());
        }
    }
}
