/*
 * Ties an averaging shot command to its task, with a new wait event, an empty list of repetition
 * shots, and the task's OnRetry as its callback.
 */
using System.Collections.Generic;
using Brimeto.SCS900.Framework.Position;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Driver.Instrument
{
    public partial class TSTakeAveragingShotTask
    {
        partial class AveragingShotCommand
        {
            public AveragingShotCommand(TSTakeAveragingShotTask task)
                : base(task)
            {
                myTask = task;
                m_eventWaitHandle = new NLManualResetEvent(false);
                // Each entry holds one shot of the set with its errors against the set's average.
                m_repShots = new List<TsRepShotData>();
                m_tmpCallback = task.OnRetry;
            }
        }
    }
}
