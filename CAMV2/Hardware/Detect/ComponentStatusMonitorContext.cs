/*
 * Keeps one process-wide status record that collects CPU and GPU temperatures grouped by load
 * band. Both the Status property and Update call Ensure, which creates the record on first use
 * with the host name, a UTC start time and empty lists. Update takes a MyComputer snapshot and
 * runs UpdateCPU, then UpdateGPU. Each of these picks a band from 0 to 3 by load, then either adds
 * a new entry for that band or blends the new temperature into the stored one. Readings with a
 * temperature of zero or below are dropped.
 */
using System;
using System.Linq;
using CAMV2.Core.XMLRecord;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Hardware.Detect {
  public static class ComponentStatusMonitorContext {
    private static ComponentStatus _status = null;

    /// <summary>
    /// Calls Ensure first, so the record is never null when returned.
    /// </summary>
    public static ComponentStatus Status {
      get {
        Ensure();
        return _status;
      }
    }

    /// <summary>
    /// Builds the record only once, so RecordTime_Start keeps the time of the first access, and
    /// later calls reuse the same lists.
    /// </summary>
    private static void Ensure() {
      if (_status == null)
        _status = new ComponentStatus {
          HostName = LoginAccountAPI.HostName,
          RecordTime_Start = DateTime.UtcNow,
          CPU = new System.Collections.Generic.List<ComponentState>(),
          GPU = new System.Collections.Generic.List<ComponentState>()
        };
    }

    /// <summary>
    /// Averages Load and Temperature over all CPUs in the snapshot. A null or empty CPU list leaves
    /// the record unchanged. A new entry takes its name from the first CPU only.
    /// </summary>
    private static void UpdateCPU(MyComputer data) {
      if (data.CPUs != null && data.CPUs.Any()) {
        var loadAve = data.CPUs.Average(a => a.Load);
        var temperatureAve = data.CPUs.Average(a => a.Temperature);
        ComponentState tempS = null;
        if (temperatureAve <= 0)
          return;
        // Load bands: below 10 is level 0, 10 up to 30 is level 1, 30 up to 80 is level 2, and 80
        // or more is level 3. For example, a load of 45 goes to level 2.
        if (loadAve < 10) {
          tempS = _status.CPU.Where(a => a.Level == 0).FirstOrDefault();
          // Halves the old value and the new reading together, so the newest reading always
          // carries half the weight. For example, a stored 50 with a reading of 60 gives 55, and a
          // further reading of 70 gives 62.5.
          if (tempS != null)
            tempS.Temperature = (tempS.Temperature + temperatureAve) / 2d;
          else
            _status.CPU.Add(new ComponentState {
              Level = 0,
              Name = data.CPUs[0].Name,
              Temperature = temperatureAve
            });
        } else if (loadAve < 30) {
          tempS = _status.CPU.Where(a => a.Level == 1).FirstOrDefault();
          if (tempS != null)
            tempS.Temperature = (tempS.Temperature + temperatureAve) / 2d;
          else
            _status.CPU.Add(new ComponentState {
              Level = 1,
              Name = data.CPUs[0].Name,
              Temperature = temperatureAve
            });
        } else if (loadAve < 80) {
          tempS = _status.CPU.Where(a => a.Level == 2).FirstOrDefault();
          if (tempS != null)
            tempS.Temperature = (tempS.Temperature + temperatureAve) / 2d;
          else
            _status.CPU.Add(new ComponentState {
              Level = 2,
              Name = data.CPUs[0].Name,
              Temperature = temperatureAve
            });
        } else {
          tempS = _status.CPU.Where(a => a.Level == 3).FirstOrDefault();
          if (tempS != null)
            tempS.Temperature = (tempS.Temperature + temperatureAve) / 2d;
          else
            _status.CPU.Add(new ComponentState {
              Level = 3,
              Name = data.CPUs[0].Name,
              Temperature = temperatureAve
            });
        }
      }
    }

    private static void UpdateGPU(MyComputer data) {
      // Only the first GPU is used; its CoreLoad serves as the load and any further GPUs are
      // ignored.
      if (data.GPUs.Length > 0 && data.GPUs[0] != null) {
        var loadAve = data.GPUs[0].CoreLoad;
        var temperatureAve = (data.GPUs[0].Temperature);
        ComponentState tempS = null;
        if (temperatureAve <= 0)
          return;
        // Uses the same four load bands and the same halving blend as the CPU path.
        if (loadAve < 10) {
          tempS = _status.GPU.Where(a => a.Level == 0).FirstOrDefault();
          if (tempS != null)
            tempS.Temperature = (tempS.Temperature + temperatureAve) / 2d;
          else
            _status.GPU.Add(new ComponentState {
              Level = 0,
              Name = data.GPUs[0].Name,
              Temperature = temperatureAve
            });
        } else if (loadAve < 30) {
          tempS = _status.GPU.Where(a => a.Level == 1).FirstOrDefault();
          if (tempS != null)
            tempS.Temperature = (tempS.Temperature + temperatureAve) / 2d;
          else
            _status.GPU.Add(new ComponentState {
              Level = 1,
              Name = data.GPUs[0].Name,
              Temperature = temperatureAve
            });
        } else if (loadAve < 80) {
          tempS = _status.GPU.Where(a => a.Level == 2).FirstOrDefault();
          if (tempS != null)
            tempS.Temperature = (tempS.Temperature + temperatureAve) / 2d;
          else
            _status.GPU.Add(new ComponentState {
              Level = 2,
              Name = data.GPUs[0].Name,
              Temperature = temperatureAve
            });
        } else {
          tempS = _status.GPU.Where(a => a.Level == 3).FirstOrDefault();
          if (tempS != null)
            tempS.Temperature = (tempS.Temperature + temperatureAve) / 2d;
          else
            _status.GPU.Add(new ComponentState {
              Level = 3,
              Name = data.GPUs[0].Name,
              Temperature = temperatureAve
            });
        }
      }
    }

    public static void Update(MyComputer data) {
      // Ensure runs first because UpdateCPU and UpdateGPU use _status directly and do not create
      // it themselves.
      Ensure();
      UpdateCPU(data);
      UpdateGPU(data);
    }
  }
}
