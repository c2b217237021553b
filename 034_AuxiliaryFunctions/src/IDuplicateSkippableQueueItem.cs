/*
 * Declares a queue item that executes and is compared with a following item.
 */
namespace AuxiliaryFunctions {
    public interface IDuplicateSkippableQueueItem {
        bool CanGotoNext(IDuplicateSkippableQueueItem next);
        void Execute();
    }
}
