namespace IxteTo.ActiveObject
{
	/// <summary>
	/// Work item of an active object.
	/// </summary>
	public delegate void TVoidFunc();
}
