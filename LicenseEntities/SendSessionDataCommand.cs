/*
 * Serializable Command reporting a session: a user Guid, start and end times, three int run
 * counters and a list of CalculationData strings.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class SendSessionDataCommand : Command
  {
    public Guid UserGUID { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public int VerificationRuns { get; set; }

    public int MachineSimulationRuns { get; set; }

    public int NCOutputRuns { get; set; }

    public List<string> CalculationData { get; set; }
  }
}
