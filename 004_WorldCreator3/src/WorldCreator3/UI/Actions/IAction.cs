namespace WorldCreator3.UI.Actions
{
	/// <summary>
	/// One undoable step kept by the ActionManager.
	/// </summary>
	public interface IAction
	{
		string Name { get; set; }
		void Do();
		void Undo();
		void Destroy();
	}

	/// <summary>
	/// Names of the list actions recorded for undo.
	/// </summary>
	public static class ActionType
	{
		public const string Add = nameof(Add);
		public const string Remove = nameof(Remove);
		public const string Move = nameof(Move);
		public const string Duplicate = nameof(Duplicate);
		public const string Paste = nameof(Paste);
		public const string Select = nameof(Select);
	}
}
