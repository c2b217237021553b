/*
 * Fills a recipe with the defaults for the given key only when minimum width, minimum height and
 * minimum density are all zero, which is taken to mean an unset recipe; a single non-zero value
 * leaves the recipe as it is.
 */
namespace TubeContracts.Configuration
{
    public static class HRDefectInspectionReceipeExtensions
    {
        public static void CheckAndSetDefaultValues(this IHRDefectInspectionRecipe recipe, string recipeKey)
        {
            if (recipe.MinWidth == 0 && recipe.MinHeight == 0 && recipe.MinDensityInPercent == 0)
            {
                recipe.SetRecipeDefaultValues(recipeKey);
            }
        }
    }
}
