using System;
using System.Linq;
using Aurora.Api;
using AuroraPLC;
using PlcDrivers;

/// <summary>
/// Does the host's part: creates the device for the link named on the command line (melsec or
/// mx, and sim for simulation), activates it, runs an update cycle, prints what went each way and
/// deactivates it.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        bool isSimul = args.Contains("sim");
        PLCBase plc;
        IDeviceConfig config;
        if (args.Contains("mx"))
        {
            plc = new PLCMxComponent("PLC", isSimul);
            config = PLCMxComponentConfig.GetDefaultConfig();
        }
        else
        {
            plc = new PLCMelsecNet("PLC", isSimul);
            config = PLCMelsecNetConfig.GetDefaultConfig();
        }

        // The PLC's side: an input bit and word for the device to read.
        SimulatedPlc.SetBit('B', 0x0000, true);
        SimulatedPlc.SetWord('W', 0x0000, 4321);

        int ret = plc.Activate(config);
        if (ret != 0)
        {
            Console.WriteLine($"Activate failed: {ret}");
            return 1;
        }

        plc.WriteBit(0, true, PLCBase.ePLCDevice.B);
        plc.WriteWord(0, 1234, PLCBase.ePLCDevice.W);
        plc.WaitWriteBitUpdateUntil(1, 1000, out _);

        Console.WriteLine($"{plc.NetworkType}{(isSimul ? " (simulation)" : "")}");
        Console.WriteLine($"PLC holds: B0100 = {SimulatedPlc.GetBit('B', 0x0100)}, W0100 = {SimulatedPlc.GetWord('W', 0x0100)}");
        Console.WriteLine($"Read inputs: B0000 = {plc.ReadBit(0).Item2}, W0000 = {plc.ReadWord(0).value}");

        plc.Deactivate();
        var info = plc.PLCUpdatorInfo;
        Console.WriteLine($"Update cycles: {info.NumberOfUpdateCycle}, fails RB/WB/RW/WW: {info.NumberOfRBFail}/{info.NumberOfWBFail}/{info.NumberOfRWFail}/{info.NumberOfWWFail}, reconnections: {info.NumberOfReconnection}");
        return 0;
    }
}
