/*
 * Answers prism and measure-mode questions for the connected instrument and applies a small
 * zenith-angle correction for prisms that need one. The prism group checks (IsOrionOnlyPrism,
 * IsLeicaPrism, SupportsTiltableHolder) feed both the angle correction and
 * IsPrismSupportedByInstrument, which ValidateAndCurrentCorrectPrismType uses to replace an
 * unsupported prism, ask the user to confirm the change and then push the prism constant to the
 * instrument. Most answers depend on the active connection and its capability flags, and several
 * treat the disconnected state as permissive. Model lookup rebuilds the full supported-model list
 * from the API and emulator connection types on each call.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Used as the entry point into the Instrument DLL
    /// Control access to the DLL
    /// </summary>
    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        #region Public methods

        /// <summary>
        /// Adjusts the raw zenith angle to account for a corrector 
        /// lens in the prism.  Use in all calculations after raw
        /// data has been obtained and before relative angles are calculated.
        /// </summary>
        /// <param name="dRawSlopeDistance">Raw measured slope distance</param>
        /// <param name="dRawZenithAngle">Raw Z angle to be modified in place</param>
        /// <param name="ePrism">Prism type enumeration</param>
        /// <param name="bUsingTiltableHolder">Tilt angle on prism is zero</param>
        public void AdjustForPrismTiltAdjustment(double dRawSlopeDistance, 
            ref double dRawZenithAngle, PrismTypes ePrism, 
            bool bUsingTiltableHolder)
        {
            // return without adjusting the zenith angle if the
            // zenith angle is invalid
            if (dRawZenithAngle < NLConstants.NL_MISSING_DOUBLE)
                return;

            // Each early return below leaves the angle unchanged; only prisms outside all of these
            // groups, without a tilted holder, reach the correction.
            if (ePrism == PrismTypes.Orion)
                return;

            if (ePrism == PrismTypes.SCA2002)
                return;

            if (IsOrionOnlyPrism(ePrism))
                return;
            
            if (IsLeicaPrism(ePrism) || ePrism == PrismTypes.MiniPrism)
                return;

            if (ePrism == PrismTypes.CP04 || ePrism == PrismTypes.CP06 ||
                ePrism == PrismTypes.CP07)
                return;

            // Only PR1 and CP02 report tiltable-holder support, so this exit applies to those two
            // prisms when the holder is in use.
            if (SupportsTiltableHolder(ePrism) && bUsingTiltableHolder)
                return;

            // The correction is applied only while connected with autolock on and with a positive,
            // present slope distance; the check also keeps the division below from using zero or a
            // negative distance.
            if (instrumentManager.ActiveConnection == null || !IsAutolockOn() ||
                 dRawSlopeDistance == NLConstants.NL_MISSING_DOUBLE || dRawSlopeDistance <= 0)
                return;

            // Angles are in radians because Math.Sin and Math.Asin are used. The offset shrinks
            // with distance and vanishes at a horizontal sight: zenith pi/2 gives sin 1 and dlens
            // 0, while zenith 0 at distance 10 gives dlens 0.00585 and adds about 0.00585 rad.
            // Since the absolute sine is used, the adjustment is never negative. Math.Asin returns
            // NaN when dlens exceeds 1, which happens for distances below 0.0585 at zenith 0.
            double dlens = 0.0585 * (1 -
                Math.Abs(Math.Sin(dRawZenithAngle))) / dRawSlopeDistance;
            dRawZenithAngle += Math.Asin(dlens);
        }

        public bool ValidateAndCurrentCorrectPrismType(
            IGCUIFactory UIFactory, IGCForm mainForm)
        {
            // Every path returns true, so callers cannot use the result to detect a rejected
            // prism; the effect is the change to prismType and the instrument setting.
            if (!ConnectedToInstrument)
                return true;
            if (!IsPrismSupportedByInstrument(prismType))
            {
                // The replacement prism depends on the SVCS2 capability: GPR1 when it is present,
                // Orion otherwise.
                if (IsInstrumentCapable(InstrumentCapabilities.SVCS2))
                {
                    prismType = PrismTypes.GPR1;
                }
                else
                {
                    prismType = PrismTypes.Orion;
                }    

                // Ask the user if they want to change the target
                WorkflowArgsQuickModifier wqm = WorkflowManager.Instance.
                    CreateWorkflowArgsQuickModifier(typeof(ChangeTargetArgs));
                // The workflow is preloaded with the replacement prism's name and built with
                // AllowCancel false, so the user confirms the change but cannot decline it.
                wqm.SetValue(ChangeTargetArgs.CustomTargetName,
                             GetPrismName(prismType));
                IWorkflow workflow = WorkflowManager.Instance.
                    CreateWorkflow(WORKFLOW_TYPE.Targetcustom);
                ((ChangeTargetArgs)workflow.Args).AllowCancel = false;
                workflow.Execute(UIFactory, mainForm);
            }

            // Runs for both supported and replaced prisms, so the instrument constant always
            // follows the current prismType; the stored constant is multiplied by 1000 before it
            // is sent.
            if (IsInstrumentCapable(InstrumentCapabilities.SETTING_PRISM_CONSTANT))
            {
                SetInstrumentPrismConstant(GetPrismConstant(prismType) * 1000);
            }
            return true; 
        }

        /// <summary>
        /// Determines whether the prism in use is supported by the current
        /// instrument.
        /// </summary>
        /// <param name="prismType">PrismTypes enumeration</param>
        /// <returns>true if the prism is supported by the instrument</returns>
        public bool IsPrismSupportedByInstrument(PrismTypes prismType)
        {
            // Disconnected, every prism counts as supported, which keeps
            // ValidateAndCurrentCorrectPrismType from replacing anything before a connection
            // exists.
            if (!ConnectedToInstrument)
                return true;

            bool bOrionSvcs2 = TheInstruments.IsInstrumentCapable(
                InstrumentCapabilities.SVCS2);
            bool bLeicaSCAPrism = IsLeicaPrism(prismType);

            // Leica prisms are rejected on every connected instrument, before any capability
            // check.
            if (bLeicaSCAPrism)
                return false;

            bool bOrionOrGPR1Prism = IsOrionOnlyPrism(prismType);

            if (bOrionOrGPR1Prism)
            {
                // The whole Orion-only group requires SVCS2; each member may then add its own
                // capability requirement below.
                if (!bOrionSvcs2)
                    return false;

                if (prismType == PrismTypes.RMLMRod)
                {
                    // RMLMRod needs both NO_NR1_SUPPORT and LEICA_3DOT99_ONLY; lacking either one
                    // rejects it.
                    if (!TheInstruments.IsInstrumentCapable(InstrumentCapabilities.NO_NR1_SUPPORT)
                        || !TheInstruments.IsInstrumentCapable(InstrumentCapabilities.LEICA_3DOT99_ONLY))
                    {
                        return false;
                    }
                }

                if (prismType == PrismTypes.MPR1)
                {
                    // this is handled elsewhere also, so this is just an extra
                    // safety check.  many APIs allow to set the prism to MPR1 on a 
                    // instrument with firmware less than 3.90 svcs2, but then the APIs 
                    // return errors "duplicate prism ID" and since MPR1 is invalid for this
                    // instrument, no other prisms can be set either - until a new API
                    // connection is started.
                    InstrumentConnection connection = instrumentManager.ActiveConnection;
                    string requiredVersion;
                    string firmwareVersion;
                    // With the emulator both strings are empty, so the version comparison is
                    // skipped and control falls through to the final return true.
                    if (TheInstruments.ConnectedToEmulator)
                    {
                        // always assume that Orion with emulator has MPR1 capability
                        requiredVersion = "";
                        firmwareVersion = requiredVersion;
                    }
                    else
                    {
                        // An instrument without SVCSX accepts MPR1 without any firmware check.
                        if (!TheInstruments.IsInstrumentCapable(InstrumentCapabilities.SVCSX))
                        {
                            return true;
                        }
                        else
                        {
                            InstrumentModelGroups instModel = TheInstruments.GetInstrumentModelGroup();
                            // Only the SPS920, SPS720 and SPS620 groups carry a minimum firmware
                            // version; other models keep an empty requirement but still read their
                            // firmware.
                            switch (instModel)
                            {
                                case InstrumentModelGroups.SPS920:
                                case InstrumentModelGroups.SPS720:
                                case InstrumentModelGroups.SPS620:
                                    requiredVersion = "3.30.1.0";
                                    break;
                                default:
                                    requiredVersion = "";
                                    break;
                            }
                            firmwareVersion = connection.GetFirmwareVersion();
                        }
                    }

                    if (requiredVersion.Length > 0 || firmwareVersion.Length > 0)
                    {
                        Version vRequired = ParseFirmwareVersion(requiredVersion);
                        Version vFirmware = ParseFirmwareVersion(firmwareVersion);

                        VersionCompare vc = VersionedComponentItem.CompareVersions(vFirmware, vRequired);

                        if (vc == VersionCompare.Less)
                        {
                            return false;
                        }
                        return true;
                    }
                }
                if (prismType == PrismTypes.RoundSlide)
                {
                    // RoundSlide requires the SCAN_3DOT99_NR1 capability.
                    if (!TheInstruments.IsInstrumentCapable(
                             InstrumentCapabilities.SCAN_3DOT99_NR1))
                    {
                        return false;
                    }
                }    
                if (prismType == PrismTypes.MDT)
                {
                    // MDT is rejected when GB1000_NOT_SUPPORTED is set or MPRFW390ONLY is missing.
                    if (TheInstruments.IsInstrumentCapable(
                             InstrumentCapabilities.GB1000_NOT_SUPPORTED) ||
                        !TheInstruments.IsInstrumentCapable(
                              InstrumentCapabilities.MPRFW390ONLY))
                    {
                        return false;
                    }
                }
                // Orion-only prisms with no extra rule, such as GPR1, NR1Prism and NR2Prism, are
                // accepted once SVCS2 is present.
                return true;
            }

            // Prisms outside the Leica and Orion-only groups are accepted from this fixed list.
            // CP05 also needs SVCS2, and any type not listed, such as PR1 or CP02, is rejected
            // while connected.
            switch (prismType)
            {
                case PrismTypes.CustomPrism:
                case PrismTypes.CP01:
                case PrismTypes.Orion:
                case PrismTypes.SCA2002:
                case PrismTypes.CP03:
                case PrismTypes.MiniPrism:
                case PrismTypes.CP04:
                case PrismTypes.CP06:
                case PrismTypes.CP07:
                    return true;

                case PrismTypes.CP05:
                    return bOrionSvcs2;

                default:
                    return false;
            }
        }

        /// <summary>
        /// These prism types are supported only on SVCS2 instruments, and the zenith correction
        /// skips them.
        /// </summary>
        public bool IsOrionOnlyPrism(PrismTypes ePrism)
        {
            return ePrism == PrismTypes.GPR1 || 
                   ePrism == PrismTypes.RoundSlide || 
                   ePrism == PrismTypes.MDT ||
                   ePrism == PrismTypes.RMLMRod || 
                   ePrism == PrismTypes.MPR1 ||
                   ePrism == PrismTypes.NR1Prism ||
                   ePrism == PrismTypes.NR2Prism;
        }
        /// <summary>
        /// These prism types are rejected on every connected instrument, and the zenith correction
        /// skips them.
        /// </summary>
        public bool IsLeicaPrism(PrismTypes ePrism)
        {
            return ePrism == PrismTypes.PPR1 || 
                   ePrism == PrismTypes.CD01 || 
                   ePrism == PrismTypes.CD02 ||
                   ePrism == PrismTypes.CD03 ||
                   ePrism == PrismTypes.CD04 ||
                   ePrism == PrismTypes.CD05 ||
                   ePrism == PrismTypes.CD06;
        }

        public bool SupportsTiltableHolder(PrismTypes ePrism)
        {
            // PR1 and CP02 are the only types that return true; every other value, listed or not,
            // returns false.
            switch (ePrism)
            {
                case PrismTypes.PR1:
                case PrismTypes.CP02:
                    return true;

                case PrismTypes.CustomPrism:
                case PrismTypes.CP01:
                case PrismTypes.Orion:
                case PrismTypes.SCA2002:
                case PrismTypes.GPR1:
                case PrismTypes.RoundSlide:
                case PrismTypes.CP03:
                case PrismTypes.MiniPrism:
                case PrismTypes.MDT:
                case PrismTypes.RMLMRod:
                case PrismTypes.CP04:
                case PrismTypes.CP05:
                case PrismTypes.CP06:
                case PrismTypes.CP07:
                case PrismTypes.PPR1:
                case PrismTypes.CD01:
                case PrismTypes.CD02:
                case PrismTypes.CD03:
                case PrismTypes.CD04:
                case PrismTypes.CD05:
                case PrismTypes.CD06:
                case PrismTypes.NR1Prism:
                case PrismTypes.NR2Prism:
                case PrismTypes.MPR1:
                    return false;
            }
            return false;
        }
 
        /// <summary>
        /// Searches the models supported for the specified type
        /// </summary>
        public void GetSupportedInstrumentModels(out List<
            InstrumentModel> models)
        {
            // A new list is created on each call, and both connection types append to it, API
            // models first and emulated models second.
            models = new List<InstrumentModel>();

            // Update this method to add additional instruments
            ConstInstApiConnection.AddSupportedModels(models);
            EmulatedConnection.BuildSupportedModels(models);
        }

        /// <summary>
        /// Gets the instrument for a given ID
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public InstrumentModel GetModelInfo(Guid modelId)
        {
            // The list is rebuilt for every lookup, so the result reflects the current model
            // sources.
            List<InstrumentModel> models;
            GetSupportedInstrumentModels(out models);

            // List.Find returns the first model whose DriverModelId matches, or the type's default
            // value when none does.
            return models.Find(delegate(InstrumentModel model) { return model.DriverModelId == modelId; });
        }

        protected bool IsStandingMode(MEASUREMODE eMeasureMode)
        {
            // TRACK_UF, TRACK_FC and TRACK_DR count as standing modes here, unlike TRACK_F,
            // TRACK_C, DR_TRACK and TRACK_UFC, which IsContinuousMode lists.
            switch (eMeasureMode)
            {
                case MEASUREMODE.TWO_FACE:
                case MEASUREMODE.NON_PRISM:
                case MEASUREMODE.LOCK:
                case MEASUREMODE.DIRECT_REFLEX:
                case MEASUREMODE.MULTIPLE_DIRECT_REFLEX:
                case MEASUREMODE.TRACK_UF:
                case MEASUREMODE.TRACK_FC:
                case MEASUREMODE.TRACK_DR:
                    return true;
            }
            return false;
        }

        public bool IsSupportedMeasureMode(MEASUREMODE measureMode)
        {
            // Without a connection, TWO_FACE is the only mode reported as supported.
            if (!ConnectedToInstrument)
                return measureMode == MEASUREMODE.TWO_FACE;

            // check for mode support
            if (IsDRMode(measureMode) && 
                  !IsInstrumentCapable(InstrumentCapabilities.DIRECT_REFLEX))
                return false;

            if (IsContinuousMode(measureMode) && !HasServo)
                return false;

            // Any mode that fails neither check is accepted, including values that neither helper
            // lists.
            return true;
        }

        protected bool IsDRMode(MEASUREMODE eMeasureMode)
        {
            switch (eMeasureMode)
            {
                case MEASUREMODE.DIRECT_REFLEX:
                case MEASUREMODE.MULTIPLE_DIRECT_REFLEX:
                case MEASUREMODE.DR_TRACK:
                case MEASUREMODE.TRACK_DR:
                    return true;
            }
            return false;
        }
        protected bool IsContinuousMode(MEASUREMODE eMeasureMode)
        {
            switch (eMeasureMode)
            {
                case MEASUREMODE.TRACK_F:
                case MEASUREMODE.TRACK_C:
                case MEASUREMODE.DR_TRACK:
                case MEASUREMODE.TRACK_UFC:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Is the instrument in Remote mode
        /// </summary>
        public bool IsInRemoteMode()
        {
            // Returns false without querying when no connection is active; otherwise the
            // connection reports its type through the out parameter.
            InstrumentAPIWrapper.CONNECTIONTYPE connectionType;

            if (instrumentManager.ActiveConnection == null)
                return false;

            instrumentManager.ActiveConnection.GetConnectionType(out connectionType);

            return connectionType ==
                   InstrumentAPIWrapper.CONNECTIONTYPE.REMOTE;
        }
        #endregion
    }
}
