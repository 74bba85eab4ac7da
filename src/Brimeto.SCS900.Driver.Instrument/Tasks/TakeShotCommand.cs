/*
 * Takes one total-station measurement as a cancellable asynchronous command and stores the result
 * in a workflow argument set under Tag_TSShotData. OnStart adopts a cancel event supplied through
 * the args if there is one, clears the error and resets the event. OnExecute uses the args' tags
 * to choose an angle-only or a full shot, and in DR mode it rejects slope distances outside the
 * configured minimum and maximum. OnFinish reports any error left in m_errorMsg, with a yes/no
 * prompt for a failed measurement when waiting for Cosmos. Run calls OnStart and OnExecute
 * directly and skips OnFinish.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

class TakeShotCommand : AsynchronousCommand
{
    public override bool IsCancelEnabled
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// OnStart replaces this with an event supplied through Tag_TSCancelEvent, so callers can share
    /// one event; otherwise the constructor's own event is used.
    /// </summary>
    private NLManualResetEvent m_hCancelEvent;
    private NLSmartString      m_errorMsg;
    /// <summary>
    /// This is only assigned when the tag is present, so a later run whose args lack the tag keeps
    /// the previous value.
    /// </summary>
    private bool               m_bWaitForCosmos;

    private Action             m_OnCancelled;
    private bool               m_bInteractive;

    /// <summary>
    /// Defaults to the task's args; SetArgs redirects both the tag reads and the result write to
    /// another set.
    /// </summary>
    private IWorkflowArgs      m_shotArgs;


    public TakeShotCommand( WorkflowPanelTask task, bool interactive, Action onCancelled    )
        : base( task )
    {
        m_hCancelEvent = new NLManualResetEvent( false );
        m_bInteractive = interactive;
        m_OnCancelled  = onCancelled;
        m_shotArgs     = task.Args;
    }

    /// <summary>
    /// This takes effect for a run only if called before OnStart, because OnStart reads the cancel
    /// event from these args.
    /// </summary>
    public void SetArgs( IWorkflowArgs args )
    {
        m_shotArgs = args;
    }
    
    protected override bool OnStart()
    {
        NLManualResetEvent cancelEvent = m_shotArgs.GetData( SCS900Data.Tag_TSCancelEvent ) as NLManualResetEvent;

        if ( cancelEvent != null )
            m_hCancelEvent = cancelEvent;

        m_errorMsg = null;

        if ( m_bInteractive )
            UpdateWaitMessageBox( SCS900Strings.Wait_TakingMeasurement );

        // Reset so that a cancel from an earlier run does not abort this one; this also resets a
        // shared event supplied by the args.
        m_hCancelEvent.Reset();

        return true;

    }

    protected override bool OnExecute()
    {
        // With a manual connection no measurement is taken here, and the method succeeds without
        // writing shot data.
        if ( InstrumentsInterface.TheInstruments.IsManualConnection() )
            return true;

        bool bIsAngleShot = false;

        if ( m_shotArgs.GetData( SCS900Data.Tag_IsAngleShot ) != null )
            bIsAngleShot = (bool)m_shotArgs.GetData( SCS900Data.Tag_IsAngleShot );

        if ( m_shotArgs.GetData( SCS900Data.Tag_TSWaitForCosmos ) != null )
        {
            m_bWaitForCosmos = (bool)m_shotArgs.GetData( SCS900Data.Tag_TSWaitForCosmos );
        }

        TSShotData tsData;

        if ( bIsAngleShot )
        {
            // Angle shots bypass the cancel event and the DR distance check, and tsData is stored
            // as returned.
            InstrumentsInterface.TheInstruments.TakeAngleShot( out tsData, m_bInteractive );
            m_shotArgs.SetData( SCS900Data.Tag_TSShotData, tsData );
        }
        else
        {
            if ( InstrumentsInterface.TheInstruments.TakeShot( out tsData, m_hCancelEvent, m_bInteractive ) )
            {
                bool fRetainShotData = false;
                if ( m_shotArgs.GetData( SCS900Data.Tag_TSRetainShotData ) != null )
                {
                    fRetainShotData = (bool)m_shotArgs.GetData( SCS900Data.Tag_TSRetainShotData );
                }
                // The range check applies only in DR mode when the args do not ask to retain shot
                // data. For example, with min 1 m and max 100 m, a measured 0.5 m sets the range
                // error and leaves Tag_TSShotData unwritten. The strict comparisons accept
                // distances exactly at either bound.
                if ( !fRetainShotData && InstrumentsInterface.TheInstruments.IsInDRMode )
                {
                    if ( tsData.m_dSlopeDistance < WorkflowArgs.TsSetupArgs.LastDrMinDist.DoubleValue )
                    {
                        NLSmartString szMeasured = Formatters.Instance.GetDoubleFormatter( DoubleFormatTypes.Distance )
                                                                     .ToString( tsData.m_dSlopeDistance, false, true );

                        m_errorMsg = SCS900Strings.Err_DistanceNotInRangeFormat( szMeasured,
                                                           WorkflowArgs.TsSetupArgs.LastDrMinDist.ValueWithUnit,
                                                           WorkflowArgs.TsSetupArgs.LastDrMaxDist.ValueWithUnit );

                        return false;
                    }
                    else if ( tsData.m_dSlopeDistance > WorkflowArgs.TsSetupArgs.LastDrMaxDist.DoubleValue )
                    {
                        NLSmartString szMeasured = Formatters.Instance.GetDoubleFormatter( DoubleFormatTypes.Distance )
                                                                     .ToString( tsData.m_dSlopeDistance, false, true );

                        m_errorMsg = SCS900Strings.Err_DistanceNotInRangeFormat( szMeasured,
                                                           WorkflowArgs.TsSetupArgs.LastDrMinDist.ValueWithUnit,
                                                           WorkflowArgs.TsSetupArgs.LastDrMaxDist.ValueWithUnit );

                        return false;
                    }
                }
                m_shotArgs.SetData( SCS900Data.Tag_TSShotData, tsData );
            }
            else
            {
                // A zero-timeout WaitOne tests whether cancel was signalled; a cancelled shot
                // returns false with no error message, so OnFinish shows nothing.
                if ( !m_hCancelEvent.WaitOne( 0 ) )
                    m_errorMsg = SCS900Strings.Err_FailedToTakeMeasurement;
                return false;
            }
        }

        return true;

    }

    protected override bool OnFinish()
    {
        if ( m_errorMsg != null )
        {
            // Only the generic measurement failure gets the prompt, and only when waiting for
            // Cosmos; range errors go to the plain error box and finish returns true.
            if ( m_bWaitForCosmos && m_errorMsg == SCS900Strings.Err_FailedToTakeMeasurement )
            {
                if ( ShowYesNoMessage( m_errorMsg,
                                     SCS900Strings.Btn_Cancel,
                                     SCS900Strings.Btn_Retry ) == MessageBoxResultType.Yes )
                {
                    // A Yes answer finishes normally; any other answer runs the cancel callback,
                    // if set, and returns false.
                    return true;
                }
                else
                {
                    if ( m_OnCancelled != null )
                        m_OnCancelled();
                    return false;
                }
            }
            else
            {
                ShowErrorMessage( m_errorMsg );
                return true;
            }
        }
        else
        {
            return true;
        }
    }

    protected override bool OnCancel()
    {
        // Signals the event that TakeShot was given and that OnExecute checks after a failed shot.
        m_hCancelEvent.Set();

        if ( m_bInteractive )
            UpdateWaitMessageBox( SCS900Strings.Wait_Cancelling );

        return true;
    }

    /// <summary>
    /// Runs synchronously without OnFinish, so errors stay in m_errorMsg unshown, and false covers
    /// both failure and cancellation.
    /// </summary>
    public bool Run()
    {
        if ( !OnStart() )
            return false;
        if ( !OnExecute() )
            return false;
        return true;
    }
    public void RequestCancel()
    {
        OnCancel();
    }
}
