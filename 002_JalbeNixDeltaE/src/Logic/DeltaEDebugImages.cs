using JalbeNix.InspectionFeatureLogic;

namespace JalbeNix.DeltaE.Logic
{
	/// <summary>
	/// Debug image storage under the "DeltaE" name.
	/// </summary>
	public class DeltaEDebugImages : DebugImageStorage
	{
		public DeltaEDebugImages() : base("DeltaE") { }
	}
}
