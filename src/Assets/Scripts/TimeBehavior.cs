/*
 * Runs a day–night clock in hourOfDay, from 0 to 24. Each half of the clock, 6–18 and 18–6, takes
 * the configured number of minutes. ProcessServerTime can realign the clock from a server
 * timestamp in milliseconds.
 */
using UnityEngine;

public class TimeBehavior : MonoBehaviour
{
  public float hourOfDay = 0;
  public float dayCycleInMinutes = 1;
  public float nightCycleInMinutes = 1;


  public float fractionOfDay
  {
    get
    {
      return hourOfDay / 24;
    }
  }


  void Update()
  {
    if (hourOfDay >= 6 && hourOfDay < 18)
    {
      // Twelve hours pass in cycle minutes × 60 seconds, so a one-minute cycle advances 0.2 hours
      // per second.
      hourOfDay += Time.deltaTime * 12 / (dayCycleInMinutes * 60);
    }
    else
    {
      hourOfDay += Time.deltaTime * 12 / (nightCycleInMinutes * 60);
    }

    if (hourOfDay >= 24)
    {
      hourOfDay = 0;
    }
  }


  public void ProcessServerTime(long serverTime)
  {
    double serverSeconds = serverTime / 1000.0;

    float cyclesInMinutes = dayCycleInMinutes + nightCycleInMinutes;
    // Game seconds per real second. With both cycles at 1 minute this is 720, so a timestamp of
    // 60000 ms gives 43200 game seconds, which is half a day.
    float minecraftRate = 24f * 60f / cyclesInMinutes;
    double minecraftTime = serverSeconds * minecraftRate;
    double totalDays = minecraftTime / 86400;

    float fractionInMinecraftTime = (float)(totalDays - (long)totalDays);
    float dayCycleFraction = dayCycleInMinutes / cyclesInMinutes;
    float nightCycleFraction = nightCycleInMinutes / cyclesInMinutes;

    // The first part of each game day, sized by the day share, maps to 0–12 and the rest to 12–24.
    // The result is shifted by 6 so that day starts at hour 6. In the half-day example the
    // fraction equals the day share, which gives 12 and then hour 18.
    if (fractionInMinecraftTime >= 0 && fractionInMinecraftTime < dayCycleFraction)
    {
      hourOfDay = Mathf.Lerp(0, 12, fractionInMinecraftTime / dayCycleFraction);
    }
    else
    {
      float pastDayFraction = fractionInMinecraftTime - dayCycleFraction;
      hourOfDay = Mathf.Lerp(12, 24, pastDayFraction / nightCycleFraction);
    }
    hourOfDay = (hourOfDay + 6) % 24;
  }
}
