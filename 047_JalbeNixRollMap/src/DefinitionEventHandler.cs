/*
 * Void callback with one DefinitionEventArgs parameter and no sender argument.
 */
namespace JalbeNix.RollMap
{
    public delegate void DefinitionEventHandler(DefinitionEventArgs e);
}
