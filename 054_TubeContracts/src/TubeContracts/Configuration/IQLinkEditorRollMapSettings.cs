namespace TubeContracts.Configuration
{
  /// <summary>
  /// Roll map settings as the Q-Link editor edits them; a roll map control whose data context is
  /// one of these leaves its bindings to it.
  /// </summary>
  public interface IQLinkEditorRollMapSettings
  {
  }
}
