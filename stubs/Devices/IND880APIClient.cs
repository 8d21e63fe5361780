// Stand-in for IND880.Advance.APIClient, the Mettler-Toledo IND880 terminal's client for its local
// API server (127.0.0.1:19002), which can't be had here: the members ScaleProcess, GuiBaseForm and
// NetProcess call, over an in-process simulated terminal. Every client of one host:port sees the same
// terminal: two scales whose zero, tare and simulated load are kept as the calls set them, and IO
// boards that keep the levels set on them. The board members (GetLevel/SetLevel) and RemoteIOBoard
// are not known from the program and are this stand-in's own.
using System;
using System.Collections.Generic;
using IND880.Advance.APIClient.APIServiceIOReference;
using IND880.Advance.APIClient.APIServiceReference;

namespace IND880.Advance.APIClient
{
    public class APIClient : IDisposable
    {
        static readonly Dictionary<string, APIClient> servers = new Dictionary<string, APIClient>();
        readonly Terminal terminal;
        readonly IOManager ioManager;

        public APIClient(string host, int port)
        {
            lock (servers)
            {
                APIClient first;
                if (!servers.TryGetValue(host + ":" + port, out first))
                    servers[host + ":" + port] = first = this;
                terminal = first == this ? new Terminal(2) : first.terminal;
                ioManager = first == this ? new IOManager() : first.ioManager;
            }
        }

#pragma warning disable 67 // the in-process terminal neither fails nor stops
        public event EventHandler ServerConnectionFailed;
        public event EventHandler ServerStopping;
#pragma warning restore 67

        public bool IsConnected { get; private set; }
        public Terminal Terminal { get { return IsConnected ? terminal : null; } }
        public IOManager IOManager { get { return IsConnected ? ioManager : null; } }

        /// <summary>
        /// Returns true here without contacting any server, while the real client connects to the
        /// terminal's API server and can fail.
        /// </summary>
        public bool ConnectToServer(string clientInfo) { return IsConnected = true; }
        public bool ReConnectToServer() { return IsConnected = true; }
        public void DisconnectFromServer() { IsConnected = false; }
        public void Dispose() { IsConnected = false; }
    }

    public class Terminal
    {
        readonly Dictionary<int, Scale> scales = new Dictionary<int, Scale>();
        int current = 1;

        internal Terminal(int count)
        {
            for (int i = 1; i <= count; i++)
                scales[i] = new Scale(i);
        }

        public Dictionary<int, Scale> Scales { get { return scales; } }
        public Scale CurrentScale { get { return scales[current]; } }
        public Scale Scale(int scaleNo) { return scales[scaleNo]; }
        public TerminalSetting GetTerminalSetting() { return new TerminalSetting { CurrentScaleNo = current }; }
        /// <summary>
        /// Has an empty body in this stub, so the terminal's weight window does not change.
        /// </summary>
        public void SetWeightWindowStatus(WeightWindow window) { }

        public enumSwitchScaleResult SwitchCurrentScale(int scaleNo)
        {
            if (!scales.ContainsKey(scaleNo))
                return enumSwitchScaleResult.Failed;
            current = scaleNo;
            return enumSwitchScaleResult.Success;
        }
    }

    public class Scale
    {
        readonly object sync = new object();
        double zero, tare;

        internal Scale(int number)
        {
            ScaleNumber = number;
            Stable = true;
            Capacity = 60;
        }

        public int ScaleNumber { get; private set; }
        /// <summary>What lies on the platform, in kg (the simulation's input).</summary>
        public double SimulatedLoad { get; set; }
        public bool Stable { get; set; }
        public double Capacity { get; set; }

        double Gross { get { return Math.Round(SimulatedLoad - zero, 2); } }

        public ScaleWeightData GetScaleWeight()
        {
            lock (sync)
            {
                double gross = Gross;
                return new ScaleWeightData
                {
                    GrossWeight = Kg(gross),
                    TareWeight = Kg(tare),
                    NetWeight = Kg(Math.Round(gross - tare, 2)),
                    ScaleStatus = gross > Capacity ? enumScaleStaus.Overflow : gross < 0 ? enumScaleStaus.Underflow : enumScaleStaus.Normal,
                    ScaleWeighingMode = tare != 0 ? enumScaleWeighingMode.Net : enumScaleWeighingMode.Gross,
                    WeightStable = Stable
                };
            }
        }

        /// <summary>Zeroes the current gross; refused in motion or with a tare on.</summary>
        public enumZeroResult ZeroScale(int timeout)
        {
            lock (sync)
            {
                if (!Stable || tare != 0)
                    return enumZeroResult.Failed;
                zero = SimulatedLoad;
                return enumZeroResult.Success;
            }
        }

        /// <summary>Takes the gross as tare; refused in motion or below zero.</summary>
        public enumTareResult TareScale(int timeout)
        {
            lock (sync)
            {
                if (!Stable || Gross < 0)
                    return enumTareResult.Failed;
                tare = Gross;
                return enumTareResult.Success;
            }
        }

        public enumTareResult TareScale(Weight tareWeight)
        {
            lock (sync)
            {
                if (tareWeight.WeightValue < 0)
                    return enumTareResult.Failed;
                tare = Math.Round(tareWeight.WeightValue, 2);
                return enumTareResult.Success;
            }
        }

        public enumTareResult ClearTare()
        {
            lock (sync) tare = 0;
            return enumTareResult.Success;
        }

        static Weight Kg(double value)
        {
            return new Weight { WeightValue = value, Unit = enumWeightUnit.kg, Digitals = 2, Status = enumWeightStatus.Ready };
        }
    }

    public class IOManager
    {
        readonly Dictionary<byte, LocalIOBoard> local = new Dictionary<byte, LocalIOBoard>();
        readonly Dictionary<byte, LocalIOBoard> remote = new Dictionary<byte, LocalIOBoard>();

        public LocalIOBoard LocalIOBoard(byte slot) { return Board(local, slot); }
        public LocalIOBoard RemoteIOBoard(byte slot) { return Board(remote, slot); }

        static LocalIOBoard Board(Dictionary<byte, LocalIOBoard> boards, byte slot)
        {
            lock (boards)
            {
                LocalIOBoard b;
                if (!boards.TryGetValue(slot, out b))
                    boards[slot] = b = new LocalIOBoard();
                return b;
            }
        }
    }

    /// <summary>An IO board: each point keeps the level last set on it (Lo until then).</summary>
    public class LocalIOBoard
    {
        readonly Dictionary<byte, enumElectricalLevel> levels = new Dictionary<byte, enumElectricalLevel>();

        public enumElectricalLevel GetLevel(byte point)
        {
            lock (levels)
            {
                enumElectricalLevel level;
                return levels.TryGetValue(point, out level) ? level : enumElectricalLevel.Lo;
            }
        }

        public bool SetLevel(byte point, enumElectricalLevel level)
        {
            lock (levels) levels[point] = level;
            return true;
        }
    }
}

namespace IND880.Advance.APIClient.APIServiceReference
{
    public enum enumSwitchScaleResult { Success, Failed }
    public enum enumZeroResult { Success, Failed }
    public enum enumTareResult { Success, Failed }
    public enum enumScaleStaus { Normal, Overflow, Underflow, Invalid }
    public enum enumScaleWeighingMode { Gross, Net }
    public enum enumWeightUnit { LB, kg, g, t, ton, ozt, dwt, oz }
    public enum enumWeightStatus { Ready }
    public enum enumWeighingWindowSize { Small }
    public enum enumUIDockStyle { Dock_Left }

    public class Weight
    {
        public enumWeightUnit Unit { get; set; }
        public double WeightValue { get; set; }
        public enumWeightStatus Status { get; set; }
        public int Digitals { get; set; }
    }

    public class ScaleWeightData
    {
        public Weight GrossWeight { get; set; }
        public Weight TareWeight { get; set; }
        public Weight NetWeight { get; set; }
        public enumScaleStaus ScaleStatus { get; set; }
        public enumScaleWeighingMode ScaleWeighingMode { get; set; }
        public bool WeightStable { get; set; }
    }

    public class WeightWindow
    {
        public enumWeighingWindowSize Size { get; set; }
        public enumUIDockStyle DockStyle { get; set; }
    }

    public class TerminalSetting
    {
        public int CurrentScaleNo { get; set; }
    }
}

namespace IND880.Advance.APIClient.APIServiceIOReference
{
    public enum enumElectricalLevel { Lo, HiHi, KEY_DOWN }
}
