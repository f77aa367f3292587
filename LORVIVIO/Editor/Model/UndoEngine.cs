using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Model
{
    public enum SuspendUndoEngineMode
    {
        /// <summary>Changes are not recorded for undo.</summary>
        Undo,
        /// <summary>Undone changes are not kept for redo.</summary>
        Redo,
        Both
    }

    /// <summary>
    /// Records model changes as undo/redo action pairs. While the undo side is suspended
    /// nothing is recorded; while the redo side is suspended undone changes are not kept.
    /// </summary>
    public class UndoEngine
    {
        private readonly Stack<KeyValuePair<Action, Action>> m_Undo = new Stack<KeyValuePair<Action, Action>>();
        private readonly Stack<KeyValuePair<Action, Action>> m_Redo = new Stack<KeyValuePair<Action, Action>>();
        private int m_UndoSuspended;
        private int m_RedoSuspended;
        private bool m_Applying;

        public bool CanUndo
        {
            get { return m_Undo.Count > 0; }
        }

        public bool CanRedo
        {
            get { return m_Redo.Count > 0; }
        }

        public void Record(Action undo, Action redo)
        {
            if (m_Applying || m_UndoSuspended > 0)
            {
                return;
            }
            m_Undo.Push(new KeyValuePair<Action, Action>(undo, redo));
            m_Redo.Clear();
        }

        public void Undo()
        {
            KeyValuePair<Action, Action> change = m_Undo.Pop();
            Apply(change.Key);
            if (m_RedoSuspended == 0)
            {
                m_Redo.Push(change);
            }
        }

        public void Redo()
        {
            KeyValuePair<Action, Action> change = m_Redo.Pop();
            Apply(change.Value);
            m_Undo.Push(change);
        }

        internal void Suspend(SuspendUndoEngineMode mode, int count)
        {
            if (mode != SuspendUndoEngineMode.Redo)
            {
                m_UndoSuspended += count;
            }
            if (mode != SuspendUndoEngineMode.Undo)
            {
                m_RedoSuspended += count;
            }
        }

        private void Apply(Action action)
        {
            m_Applying = true;
            try
            {
                action();
            }
            finally
            {
                m_Applying = false;
            }
        }
    }

    /// <summary>
    /// Suspends an undo engine (which may be null) until disposed.
    /// </summary>
    public class SuspendUndoEngine : DisposableObject
    {
        private readonly UndoEngine m_Engine;
        private readonly SuspendUndoEngineMode m_Mode;

        public SuspendUndoEngine(UndoEngine engine, SuspendUndoEngineMode mode)
        {
            m_Engine = engine;
            m_Mode = mode;
            if (m_Engine != null)
            {
                m_Engine.Suspend(mode, 1);
            }
        }

        protected override void DisposeManagedResources()
        {
            if (m_Engine != null)
            {
                m_Engine.Suspend(m_Mode, -1);
            }
        }
    }
}
