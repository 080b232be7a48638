/*
 * Grants fuel over real time: one unit per refill interval, counted from a saved anchor timestamp,
 * up to the inventory capacity. Minutes that fall inside a boost window count faster. The
 * constructor loads the anchor, the boost start and the timer type from SaveManager.
 * OnFuelFundsChanged restarts the anchor when fuel first drops below capacity, and
 * UpdateFuelReward awards whole intervals and moves the anchor forward by what they used.
 * GetRemaingTimeToRewardInSeconds calls UpdateFuelReward before measuring, so callers see the
 * timer after any pending award. Timestamps come from ValidatedTimeHelper.CurrentTime and are
 * stored with the invariant culture.
 */
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using System;
using System.Globalization;
using UnityEngine;

public class FuelRewardObserver
{
    /// <summary>
    /// Keys for SaveManager. Only the boost start is stored, and its end is rebuilt from the timer
    /// type and the current config.
    /// </summary>
    private class Serialization
    {
        public const string LAST_REFUEL_TIME_STAMP = "LastRefuelTimeStamp";
        public const string FASTER_REFUEL_ACTIVE_TIME = "FasterRefuelStart";
        public const string FASTER_REFUEL_TIMER_TYPE = "TimerType";
    }

    public enum eTimerType 
    {
        NONE,
        AD_TIMER_BOOST,
        PURCHASE_TIMER_BOOST
    }

    private const float SECONDS_IN_MINUTE = 60;
    private const float MINUTE_IN_HOUR = 60;

    /// <summary>
    /// True only while the boost end, which Load rebuilds from the saved start, is still ahead of
    /// the current time.
    /// </summary>
    public bool IsFasterRefillActive
    {
        get { return m_FasterRefuelEnd > ValidatedTimeHelper.CurrentTime; }
    }

    private DateTime m_NextRewardTimeStamp;
    /// <summary>
    /// Anchor from which refill intervals are counted. It moves to now when fuel leaves full, and
    /// GiveFuel pushes it forward after each award.
    /// </summary>
    private DateTime m_LastRefuelTimeStamp;
    private DateTime m_FasterRefuelStart;
    private DateTime m_FasterRefuelEnd;
    private FuelRewardObserver.eTimerType m_TimerType;
    private FuelConfiguration m_FuelConfig;
    /// <summary>
    /// A value of -1 means the amount has not been read yet. Otherwise it holds the last value seen
    /// by Load or OnFuelFundsChanged, which UpdateFuelReward uses without reading it again.
    /// </summary>
    private int m_CurrentFuelAmount = -1;

    public FuelRewardObserver()
    {
        m_FuelConfig = FuelDataManager.Instance.FuelConfig;

        Load();
    }

    /// <summary>
    /// Starts a new boost at the current time and replaces any running one rather than extending
    /// it. NONE still gives the default 60-minute window.
    /// </summary>
    public void StartFasterRefuel(FuelRewardObserver.eTimerType timerType)
    {
        m_TimerType = timerType;
        float minutes = GetFasterRefuelDurationInMinutes(timerType);

        m_FasterRefuelStart = ValidatedTimeHelper.CurrentTime;
        m_FasterRefuelEnd = m_FasterRefuelStart.AddMinutes(minutes);

        SaveManager.Instance.Save(Serialization.FASTER_REFUEL_ACTIVE_TIME, m_FasterRefuelStart.ToString(CultureInfo.InvariantCulture));
        SaveManager.Instance.Save(Serialization.FASTER_REFUEL_TIMER_TYPE, m_TimerType.ToString());
    }

    public void OnFuelFundsChanged()
    {
        float lastedFuelAmount = m_CurrentFuelAmount;
        m_CurrentFuelAmount = PlayerFunds.GetAmount<Fuel>();

        // If the funds was full and user used the fuel
        if (lastedFuelAmount >= m_FuelConfig.ActiveConfig.InventoryCapacity 
            && m_CurrentFuelAmount < m_FuelConfig.ActiveConfig.InventoryCapacity)
        {
            // Time spent sitting at full capacity doesn't count toward a refill. The interval
            // starts when fuel first drops below capacity, and later drops leave the anchor alone.
            m_LastRefuelTimeStamp = ValidatedTimeHelper.CurrentTime;
            SaveManager.Instance.Save(Serialization.LAST_REFUEL_TIME_STAMP, 
                m_LastRefuelTimeStamp.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Returns 1 normally, or 1 + FasterRefillInPercentage / 100 during a boost. With 50 percent
    /// that gives 1.5.
    /// </summary>
    public float GetTimerSpeed()
    {
        float speed = 1f;
        if (IsFasterRefillActive)
        {
            // extra refill goes as percentage speed.
            float percentExtra = m_FuelConfig.ActiveConfig.FasterRefillInPercentage;
            speed += percentExtra / 100f;
        }

        return speed;
    }

    public float GetRemaingTimeToRewardInSeconds()
    {
        UpdateFuelReward(); // update if need

        // Remaining time is measured in real minutes from the anchor and clamped at zero. Boost
        // speed isn't applied here; GetTimerSpeed reports it separately.
        m_NextRewardTimeStamp = m_LastRefuelTimeStamp.AddMinutes(m_FuelConfig.ActiveConfig.RefillIntervalInMinutes);
        float minutesRemaingToReward = (float)(m_NextRewardTimeStamp - ValidatedTimeHelper.CurrentTime).TotalMinutes;
        return Mathf.Max(0f, minutesRemaingToReward) * SECONDS_IN_MINUTE;
    }

    public void UpdateFuelReward()
    {
        if (m_CurrentFuelAmount < 0)
        {
            m_CurrentFuelAmount = PlayerFunds.GetAmount<Fuel>();
        }

        // Missing fuel caps the award. At or above capacity nothing is computed and the anchor
        // stays where it is.
        int fuelToGive = Mathf.Max(0, m_FuelConfig.ActiveConfig.InventoryCapacity - m_CurrentFuelAmount);

        if (fuelToGive > 0)
        {
            float minutesSinceLaststRefuel = GetTimeSinceLastRefuel();
            // Compute extra minutes
            float extraDuration = GetDurationOfFasterFuelInMinutes(m_LastRefuelTimeStamp, ValidatedTimeHelper.CurrentTime);
            float multiplierExtra = (1f + m_FuelConfig.ActiveConfig.FasterRefillInPercentage / 100f);
            // Boosted minutes count multiplier times. With 50 percent, 60 minutes elapsed of which
            // 20 are boosted gives 40 + 20 × 1.5 = 70 effective minutes.
            float currentDurationLasted = (minutesSinceLaststRefuel - extraDuration) + (extraDuration * multiplierExtra);
            int count = GetNumberOfFuelToAward(currentDurationLasted, fuelToGive);

            if (count > 0)
            {
                GiveFuel(count, extraDuration);
            }
        }
    }

    /// <summary>
    /// Applies the same boost scaling as UpdateFuelReward to any span. For example, 60 minutes with
    /// 20 boosted at 50 percent gives 70 minutes, returned as 4200 seconds. The scaling is skipped
    /// when the boost ended at or before start.
    /// </summary>
    public float GetElapsedTimeInSeconds(DateTime start, DateTime end)
    {
        float minutes = (float)(end - start).TotalMinutes;

        if (m_FasterRefuelEnd > start)
        {
            float extraDuration = GetDurationOfFasterFuelInMinutes(start, end);
            float multiplierExtra = (1f + m_FuelConfig.ActiveConfig.FasterRefillInPercentage / 100f);
            minutes = (minutes - extraDuration) + (extraDuration * multiplierExtra);
        }

        return minutes * SECONDS_IN_MINUTE;
    }
	
    private float GetTimeSinceLastRefuel()
    {
        return (float)(ValidatedTimeHelper.CurrentTime - m_LastRefuelTimeStamp).TotalMinutes;
    }

    /// <summary>
    /// Overlap in minutes between start..end and the boost window. With start 10:00, boost
    /// 10:20–10:50 and end 11:00, the end offset of 50 minus the start offset of 20 gives 30. A
    /// boost that began before start clamps the start offset to 0, and an end before the boost
    /// begins clamps the negative result to 0.
    /// </summary>
    private float GetDurationOfFasterFuelInMinutes(DateTime start, DateTime end)
    {
        if (m_FasterRefuelEnd > start)
        {
            DateTime currentEnd = end < m_FasterRefuelEnd ? end : m_FasterRefuelEnd;
            double startOffset = Math.Max(0, (m_FasterRefuelStart - start).TotalMinutes);
            double endOffset = Math.Max(0, (currentEnd - start).TotalMinutes);
            double duration = endOffset - startOffset;
            return (float)Math.Max(0, duration);
        }
        else
        {
            return 0;
        }
    }

    private int GetNumberOfFuelToAward(double durationInMinutes, int max = 0)
    {
        // compute how many to give
        int count = (int)durationInMinutes / m_FuelConfig.ActiveConfig.RefillIntervalInMinutes;

        // A max of zero or less means no cap.
        if (max > 0)
        {
            count = Mathf.Min(count, max);
        }

        return count;
    }

    private void GiveFuel(int amount, float minutesOfFasterRefuel)
    {
        // Modify last refill
        float percentMultiplier = m_FuelConfig.ActiveConfig.FasterRefillInPercentage / 100f;

        float totalRefillMinutes = m_FuelConfig.ActiveConfig.RefillIntervalInMinutes * amount;
        // Moves the anchor by the whole intervals awarded, minus the extra minutes the boost
        // added. With a 30-minute interval, a 100 percent boost and 20 boosted minutes, the
        // effective time is 40 minutes, one unit is given, and the anchor moves 30 − 1 × 20 = 10
        // minutes.
        float offset = totalRefillMinutes - percentMultiplier * minutesOfFasterRefuel;

        m_LastRefuelTimeStamp = m_LastRefuelTimeStamp.AddMinutes(offset);

        SaveManager.Instance.Save(Serialization.LAST_REFUEL_TIME_STAMP, m_LastRefuelTimeStamp.ToString(CultureInfo.InvariantCulture));

        // give real time check fuel
        PlayerFunds.GiveCurrency<Fuel>("TimeRecharge", amount);
    }

    /// <summary>
    /// NONE falls back to 60 minutes. The two boost types read hour counts from the config and
    /// convert them to minutes.
    /// </summary>
    private float GetFasterRefuelDurationInMinutes(FuelRewardObserver.eTimerType type)
    {
        float durationInMinutes = MINUTE_IN_HOUR; // Default is 1 hour

        if (type == eTimerType.AD_TIMER_BOOST)
        {
            durationInMinutes = m_FuelConfig.ActiveConfig.FasterRefillDuration * MINUTE_IN_HOUR;
        }
        else if (type == eTimerType.PURCHASE_TIMER_BOOST)
        {
            durationInMinutes = m_FuelConfig.ActiveConfig.UpsellFasterRefillDurationHours * MINUTE_IN_HOUR;
        }

        return durationInMinutes;
    }

    private void Load()
    {
        string lastRefuel = SaveManager.Instance.Load(Serialization.LAST_REFUEL_TIME_STAMP, string.Empty);
        if (!string.IsNullOrEmpty(lastRefuel))
        {
            m_LastRefuelTimeStamp = DateTime.Parse(lastRefuel, CultureInfo.InvariantCulture);
        }
        else
        {
            // A first run with no saved anchor starts counting from now and saves that value, so
            // no fuel is owed for earlier time.
            m_LastRefuelTimeStamp = ValidatedTimeHelper.CurrentTime;
            SaveManager.Instance.Save(Serialization.LAST_REFUEL_TIME_STAMP, 
                m_LastRefuelTimeStamp.ToString(CultureInfo.InvariantCulture));
        }

        string timerType = SaveManager.Instance.Load(Serialization.FASTER_REFUEL_TIMER_TYPE, string.Empty);
        if (!string.IsNullOrEmpty(timerType))
        {
            // Enum.Parse throws if the stored name matches no member of eTimerType.
            m_TimerType = (eTimerType)Enum.Parse(typeof(eTimerType), timerType);
        }
        else
        {
            m_TimerType = eTimerType.NONE;
        }

        string fasterRefuel = SaveManager.Instance.Load(Serialization.FASTER_REFUEL_ACTIVE_TIME, string.Empty);
        if (!string.IsNullOrEmpty(fasterRefuel) && m_TimerType != eTimerType.NONE)
        {
            m_FasterRefuelStart = DateTime.Parse(fasterRefuel, CultureInfo.InvariantCulture);
            // The end is rebuilt from the saved start using the current config duration.
            m_FasterRefuelEnd = m_FasterRefuelStart.AddMinutes(GetFasterRefuelDurationInMinutes(m_TimerType));
        }
        else
        {
            // With no saved boost, the window sits entirely in the past and ends an hour ago.
            // IsFasterRefillActive is then false, and any span starting after that end has zero
            // overlap.
            m_FasterRefuelEnd = ValidatedTimeHelper.CurrentTime.AddHours(-1d);
            m_FasterRefuelStart = m_FasterRefuelEnd.AddMinutes(-GetFasterRefuelDurationInMinutes(m_TimerType));
        }

        m_CurrentFuelAmount = PlayerFunds.GetAmount<Fuel>();
    }
}
