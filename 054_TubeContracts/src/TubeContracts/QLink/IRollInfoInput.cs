/*
 * Holds read-only roll identification input as strings, plus an AllowChanges flag.
 */
namespace TubeContracts.QLink
{
    public interface IRollInfoInput
    {
        bool AllowChanges { get; }

        string ArticleID { get; }

        string Barcode { get; }

        string OrderID { get; }

        string RollNumber { get; }
    }
}
