/*
 * Holds one monitoring sample for a computer: its timestamp plus CPU, memory, storage and network
 * utilization readings.
 */
using System;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;

namespace LorreTro.RulesManagement
{
  public class MonitoringData
  {
    public Guid ComputerId;
    public DateTime TimeStamp;
    public int CpuUtilization;
    public int MemoryUtilization;
    public int StorageUtilization;
    public int NetworkUtilization;
  }
}
