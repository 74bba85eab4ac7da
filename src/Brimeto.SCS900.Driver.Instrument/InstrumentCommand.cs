/*
 * Defines a disposable command that callers can poll, wait on, cancel and query for its outcome.
 * The concrete subclass forwards each call to static wrapper functions, using two native handles
 * given at construction. Dispose releases the operation handle at most once, guarded by
 * m_disposed.
 */
using System;

namespace Brimeto.SCS900.Driver.Instrument
{
    public abstract class InstrumentCommand : IDisposable
    {
        /// <summary>
        /// This is set only after Dispose(true) returns, so overrides still see false during the
        /// first call and do their release then.
        /// </summary>
        protected bool m_disposed;

        public void Dispose()
        {
            if (!m_disposed)
            {
                Dispose(true);
                m_disposed = true;
            }

            // This runs on every Dispose call, repeats included.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed == true) return;
        }

        public abstract bool Cancel();

        public abstract bool IsFinished();

        public abstract bool WaitForFinish();

        public abstract bool DidFinishSuccessfully();

        public abstract bool IsSearchTargetFound();
    }
}
/// <summary>
/// The operation handle is used by every call, while the instrument handle is passed only to Cancel
/// and WaitForFinish.
/// </summary>
internal class ApiOperationCommand : Brimeto.SCS900.Driver.Instrument.InstrumentCommand
{
    private IntPtr m_instrumentHandle;
    private IntPtr m_operationHandle;

    public ApiOperationCommand(System.IntPtr instrumentHandle, System.IntPtr operationHandle)
    {
        m_instrumentHandle = instrumentHandle;
        m_operationHandle = operationHandle;
    }

    protected override void Dispose(bool disposing)
    {
        if (m_disposed == true) return;

        // The operation handle is destroyed whether or not disposing is true.
        Brimeto.SCS900.Driver.Instrument.InstrumentAPIWrapper.DestroyOperation(m_operationHandle);
    }

    public override bool Cancel()
    {
        return Brimeto.SCS900.Driver.Instrument.InstrumentAPIWrapper.CancelOperation(m_instrumentHandle, m_operationHandle);
    }

    public override bool IsFinished()
    {
        return Brimeto.SCS900.Driver.Instrument.InstrumentAPIWrapper.IsOperationFinished(m_operationHandle);
    }

    public override bool WaitForFinish()
    {
        return Brimeto.SCS900.Driver.Instrument.InstrumentAPIWrapper.WaitForOperationFinish(m_instrumentHandle, m_operationHandle);
    }

    public override bool DidFinishSuccessfully()
    {
        return Brimeto.SCS900.Driver.Instrument.InstrumentAPIWrapper.IsOperationFinishedSuccessfully(m_operationHandle);
    }

    public override bool IsSearchTargetFound()
    {
        int wasTargetFound = 0;

        Brimeto.SCS900.Driver.Instrument.InstrumentAPIWrapper.SearchWasTargetFound(m_operationHandle, ref wasTargetFound);

        // Any nonzero value counts as found, so 1 or -1 gives true. If the call never writes the
        // value, it stays 0 and gives false.
        return !(wasTargetFound == 0);
    }

    public Brimeto.SCS900.Driver.Instrument.InstrumentAPIWrapper.TSERRORCODE GetErrorCode()
    {
        return Brimeto.SCS900.Driver.Instrument.InstrumentAPIWrapper.GetOperationErrorCode(m_operationHandle);
    }
}
