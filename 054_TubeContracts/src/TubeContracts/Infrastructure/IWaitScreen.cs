/*
 * Wait screen contract covering progress text, attention messages and closing.
 */
namespace TubeContracts.Infrastructure
{
    public interface IWaitScreen
    {
        void Close();
        void ReportProgress(string message);
        void ShowAttentionMessage(string message);
    }
}
