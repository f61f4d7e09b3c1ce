/*
 * Groups named int constants into enumerations, each member with an explicit value. A raw int
 * therefore converts by number alone. A cast from an int that no member holds still succeeds,
 * giving an unnamed value for which Enum.IsDefined returns false.
 */
namespace NativeAdapter
{
    public enum BodyTempType
    {
        UNKNOWN = 0,
        BODY = 1,
        AXILLA = 2,
        EAR = 3,
        FINGER = 4,
        GIT = 5,
        ORAL = 6,
        RECT = 7,
        TOE = 8,
        TYMP = 9
    }

    /// <summary>
    /// ContactDetected is 0, so a field that is never assigned reads as ContactDetected, not
    /// ContactStatusUnknown.
    /// </summary>
    public enum NetContactStatus
    {
        ContactDetected = 0,
        ContactNotDetected = 1,
        ContactStatusUnknown = 2
    }

    /// <summary>
    /// No member is 0, so default(NetDeviceType) has no name. The values are sparse: stepping from
    /// 4103 to 4201 visits 99 numbers, of which 94 are unnamed.
    /// </summary>
    public enum NetDeviceType
    {
        BLOOD_PRESSURE = 4103,
        BODY_THERMOMETER = 4104,
        BODY_WEIGHT = 4111,
        STEP_COUNTER = 4200,
        LAST_DEVICE = 4201
    }

    /// <summary>
    /// Members are spaced by 4, from 29216 to 29232, so a value such as 29218 matches none.
    /// NetMealCondition, NetSampleLoc and NetTester follow the same spacing.
    /// </summary>
    public enum NetHealth
    {
        GLU_HEALTH_MINOR = 29216,
        GLU_HEALTH_MAJOR = 29220,
        GLU_HEALTH_MENSES = 29224,
        GLU_HEALTH_STRESS = 29228,
        GLU_HEALTH_NONE = 29232
    }

    public enum NetMealCondition
    {
        GLU_MEAL_PREPRANDIAL = 29260,
        GLU_MEAL_POSTPRANDIAL = 29264,
        GLU_MEAL_FASTING = 29268,
        GLU_MEAL_CASUAL = 29272
    }

    /// <summary>
    /// Contiguous from 1000 to 1017, so value − 1000 gives a 0-based index; for example, ACT_WALK
    /// 1017 gives 17.
    /// </summary>
    public enum NetPedometerAction
    {
        ACT_AMB = 1000,
        ACT_REST = 1001,
        ACT_MOTOR = 1002,
        ACT_LYING = 1003,
        ACT_SLEEP = 1004,
        ACT_PHYS = 1005,
        ACT_SUS_PHYS = 1006,
        ACT_UNKNOWN = 1007,
        ACT_MULTIPLE = 1008,
        ACT_MONITOR = 1009,
        ACT_SKI = 1010,
        ACT_RUN = 1011,
        ACT_BIKE = 1012,
        ACT_STAIR = 1013,
        ACT_ROW = 1014,
        ACT_HOME = 1015,
        ACT_WORK = 1016,
        ACT_WALK = 1017
    }

    public enum NetSampleLoc
    {
        GLU_SAMPLELOCATION_FINGER = 29240,
        GLU_SAMPLELOCATION_AST = 29244,
        GLU_SAMPLELOCATION_EARLOBE = 29248,
        GLU_SAMPLELOCATION_CTRLSOLUTION = 29252
    }

    public enum NetSensorLocation
    {
        LocationOther = 0,
        LocationChest = 1,
        LocationWrist = 2,
        LocationFinger = 3,
        LocationHand = 4,
        LocationEar = 5,
        LocationFoot = 6,
        LocationUnknown = 7
    }

    public enum NetTester
    {
        GLU_TESTER_SELF = 29280,
        GLU_TESTER_HCP = 29284,
        GLU_TESTER_LAB = 29288
    }

    /// <summary>
    /// Matches BodyTempType number for number from 0 to 9, so
    /// (NetThermometerType)(int)BodyTempType.EAR gives Ear (3).
    /// </summary>
    public enum NetThermometerType
    {
        Unknown = 0,
        Body = 1,
        Axilla = 2,
        Ear = 3,
        Finger = 4,
        Git = 5,
        Oral = 6,
        Rect = 7,
        Toe = 8,
        Tymp = 9
    }

    public enum NetWindowEvent
    {
        HdpWindowMinimized = 5377,
        HdpWindowNormalized = 5378,
        HdpWindowClosed = 5379,
        HdpWindowCreated = 5380
    }

    /// <summary>
    /// No member is 0, and the values run unevenly from 512 to 16787, so default(UnitType) has no
    /// name.
    /// </summary>
    public enum UnitType
    {
        DIM_DIMLESS = 512,
        DIM_PERCENT = 544,
        DIM_ANG_DEG = 736,
        DIM_X_M = 1280,
        DIM_CENTI_M = 1297,
        DIM_X_FOOT = 1344,
        DIM_INCH = 1376,
        DIM_MILLI_L = 1618,
        DIM_X_G = 1728,
        DIM_KILO_G = 1731,
        DIM_MILLI_G = 1746,
        DIM_LB = 1760,
        DIM_KG_PER_M_SQ = 1952,
        DIM_MILLI_G_PER_DL = 2130,
        DIM_MIN = 2208,
        DIM_HR = 2240,
        DIM_DAY = 2272,
        DIM_YR = 2368,
        DIM_BEAT_PER_MIN = 2720,
        DIM_RESP_PER_MIN = 2784,
        DIM_KILO_PASCAL = 3843,
        DIM_MMHG = 3872,
        DIM_X_JOULES = 3968,
        DIM_X_WATT = 4032,
        DIM_FAHR = 4416,
        DIM_MILLI_MOLE_PER_L = 4722,
        DIM_DEGC = 6048,
        DIM_X_M_PER_MIN = 6560,
        DIM_X_STEP = 6656,
        DIM_X_FOOT_PER_MIN = 6688,
        DIM_X_INCH_PER_MIN = 6720,
        DIM_X_STEP_PER_MIN = 6752,
        DIM_X_CAL = 6784,
        DIM_RPM = 6816,
        DIM_X_KILO_CAL = 16784,
        DIM_X_KILO_JOULES = 16785,
        DIM_X_SEC = 16786,
        DIM_X_MILLI_SEC = 16787
    }
}
