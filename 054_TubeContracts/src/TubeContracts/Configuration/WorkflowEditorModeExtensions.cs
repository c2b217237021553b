/*
 * Maps a workflow editor mode to the title shown in the GUI: Viewer and Editor each get their own
 * name, and any other value falls to the unlicensed viewer name.
 */
namespace TubeContracts.Configuration
{
    public static class WorkflowEditorModeExtensions
    {
        public static string GetGUIName(this WorkflowEditorMode me)
        {
            switch(me)
            {
                case WorkflowEditorMode.Viewer:
                    return "QLink Viewer";
                case WorkflowEditorMode.Editor:
                    return "QLink Editor";
                default:
                    return "Unlicensed QLink Viewer";
            }
        }
    }
}
