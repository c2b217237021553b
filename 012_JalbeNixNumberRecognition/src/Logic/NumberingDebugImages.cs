/*
 * Debug image storage for number recognition, which hands the fixed name "NumberRecognition" to
 * the base storage.
 */
namespace JalbeNix.NumberRecognition.Logic {
   using JalbeNix.InspectionFeatureLogic;
   using System.Diagnostics.CodeAnalysis;

   [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
   internal class NumberingDebugImages : DebugImageStorage {
      public NumberingDebugImages() : base("NumberRecognition") {}
   }
}
