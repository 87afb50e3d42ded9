/*
 * Builds devices for the tests the way the host does and cleans up after them. Create records each
 * device, and Activate first clears the simulated PLC memory and asserts that activation returns
 * 0. Dispose stops the motion thread of every recorded device and deactivates those still active.
 * It then writes back the original bytes of each map file a test replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aurora.Api;
using AuroraPLC;
using PlcDrivers;
using Xunit;

// Tests share DATA_PATH, static state and the simulated PLC memory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AuroraPLC.Tests
{
    /// <summary>
    /// Creates and activates devices as the host does, and deactivates them and restores any map
    /// file a test replaced when the test ends.
    /// </summary>
    public abstract class PlcTestBase : IDisposable
    {
        private readonly List<PLCBase> _devices = new List<PLCBase>();
        private readonly Dictionary<string, byte[]> _replacedFiles = new Dictionary<string, byte[]>();

        protected PLCBase Create(string link = "melsec", bool isSimul = true)
        {
            // Any link other than "mx" gives a MELSECNet device.
            PLCBase plc = link == "mx" ? new PLCMxComponent("PLC", isSimul) : (PLCBase)new PLCMelsecNet("PLC", isSimul);
            _devices.Add(plc);
            return plc;
        }

        protected static IDeviceConfig DefaultConfig(PLCBase plc) => plc is PLCMxComponent
            ? (IDeviceConfig)PLCMxComponentConfig.GetDefaultConfig()
            : PLCMelsecNetConfig.GetDefaultConfig();

        protected PLCBase Activate(string link = "melsec", bool isSimul = true)
        {
            SimulatedPlc.Clear();
            var plc = Create(link, isSimul);
            Assert.Equal(0, plc.Activate(DefaultConfig(plc)));
            return plc;
        }

        /// <summary>Waits until a whole update cycle has run after the call.</summary>
        protected static void WaitCycles(PLCBase plc)
        {
            // The first wait may end on a cycle that began before the call, so only the second one
            // guarantees a full cycle after it.
            Assert.True(plc.WaitAtLeastOneCycle(2000, out _));
            Assert.True(plc.WaitAtLeastOneCycle(2000, out _));
        }

        private static string MapFilePath(string name) => Path.Combine("External", "PLC", $"PLC_DeviceMap_{name}.csv");

        protected void ReplaceMapFile(string name, params string[] lines)
        {
            string path = MapFilePath(name);
            // Only the first replacement of a path saves its bytes, so repeated replacements still
            // restore the file as it was before the test; a missing file throws here.
            if (!_replacedFiles.ContainsKey(path)) _replacedFiles[path] = File.ReadAllBytes(path);
            File.WriteAllLines(path, lines);
        }

        protected void RemoveMapFile(string name)
        {
            // Replacing first records the original bytes, so Dispose writes the file back even
            // though it is deleted here.
            ReplaceMapFile(name);
            File.Delete(MapFilePath(name));
        }

        public virtual void Dispose()
        {
            foreach (var plc in _devices)
            {
                plc.StopPLCMotionThread();
                // A device whose activation failed still has its thread stopped but is not
                // deactivated.
                if (plc.IsActivated) plc.Deactivate();
            }
            foreach (var file in _replacedFiles)
                File.WriteAllBytes(file.Key, file.Value);
        }
    }
}
