// Stand-in for the application framework that loads this plug-in (Aurora.Api): the device life
// cycle, the config interfaces, error codes, the console logger and the host's environment.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Aurora
{
    using Aurora.Api;

    public static class ApplicationExt
    {
        public static string CurLang { get; set; } = "en-US";
    }

    public interface IAuroraEnvironment
    {
        IDeviceEntry DeviceManager { get; }
        EventObservable EventObservable { get; }
    }

    /// <summary>The host's environment: its devices by id and its events.</summary>
    public class AuroraEnvironment : IAuroraEnvironment, IDeviceEntry
    {
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();

        public IDeviceEntry DeviceManager => this;
        public EventObservable EventObservable { get; } = new EventObservable();

        public Device this[string deviceId] => _devices.TryGetValue(deviceId, out var device) ? device : null;

        public void Add(Device device) => _devices[device.DeviceId] = device;
    }
}

namespace Aurora.Api
{
    public enum DeviceType { PLCSystem, Motor }

    public enum CommunicationType { Ethernet }

    public enum MMIError
    {
        ErrNone = 0,
        ErrRange = -2000,
        ErrPlcNotActivated = -7000,
        ErrPlcNotConnected = -17000,
    }

    public interface IConnConfig { }

    public interface IDeviceConfig
    {
        IConnConfig ConnConfig { get; set; }
    }

    public abstract class Device
    {
        public string DeviceId { get; protected set; }
        public DeviceType Type { get; protected set; }
        public bool IsSimul { get; protected set; }
        public CommunicationType CommType { get; protected set; }
        public bool IsCommError { get; protected set; }
        public bool IsActivated { get; private set; }

        public int Activate(IDeviceConfig config = null)
        {
            int ret = DoActivate(config);
            IsActivated = ret == 0;
            return ret;
        }

        public int Deactivate()
        {
            int ret = DoDeactivate();
            IsActivated = false;
            return ret;
        }

        protected abstract int DoActivate(IDeviceConfig config);
        protected abstract int DoDeactivate();
    }

    /// <summary>Writes its lines to the console.</summary>
    public class Logger
    {
        private readonly string _name;

        public Logger(string name) { _name = name; }

        public void I(string msg, string func) => Write("I", msg, func);
        public void W(string msg, string func) => Write("W", msg, func);
        public void E(string msg, string func) => Write("E", msg, func);
        public void V(string msg, string func) => Write("V", msg, func);

        private void Write(string level, string msg, string func) =>
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {_name}.{func}: {msg}");
    }

    public class EventBaseMessage
    {
        public string Name { get; set; }
        public object Param { get; set; }
    }

    /// <summary>Named events that the host raises.</summary>
    public class EventObservable
    {
        private readonly Subject<EventBaseMessage> _events = new Subject<EventBaseMessage>();

        public IObservable<EventBaseMessage> AsObservable(string name) => _events.Where(msg => msg.Name == name);

        public void Raise(string name, object param) => _events.OnNext(new EventBaseMessage { Name = name, Param = param });
    }

    public interface IDeviceEntry
    {
        Device this[string deviceId] { get; }
    }

}
