/*
 * Immutable progress notification that carries an integer progress value and a flag marking that
 * the operation has finished.
 */
namespace JaldeMex.Installer.Engine.Facade
{
    public sealed class ProgressEventArgs : System.EventArgs
    {
        public ProgressEventArgs(int progress, bool operationFinished)
        {
            Progress = progress;
            OperationFinished = operationFinished;
        }

        public bool OperationFinished { get; }

        public int Progress { get; }
    }
}
