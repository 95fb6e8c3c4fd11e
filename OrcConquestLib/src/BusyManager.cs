/*
 * Keeps a timed busy flag. SetBusy stores an expiry time, IsTimedBusy reports busy until that time
 * passes and then clears the flag itself, and ClearBusy ends it early. Each step is logged with
 * the caller's name.
 */
using System;

namespace OrcConquestLib
{
    public class BusyManager
    {
        public const int SecondsAutoClear = 1;
        public const int MilliSecondsAutoClear = 500;
        /// <summary>
        /// Expiry moment in local time, or null when not busy.
        /// </summary>
        public DateTime? Busy;
        public int MsInterval;

        public BusyManager()
        {
            this.Busy = null;
            MsInterval = 0;
        }
        public void SetBusy(string aCaller, int aMs)
        {
            this.MsInterval = aMs;
            // Splits the milliseconds for the TimeSpan constructor: 1500 becomes 1 second and 500
            // ms.
            int sec = aMs / 1000;
            int msLeft = aMs % 1000;
            this.Busy = DateTime.Now + new TimeSpan(0, 0, 0, sec, msLeft);
            logger.Info(aCaller + ": SetBusy: " + aMs.ToString() + "ms, expires at " + MsString(Busy));
        }
        public void ClearBusy(string aCaller)
        {
            logger.Info(aCaller + ": ClearBusy, cleared busy flag");
            this.Busy = null;
            MsInterval = 0;
        }

        public bool IsTimedBusy(string aCaller)
        {
            if (this.Busy.HasValue)
            {
                DateTime dtNow = DateTime.Now;
                if (dtNow > this.Busy) 
                {
                    logger.Info(aCaller + ": IsTimedBusy: Lock timeout override (Was=" + MsString(Busy) + ", interval=" + MsInterval.ToString() + "ms)");
                    Busy = null;
                    return false;
                }

                logger.Info(aCaller + "IsTimedBusy: Locked (Busy=" + MsString(Busy) + ", interval=" + MsInterval.ToString() + "ms)");
                return true;
            }

            return false;
        }

        public string MsString()
        {
            return MsString(Busy);
        }
        public static string MsString(DateTime? aDt)
        {
            if (!aDt.HasValue)
            {
                return "null";
            }
            // FFF drops trailing zeros, so 12:00:01.500 prints as 12:00:01.5.
            return aDt.Value.ToString("HH:mm:ss.FFF");
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
