/*
 * Three-state sync indicator value: red, gray or green.
 */
namespace TubeScan {
    internal enum SyncLed {
        Red,
        Gray,
        Green
    }
}
