using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Model
{
    public enum SuspendUndoEngineMode
    {
        /// <summary>Changes are not recorded for undo.</summary>
        Undo,
        /// <summary>Undo and redo; this engine keeps no redo side, so the same as Undo.</summary>
        Both
    }

    /// <summary>
    /// Records model changes as undo actions; while suspended nothing is recorded.
    /// </summary>
    public class UndoEngine
    {
        private readonly Stack<Action> m_Undo = new Stack<Action>();
        private int m_Suspended;
        private bool m_Applying;

        public bool CanUndo
        {
            get { return m_Undo.Count > 0; }
        }

        public void Record(Action undo)
        {
            if (m_Applying || m_Suspended > 0)
            {
                return;
            }
            m_Undo.Push(undo);
        }

        public void Undo()
        {
            Action undo = m_Undo.Pop();
            m_Applying = true;
            try
            {
                undo();
            }
            finally
            {
                m_Applying = false;
            }
        }

        internal void Suspend(int count)
        {
            m_Suspended += count;
        }
    }

    /// <summary>
    /// Suspends an undo engine (which may be null) until disposed.
    /// </summary>
    public class SuspendUndoEngine : DisposableObject
    {
        private readonly UndoEngine m_Engine;

        public SuspendUndoEngine(UndoEngine engine, SuspendUndoEngineMode mode)
        {
            m_Engine = engine;
            if (m_Engine != null)
            {
                m_Engine.Suspend(1);
            }
        }

        protected override void DisposeManagedResources()
        {
            if (m_Engine != null)
            {
                m_Engine.Suspend(-1);
            }
        }
    }
}
