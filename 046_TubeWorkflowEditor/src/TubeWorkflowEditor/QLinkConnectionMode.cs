namespace TubeWorkflowEditor
{
	/// <summary>
	/// Online: the editor started beside a running TubeScan with a local press queue and follows
	/// its live roll; Offline: it works on stored rolls only.
	/// </summary>
	public enum QLinkConnectionMode
	{
		Online,
		Offline
	}
}
