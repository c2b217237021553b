/*
 * Workflow editor access levels: unlicensed, viewer or editor.
 */
namespace TubeContracts.Configuration
{
    public enum WorkflowEditorMode
    {
        Unlicensed,
        Viewer,
        Editor
    }
}
