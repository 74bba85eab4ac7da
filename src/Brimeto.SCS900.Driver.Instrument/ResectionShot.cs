using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// A Representation of a Shot
    /// 
    /// </summary>
    public class ResectionShot
    {
        /// <summary>
        /// Value marking a result that has not been computed
        /// </summary>
        private const double INVALID_RESULT = -9.99e+27;

        /// <summary>
        /// The ShotData list
        /// </summary>
        public List<TsRepShotData> m_shotDataList;
        /// <summary>
        /// The Station coordinates
        /// </summary>
        private NLLocation m_targetLoc;
        /// <summary>
        /// The Control coordinates
        /// </summary>
        private NLLocation m_measuredLoc;
        /// <summary>
        /// The Control name
        /// </summary>
        private string m_controlPointName;
        /// <summary>
        /// The Control code
        /// </summary>
        private string m_controlPointCode;
        /// <summary>
        /// Is there a distance
        /// </summary>
        private bool m_hasdistance;
        /// <summary>
        /// The HA of the shot
        /// </summary>
        private double m_HA;
        /// <summary>
        /// The HAReading of the shot
        /// </summary>
        private double m_HAReading;
        /// <summary>
        /// The HD of the shot
        /// </summary>
        private double m_HD;
        /// <summary>
        /// The VD of the shot
        /// </summary>
        private double m_VD;
        /// <summary>
        /// The HR of the shot
        /// </summary>
        private double m_HR;
        /// <summary>
        /// The HD to the target of the shot
        /// </summary>
        private double m_HDToTarget;
        /// <summary>
        /// The VD to target of the shot
        /// </summary>
        private double m_VDToTarget;
        /// <summary>
        /// The HD delta of the shot
        /// </summary>
        private double m_HDDelta;
        /// <summary>
        /// The HA delta of the shot
        /// </summary>
        private double m_HADelta;
        /// <summary>
        /// Flags if the shot is angleonly
        /// </summary>
        private bool m_AngleOnly;
        /// <summary>
        /// Flags if the shot is to be used in calcuations
        /// </summary>
        private bool m_UseInCalc;
        /// <summary>
        /// Flags if the shot is to be used for the HD
        /// </summary>
        private bool m_UseHD;
        /// <summary>
        /// Flags if the shot is to be used for the VD
        /// </summary>   
        private bool m_UseVD;
        /// <summary>
        /// the input format
        /// </summary>
        private readonly ResectionShotType m_type;
        /// <summary>
        /// The shot raw data
        /// </summary>
        private TsDeviceData m_deviceData;
        /// <summary>
        /// The shot prism info
        /// </summary>
        private ShotPrismInfo m_prismInfo;
        /// <summary>
        /// The shot target offset
        /// </summary>
        private double m_offset;

        /// <summary>
        /// property for TargetLoc
        /// </summary>
        public NLLocation TargetLoc
        {
            get { return m_targetLoc; }
            set { m_targetLoc = value; }
        }
        /// <summary>
        /// property for MeasuredLoc
        /// </summary>
        public NLLocation MeasuredLoc
        {
            get { return m_measuredLoc; }
            set { m_measuredLoc = value; }
        }
        /// <summary>
        /// property for ControlPointName
        /// </summary>
        public string ControlPointName
        {
            get { return m_controlPointName; }
            set { m_controlPointName = value; }
        }
        /// <summary>
        /// property for ControlPointCode
        /// </summary>
        public string ControlPointCode
        {
            get { return m_controlPointCode; }
            set { m_controlPointCode = value; }
        }
        /// <summary>
        /// property for HasDistance
        /// </summary>
        public bool HasDistance
        {
            get { return m_hasdistance; }
            set { m_hasdistance = value; }
        }
        /// <summary>
        /// property for HA
        /// </summary>
        public double HA
        {
            // Returns INVALID_RESULT until a value has been assigned. The setters on this class do
            // no range or sentinel checks.
            get { return m_HA; }
            set { m_HA = value; }
        }
        /// <summary>
        /// property for HD
        /// </summary>
        public double HD
        {
            get { return m_HD; }
            set { m_HD = value; }
        }
        /// <summary>
        /// property for VD
        /// </summary>
        public double VD
        {
            get { return m_VD; }
            set { m_VD = value; }
        }
        /// <summary>
        /// property for HR
        /// </summary>
        public double HR
        {
            get { return m_HR; }
            set { m_HR = value; }
        }
        /// <summary>
        /// property for HDToTarget
        /// </summary>
        public double HDToTarget
        {
            get { return m_HDToTarget; }
            set { m_HDToTarget = value; }
        }
        /// <summary>
        /// property for VDToTarget
        /// </summary>
        public double VDToTarget
        {
            get { return m_VDToTarget; }
            set { m_VDToTarget = value; }
        }
        /// <summary>
        /// property for HDDelta
        /// </summary>
        public double HDDelta
        {
            get { return m_HDDelta; }
            set { m_HDDelta = value; }
        }
        /// <summary>
        /// property for HADelta
        /// </summary>
        public double HADelta
        {
            get { return m_HADelta; }
            set { m_HADelta = value; }
        }
        /// <summary>
        /// property for HAReading
        /// </summary>
        public double HAReading
        {
            get { return m_HAReading; }
            set { m_HAReading = value; }
        }
        /// <summary>
        /// property for AngleOnly
        /// </summary>
        public bool AngleOnly
        {
            get { return m_AngleOnly; }
            set { m_AngleOnly = value; }
        }
        /// <summary>
        /// property for UseInCalc
        /// </summary>
        public bool UseInCalc
        {
            get { return m_UseInCalc; }
            set { m_UseInCalc = value; }
        }
        /// <summary>
        /// property for UseHD
        /// </summary>
        public bool UseHD
        {
            get { return m_UseHD; }
            set { m_UseHD = value; }
        }
        /// <summary>
        /// property for UseVD
        /// </summary>
        public bool UseVD
        {
            get { return m_UseVD; }
            set { m_UseVD = value; }
        }
        /// <summary>
        /// property for PositionRawData
        /// </summary>
        public TsDeviceData PositionRawData
        {
            get { return m_deviceData; }
            set { m_deviceData = value; }
        }
        /// <summary>
        /// property for PrismInfo
        /// </summary>
        public ShotPrismInfo PrismInfo
        {
            get { return m_prismInfo; }
            set { m_prismInfo = value; }
        }
        /// <summary>
        /// property for DRTargetOffset
        /// </summary>
        public double DRTargetOffset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }
        /// <summary>
        /// property for ShotType
        /// </summary>
        public ResectionShotType ShotType
        {
            // No setter, since m_type can only be assigned in the constructor.
            get { return m_type; }
        }

        /// <summary>
        /// constructor for ResectionShot
        /// </summary>
        /// <param name="eShotType">raw input value</param>
        public ResectionShot(ResectionShotType eShotType)
        {
            // m_type is readonly and only set here, so a shot's input format is fixed when it is
            // created.
            m_type = eShotType;
            HasDistance = false;
            // INVALID_RESULT marks values not computed yet. Check HA, HD, VD, HAReading and the
            // target and delta values against it before using them in arithmetic. The sentinel
            // would otherwise pass silently as a huge negative number.
            HA = INVALID_RESULT;
            HD = INVALID_RESULT;
            VD = INVALID_RESULT;
            // HR starts at 0.0, not the sentinel, so comparing it with INVALID_RESULT cannot tell
            // whether a height was ever assigned.
            HR = 0.0;
            HAReading = INVALID_RESULT;
            HDToTarget = INVALID_RESULT;
            VDToTarget = INVALID_RESULT;
            HDDelta = INVALID_RESULT;
            HADelta = INVALID_RESULT;
            // The list is created here, so it is non-null right after construction. The field is
            // public, though, so callers can still replace it.
            m_shotDataList = new List<TsRepShotData>();
            // Both locations start as NLLocation invalid locations rather than null. Code reading
            // them should test for that state instead of for null.
            MeasuredLoc = NLLocation.GetInvalidLoc();
            TargetLoc = NLLocation.GetInvalidLoc();
            // A new shot takes part in calculations, and in both its horizontal and vertical
            // components, until a caller clears these flags. AngleOnly, PositionRawData, PrismInfo
            // and DRTargetOffset are not set here. They keep the language defaults: false, null
            // and 0.
            UseInCalc = true;
            UseHD = true;
            UseVD = true;


        }
    }


} // end of namespace
