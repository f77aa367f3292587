using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Base for objects whose Dispose runs its clean-up once.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            DisposeManagedResources();
        }

        protected abstract void DisposeManagedResources();
    }
}
