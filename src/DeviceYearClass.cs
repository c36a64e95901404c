/*
 * Estimates a device's era as a year from the core count, CPU clock in MHz and system RAM in MB
 * that SystemInfo reports. Each reading maps to a year through fixed thresholds, unknown readings
 * are dropped, and CategorizeByYear returns the median of the remaining years, or CLASS_UNKNOWN
 * when none remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeviceYearClass : MonoSingletonAuto<DeviceYearClass>
{
  public static readonly int CLASS_UNKNOWN = -1;
  public static readonly int CLASS_2008 = 2008;
  public static readonly int CLASS_2009 = 2009;
  public static readonly int CLASS_2010 = 2010;
  public static readonly int CLASS_2011 = 2011;
  public static readonly int CLASS_2012 = 2012;
  public static readonly int CLASS_2013 = 2013;
  public static readonly int CLASS_2014 = 2014;

  private static void ConditionallyAdd(List<int> list, int value)
  {
    if (value != CLASS_UNKNOWN)
      list.Add(value);
  }

  public static int CategorizeByYear()
  {
    List<int> years = new List<int>();
    ConditionallyAdd(years, GetNumCoresYear());
    ConditionallyAdd(years, GetClockSpeedYear());
    ConditionallyAdd(years, GetRamYear());
    if (years.Count <= 0)
      return CLASS_UNKNOWN;
    years.Sort();
    // An odd count takes the middle year, so 2008, 2011 and 2012 give 2011.
    if ((years.Count & 1) == 1)
      return years[years.Count / 2];
    int index1 = years.Count / 2 - 1;
    // An even count averages the two middle years with integer division, so 2010 and 2013 give
    // 2010 + 3/2 = 2011.
    return years[index1] + (years[index1 + 1] - years[index1]) / 2;
  }

  private static int GetNumCoresYear()
  {
    int processorCount = SystemInfo.processorCount;
    if (processorCount < 1)
      return CLASS_UNKNOWN;
    if (processorCount == 1)
      return CLASS_2008;
    // Two or three cores map to 2011, four or more to 2012.
    return processorCount <= 3 ? CLASS_2011 : CLASS_2012;
  }

  private static int GetClockSpeedYear()
  {
    long frequency = (long) SystemInfo.processorFrequency;
    // A zero frequency counts as an unknown reading and is left out of the median.
    if (frequency == 0L)
      return CLASS_UNKNOWN;
    if (frequency <= 528L)
      return CLASS_2008;
    if (frequency <= 620L)
      return CLASS_2009;
    if (frequency <= 1020L)
      return CLASS_2010;
    if (frequency <= 1220L)
      return CLASS_2011;
    if (frequency <= 1520L)
      return CLASS_2012;
    return frequency <= 2020L ? CLASS_2013 : CLASS_2014;
  }

  private static int GetRamYear()
  {
    long memorySize = (long) SystemInfo.systemMemorySize;
    // Zero or negative memory sizes count as unknown readings.
    if (memorySize <= 0L)
      return CLASS_UNKNOWN;
    if (memorySize <= 192L)
      return CLASS_2008;
    if (memorySize <= 290L)
      return CLASS_2009;
    if (memorySize <= 512L)
      return CLASS_2010;
    if (memorySize <= 1024L)
      return CLASS_2011;
    if (memorySize <= 1536L)
      return CLASS_2012;
    return memorySize <= 2048L ? CLASS_2013 : CLASS_2014;
  }
}
