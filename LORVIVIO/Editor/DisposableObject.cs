using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Base for objects whose Dispose runs its clean-up once.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        private bool m_Disposed;

        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
            DisposeManagedResources();
        }

        protected abstract void DisposeManagedResources();
    }
}
