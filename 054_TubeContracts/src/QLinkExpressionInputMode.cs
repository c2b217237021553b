/// <summary>
/// Lists the input modes for an expression, with None first so that it is the default value.
/// </summary>
public enum QLinkExpressionInputMode
{
    None,
    Text,
    Barcode,
    Parallel
}
