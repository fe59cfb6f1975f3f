/*
 * Keeps an undo/redo history of actions in two buffers: undoActions holds what can be undone and
 * doActions holds what can be redone. Do runs an action and records it, Add records one whose
 * effect is already in place, and both first empty the redo buffer. Undo and Redo move the newest
 * entry between the two buffers. While a group is open, new entries go into that group, and
 * CloseGroup records the whole group as one entry. Any action that leaves the history is
 * destroyed, and OnStackChanged fires after the history changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using App.Buffering;
using WorldCreator3.Util;

namespace WorldCreator3.UI.Actions
{
	[Localizable(false)]
	public class ActionManager
	{
		/// <summary>
		/// Wraps plain callbacks as an IAction. Any callback may be null, in which case that step
		/// does nothing.
		/// </summary>
		private class DelegateAction : IAction
		{
			private readonly Action doAction;
			private readonly Action undoAction;
			private readonly Action<bool> destroyAction;

			public DelegateAction(Action doAction, Action undoAction, Action<bool> destroyAction = null)
			{
				// Starts as done, because both Do and Add record an action whose effect is already
				// applied.
				WasDone = true;
				this.doAction = doAction;
				this.undoAction = undoAction;
				this.destroyAction = destroyAction;
			}

			public string Name { get; set; }
			public bool WasDone { get; private set; }

			public void Do()
			{
				WasDone = true;
				doAction?.Invoke();
			}
			public void Undo()
			{
				WasDone = false;
				undoAction?.Invoke();
			}
			public void Destroy()
			{
				// Passes whether the effect is currently applied, so the callback can tell a
				// dropped redo entry (false) from a dropped undo entry (true).
				destroyAction?.Invoke(WasDone);
			}
		}
		/// <summary>
		/// Holds the actions recorded between OpenGroup and CloseGroup, so they undo and redo as
		/// one history entry.
		/// </summary>
		private class ActionGroup : IAction
		{
			private readonly List<IAction> actions;

			#region Lifecycle
			public ActionGroup() : base()
			{
				actions = new List<IAction>();
			}
			#endregion Lifecycle

			public int Count => actions.Count;
			public void Add(IAction action)
			{
				actions.Add(action);
			}

			public string Name { get; set; }
			public bool WasDone { get; }

			public void Do()
			{
				foreach (var action in actions)
				{
					action.Do();
				}
			}
			public void Undo()
			{
				// Reverses the recorded order, so the later steps are taken back before the
				// earlier steps they may depend on.
				for (int i = actions.Count - 1; i >= 0; i--)
				{
					actions[i].Undo();
				}
			}
			public void Destroy()
			{
				for (int i = actions.Count - 1; i >= 0; i--)
				{
					actions[i].Destroy();
				}
			}
		}

		#region Properties
		public static ActionManager Get => instance;
		#endregion Properties

		#region Events
		public event Action OnStackChanged;
		#endregion Events

		#region Fields
		private readonly RollingBuffer<IAction> doActions;
		private readonly RollingBuffer<IAction> undoActions;
		/// <summary>
		/// Open groups. Only the innermost one (the top of the stack) receives new entries.
		/// </summary>
		private readonly Stack<ActionGroup> groupStack;

		private static readonly ActionManager instance = new ActionManager();
		private bool debugOutput = false;
		#endregion Fields

		public bool DebugOutput { get => debugOutput; set => debugOutput = value; }
		public IEnumerable<IAction> DoActions => doActions;
		public IEnumerable<IAction> UndoActions => undoActions;

		#region Actions
		public void Add(string name, Action doAction, Action undoAction, Action<bool> destroyAction = null)
		{
			Add(name, new DelegateAction(doAction, undoAction, destroyAction));
		}
		public void Do(string name, Action doAction, Action undoAction, bool unregister = false, Action<bool> destroyAction = null)
		{
			Do(name, new DelegateAction(doAction, undoAction, destroyAction), unregister);
		}
		/// <summary>
		/// With discard set, the action is run and destroyed at once: the history is left unchanged
		/// and OnStackChanged is not raised.
		/// </summary>
		public void Do(IAction action, bool discard = false)
		{
			Do(action.Name, action, discard);
		}
		public void Do(string name, IAction action, bool discard = false)
		{
			action.Name = name;
			action.Do();

			if (discard)
			{
				action.Destroy();
			}
			else
			{
				if (DebugOutput) Dbg.Log("Adding with do:  " + action.Name);
				// Recording a new action invalidates the redo branch, so every redo entry is
				// destroyed, even while a group is open.
				ClearQueue(doActions);

				if (groupStack.Count > 0)
					groupStack.Peek().Add(action);
				else
				{
					// When the buffer reports an entry evicted to make room, that entry leaves the
					// history and is destroyed here.
					if (undoActions.AddEvictOldest(action, out var a))
						a.Destroy();
				}

				OnStackChanged?.Invoke();
			}
		}
		public void Add(IAction action)
		{
			Add(action.Name, action);
		}
		/// <summary>
		/// Records an action without running it, for changes the caller has already applied.
		/// </summary>
		public void Add(string name, IAction action)
		{
			if (DebugOutput) Dbg.Log("Adding without do:  " + action.Name);
			action.Name = name;

			ClearQueue(doActions);

			if (groupStack.Count > 0)
				groupStack.Peek().Add(action);
			else
			{
				if (undoActions.AddEvictOldest(action, out var a))
					a.Destroy();
			}
			OnStackChanged?.Invoke();
		}

		public bool Undo()
		{
			// Undoes the newest entry and moves it to the redo buffer. Returns false and does
			// nothing when there is nothing to undo.
			if (undoActions.TryPop(out var action))
			{
				action.Undo();

				if (DebugOutput) Dbg.Log("Undo: " + action.Name);

				if (doActions.AddEvictOldest(action, out var a))
					a.Destroy();

				OnStackChanged?.Invoke();
				return true;
			}
			return false;
		}
		public bool Redo()
		{
			// Mirrors Undo: re-runs the newest redo entry and puts it back on the undo buffer.
			if (doActions.TryPop(out var action))
			{
				action.Do();

				if (DebugOutput) Dbg.Log("Redo: " + action.Name);

				if (undoActions.AddEvictOldest(action, out var a))
					a.Destroy();


				OnStackChanged?.Invoke();
				return true;
			}
			return false;
		}

		public void OpenGroup(string name)
		{
			groupStack.Push(new ActionGroup() { Name = name });
			if (DebugOutput) Dbg.Log("Open Group: " + name);
		}

		/// <summary>
		/// Pop throws if no group is open. A non-empty group is added through Add, so a group
		/// closed inside another group becomes a single entry of the outer group. An empty group is
		/// dropped.
		/// </summary>
		public void CloseGroup()
		{
			if (DebugOutput) Dbg.Log("Close Group");
			var group = groupStack.Pop();
			if (group.Count > 0) Add(group);
		}

		/// <summary>
		/// Destroys every undo and redo entry. Groups that are still open are kept.
		/// </summary>
		public void Clear()
		{
			ClearQueue(doActions);
			ClearQueue(undoActions);
			OnStackChanged?.Invoke();
		}
		#endregion Actions

		#region Helper
		private static void ClearQueue(RollingBuffer<IAction> queue)
		{
			while (queue.TryPop(out var action))
			{
				action.Destroy();
			}
		}
		#endregion Helper

		#region Lifecycle
		public ActionManager() : base()
		{
			// Each buffer is created with 10000 as its size.
			doActions = new RollingBuffer<IAction>(10000);
			undoActions = new RollingBuffer<IAction>(10000);
			groupStack = new Stack<ActionGroup>();
		}


		#endregion Lifecycle
	}
}
