/*
 * Swaps two array elements in place; an out-of-range index throws before anything is written.
 */
namespace AuxiliaryFunctions
{
  public static class ExtensionMethods
  {
    public static void SwapElements<T>(this T[] array, int index1, int index2)
    {
      T temp = array[index1];
      array[index1] = array[index2];
      array[index2] = temp;
    }
  }
}
