/*
 * Splits HR defect inspection into recipe values (minimum sizes, splash lengths, density), and
 * filter loop and neighbourhood settings that also carry erosion and dilation settings.
 */
using TubeContracts.Configuration.Inspection;
using TubeContracts.Inspection;

namespace TubeContracts.Configuration
{
  public interface IHRDefectInspectionRecipe
  {
    int MinWidth { get; set; }

    int MinHeight { get; set; }

    int SplashLength { get; set; }

    int SplashLengthX { get; set; }

    int MinDensityInPercent { get; set; }

    /// <summary>
    /// Resets the recipe values to defaults chosen by the given recipe key.
    /// </summary>
    void SetRecipeDefaultValues(string recipeKey);
  }

  public interface IHRDefectInspectionSetting : IHRDefectInspectionRecipe, IErosionDilationSettings
  {
    bool CoupledFiltering { get; set; }

    int OpenLoops { get; set; }

    int OpenNeighbourhood { get; set; }

    int SnowLoops { get; set; }

    int SnowNeighbourhood { get; set; }
  }
}
