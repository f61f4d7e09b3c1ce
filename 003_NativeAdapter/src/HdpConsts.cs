/*
 * Groups integer codes as public static fields: a block of HDP_UPDATE codes, a block of
 * Le-prefixed codes, and three counts that limit data items, sessions and sub-sessions. Being
 * static fields rather than const, the values are read at run time instead of being compiled into
 * callers.
 */
namespace NativeAdapter
{
    public class HdpConsts
    {
        public static int HDP_UPDATE_DEV_STATUS  = 0x01001;//0x01001
        public static int HDP_UPDATE_BP_DATA     = 0x01002;//0x01002
        public static int HDP_UPDATE_BW_DATA     = 0x01003;//0x01003
        public static int HDP_UPDATE_CF_DATA     = 0x01004;//0x01004
        public static int HDP_UPDATE_TM_DATA     = 0x01005;//0x01005
        public static int HDP_UPDATE_GM_DATA     = 0x01006;//0x01006
        /// <summary>
        /// The HDP_UPDATE codes run from 0x01001 to 0x01008 and no field here holds 0x01007, so a
        /// new code must be checked against all of these.
        /// </summary>
        public static int HDP_UPDATE_HEART_RATE  = 0x01008;//0x01008

        public static int LeThermoIntervalRange  = 0x01100;//0x01100
        public static int LeThermoIntervalValue  = 0x01101;//0x01101
        public static int LeSetDataResponse      = 0x01102;

        public static int LeResetEnergyResponse  = 0x01103;
        /// <summary>
        /// These sit at 0x021xx and match the 0x011xx codes above by low byte, for example 0x02100
        /// beside 0x01100.
        /// </summary>
        public static int LeInquireIntervalRange = 0x02100;
        public static int LeInquireIntervalValue = 0x02101;

        public static int LeSetIntervalRange     = 0x02102;
        public static int LeResetEnergyValue     = 0x02103;

        /// <summary>
        /// These are plain counts, not codes like the fields above.
        /// </summary>
        public static int HDP_MAX_DATA_COUNT       = 64;
	    public static int HDP_MAX_SESSION_COUNT    = 4;
	    public static int HDP_MAX_SUB_SESSION_COUNT= 32;
    }
}
