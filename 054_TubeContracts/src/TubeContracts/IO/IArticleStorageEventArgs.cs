/*
 * Event data exposing only the article identifier as a string.
 */
namespace TubeContracts.IO
{
    public interface IArticleStorageEventArgs
    {
        string ArticleID { get; }
    }
}
