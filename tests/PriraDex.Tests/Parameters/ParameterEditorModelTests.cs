/*
 * Checks that ParameterEditorModel's three-state AllInRecipe sums up and sets only rows left
 * visible, ignoring a row whose IsVisible is false.
 */
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Parameters.DataModels;
using Xunit;

namespace PriraDex.Tests.Parameters
{
    /// <summary>
    /// The editor's "all in recipe" box: it sums up, and sets, only the rows the filters show.
    /// </summary>
    public class ParameterEditorModelTests
    {
        [Fact]
        public void AllInRecipeCountsAndSetsOnlyVisibleRows()
        {
            var model = new ParameterEditorModel();
            var shown1 = new Parameter { PrimaryNo = 1, IsInRecipe = true };
            var shown2 = new Parameter { PrimaryNo = 2, IsInRecipe = false };
            var hidden = new Parameter { PrimaryNo = 3, IsInRecipe = false, IsVisible = false };
            model.Parameters.Add(shown1);
            model.Parameters.Add(shown2);
            model.Parameters.Add(hidden);

            // Visible rows 1 and 2 disagree on IsInRecipe, so the summary is null; the hidden row
            // 3 is not counted.
            Assert.Null(model.AllInRecipe);

            model.AllInRecipe = true;
            Assert.True(model.AllInRecipe);
            Assert.True(shown2.IsInRecipe);
            // Setting true reached the visible row 2 but left the hidden row 3 out of the recipe.
            Assert.False(hidden.IsInRecipe);

            model.AllInRecipe = false;
            Assert.False(model.AllInRecipe);
        }
    }
}
