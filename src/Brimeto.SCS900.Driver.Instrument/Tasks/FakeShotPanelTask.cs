/*
 * Lets the user type a horizontal angle, vertical angle and slope distance and records them as a
 * total-station shot. OnCreatePanel builds three editable fields and prefills them from the stored
 * last manual values, then overwrites them with the instrument's last manual shot when one is
 * reported; an angle-only flag from the args blanks and disables the distance field.
 * OnValidateData checks the fields and writes them back into the shared ShotDataArgs parameters.
 * OnAction builds its TSShotData from those parameters, not from the fields, so validation must
 * run before action for the typed values to be used.
 */
using System;
using Brimeto.SCS900;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Converter;

class FakeShotPanelTask : WorkflowPanelTask
{
    public override NLSmartString TaskName
    {
        get
        {
            // The title shows the stored manual values only when HA is valid; VA and SD validity
            // is not checked here.
            if (WorkflowArgs.ShotDataArgs.LastManualHA.IsValid)
            {
                return SCS900Strings.Task_FakeShotWithDataFormat(
                         WorkflowArgs.ShotDataArgs.LastManualHA.ValueWithUnit,
                         WorkflowArgs.ShotDataArgs.LastManualVA.ValueWithUnit,
                         WorkflowArgs.ShotDataArgs.LastManualSD.ValueWithUnit);

            }
            else
            {
                return SCS900Strings.Task_FakeShot;
            }
        }
    }

    private IGCEditableTextControl m_txtHAngle;
    private IGCEditableTextControl m_txtVAngle;
    private IGCEditableTextControl m_txtSlopeDistance;

    /// <summary>
    /// Stays false when the args carry no angle-shot tag; it is set in OnCreatePanel and read by
    /// validation and action.
    /// </summary>
    private bool m_bAngleOnly = false;


    public FakeShotPanelTask( IWorkflowArgs args )
        : base( args )
    {
    }

    protected override bool OnCreatePanel( IGCExpandablePanel panel, IGCUIFactory UIFactory )
    {
        m_txtHAngle = UIFactory.CreateEditableTextControl( true );
        m_txtVAngle = UIFactory.CreateEditableTextControl( true );
        m_txtSlopeDistance = UIFactory.CreateEditableTextControl( true );

        panel.AddControl( m_txtHAngle );
        panel.AddControl( m_txtVAngle );
        panel.AddControl( m_txtSlopeDistance );

        m_txtHAngle.LabelText = SCS900Strings.Lbl_HA;
        m_txtHAngle.ValueWidthType = UIControlWidthType.Maximum;
        m_txtHAngle.ValueText = WorkflowArgs.ShotDataArgs.LastManualHA.ValueWithUnit;
        m_txtVAngle.LabelText = SCS900Strings.Lbl_VA;
        m_txtVAngle.ValueWidthType = UIControlWidthType.Maximum;
        m_txtVAngle.ValueText = WorkflowArgs.ShotDataArgs.LastManualVA.ValueWithUnit;
        m_txtSlopeDistance.LabelText = SCS900Strings.Lbl_SD;
        m_txtSlopeDistance.ValueWidthType = UIControlWidthType.Maximum;
        m_txtSlopeDistance.ValueText = WorkflowArgs.ShotDataArgs.LastManualSD.ValueWithUnit;

        // Last manually recorded shot
        double HA, VA, SD;
        // Ref arguments must be assigned before the call, and the missing marker is the fallback
        // if the instrument has no last manual shot.
        HA = VA = SD = NLConstants.NL_MISSING_DOUBLE;
        // When a last manual shot is reported, its raw doubles replace the text prefilled from
        // ShotDataArgs.
        if( InstrumentsInterface.TheInstruments.GetLastManualShot( ref HA, ref VA, ref SD ) )
        {
            m_txtHAngle.ValueText = Formatters.Instance.GetDoubleFormatter( DoubleFormatTypes.HorizontalAngle )
                                                      .ToString( HA, true, false );
            m_txtVAngle.ValueText = Formatters.Instance.GetDoubleFormatter( DoubleFormatTypes.VerticalAngle )
                                                      .ToString( VA, true, false );
            m_txtSlopeDistance.ValueText = Formatters.Instance.GetDoubleFormatter( DoubleFormatTypes.Distance )
                                                           .ToString( SD, true, true );
        }

        // The tag is read once to test for null and again to unbox; a stored value that is not a
        // bool would throw InvalidCastException.
        if( Args.GetData( SCS900Data.Tag_IsAngleShot ) != null )
            m_bAngleOnly = (bool)Args.GetData( SCS900Data.Tag_IsAngleShot );

        if( m_bAngleOnly )
        {
            // An angle-only shot has no distance, so the field is blanked and locked, and
            // validation then skips it.
            m_txtSlopeDistance.ValueText = NLSmartString.Empty;
            m_txtSlopeDistance.Enabled = false;
        }
        else
        {
            m_txtSlopeDistance.Enabled = true;    
        }


        return true;
    }

    protected override bool OnValidateData( out NLSmartString errorMsg )
    {
        errorMsg = null;

        // Only emptiness is checked here before the text is handed to SetParamValue.
        if( m_txtHAngle.ValueText.IsEmpty() || m_txtVAngle.ValueText.IsEmpty() )
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        if( !m_bAngleOnly && m_txtSlopeDistance.ValueText.IsEmpty() )
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        // These writes update the shared ShotDataArgs that OnAction and the TaskName title read
        // afterwards.
        SetParamValue( WorkflowArgs.ShotDataArgs.LastManualHA, m_txtHAngle.ValueText );
        SetParamValue( WorkflowArgs.ShotDataArgs.LastManualVA, m_txtVAngle.ValueText );

        // In angle-only mode the stored SD keeps its previous value; OnAction ignores it and uses
        // the missing marker instead.
        if( !m_bAngleOnly )
            SetParamValue( WorkflowArgs.ShotDataArgs.LastManualSD, m_txtSlopeDistance.ValueText );

        return true;
    }

    protected override bool OnAction()
    {
        TSShotData tsd = new TSShotData();

        tsd.m_dRawAngleRight  = WorkflowArgs.ShotDataArgs.LastManualHA.DoubleValue;
        tsd.m_dRawZenithAngle = WorkflowArgs.ShotDataArgs.LastManualVA.DoubleValue;

        if ( m_bAngleOnly )
            tsd.m_dRawSlopeDistance = NLConstants.NL_MISSING_DOUBLE;
        else
            tsd.m_dRawSlopeDistance = WorkflowArgs.ShotDataArgs.LastManualSD.DoubleValue;

        tsd.m_bAngleOnly = m_bAngleOnly;

        // set shot time to now
        tsd.m_shotTimeInUTC = DateTime.UtcNow;

        // valid
        tsd.m_bValidData = true;

        // The shot is both published to the workflow args under Tag_TSShotData and handed to the
        // instrument layer.
        Args.SetData( SCS900Data.Tag_TSShotData,      tsd   );

        InstrumentsInterface.TheInstruments.UpdateManualShot( tsd );

        return true;
    }
}
