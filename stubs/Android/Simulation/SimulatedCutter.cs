// Stand-in for the cutting machines on the air: Bluetooth LE cutters that advertise, take a GATT
// link, receive GPGL on their write characteristic and answer by indication.
//
// Settings (environment variables):
//   DRAVEBEX_BT_CUTTERS  the cutters on the air, separated by ';'. Each is its advertised name,
//                        optionally followed by |key=value options:
//                          fw=5.05       firmware version (default: the version the app bundles for the model)
//                          tools=2,0     answer to TK: tool in carriage 1, tool in carriage 2 (codes as the app reads them)
//                          mat=0         answer to ESC '5' and TG: 0 mat loaded, 2 none
//                          regmarks=1    registration marks found (1) or not (0)
//                          thickness=30  answer of TP1, in 1/100 mm
//                          rssi=-55      signal strength
//                          bonded=1      already paired with the phone
//                          flash=500     milliseconds it takes to store each firmware packet (default 0)
//                        e.g. "CAMEO 4|tools=2,7;Portrait 3"
//   DRAVEBEX_BT_LOG      a file; every byte a cutter receives on its write characteristic is appended to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.Bluetooth;

namespace CutterSimulation
{
    /// <summary>The cutters within range of the phone, as the settings name them.</summary>
    public static class Air
    {
        static List<SimulatedCutter> cutters;
        static string setting;
        static readonly object gate = new object(), logGate = new object();

        /// <summary>The cutters the setting names; a changed setting switches the named ones on, the others off.</summary>
        public static IReadOnlyList<SimulatedCutter> Cutters
        {
            get
            {
                var now = Environment.GetEnvironmentVariable("DRAVEBEX_BT_CUTTERS");
                lock (gate)
                {
                    if (cutters == null || now != setting)
                    {
                        var next = Load(now, cutters);
                        foreach (var gone in (cutters ?? next).Except(next))
                            gone.PowerOff();
                        cutters = next;
                        setting = now;
                    }
                    return cutters;
                }
            }
        }

        internal static SimulatedCutter Find(string address) => Cutters.FirstOrDefault(c => c.Address == address);

        static List<SimulatedCutter> Load(string setting, List<SimulatedCutter> before) =>
            (setting ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(entry => before?.FirstOrDefault(c => c.Entry == entry) ?? New(entry)).ToList();

        static SimulatedCutter New(string entry)
        {
            var parts = entry.Split('|', StringSplitOptions.TrimEntries);
            var options = parts.Skip(1).Select(p => p.Split('=', 2)).Where(kv => kv.Length == 2)
                .ToDictionary(kv => kv[0].Trim().ToLowerInvariant(), kv => kv[1].Trim());
            return new SimulatedCutter(entry, parts[0], options);
        }

        internal static void Log(byte[] bytes)
        {
            var file = Environment.GetEnvironmentVariable("DRAVEBEX_BT_LOG");
            if (string.IsNullOrEmpty(file)) return;
            lock (logGate)
                using (var f = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    f.Write(bytes, 0, bytes.Length);
        }
    }

    public sealed class SimulatedCutter
    {
        public const string ServiceUuid = "E2088282-4FDE-42f9-BB22-6EC3C7ED8F91";
        const string DownstreamUuid = "6D92661D-F429-4d67-929B-28E7A9780912";  // app -> cutter, write
        const string UpstreamUuid = "8DCF199A-30E7-4bd4-BEB6-BEB57DCA866C";    // cutter -> app, indicate
        const string StatusUuid = "61490654-B5B4-458c-A867-9E15BC1471E0";
        const string CccdUuid = "00002902-0000-1000-8000-00805f9b34fb";
        internal const int MaxMtu = 517;
        const byte ESC = 0x1B, ETX = 0x03, STX = 0x02;

        readonly Dictionary<string, string> options;
        readonly string defaultFirmware;
        BluetoothGatt link;
        bool indicate;

        // GPGL reader state.
        readonly StringBuilder command = new StringBuilder();
        int escape;          // bytes of an ESC sequence read so far
        byte escapeCode;
        bool updateArmed, updating;
        long firmwareBytes;
        string thicknessProbe = "0,0";

        internal SimulatedCutter(string entry, string name, Dictionary<string, string> options)
        {
            Entry = entry;
            Name = name;
            this.options = options;
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(name));
            Address = "D0:" + string.Join(":", hash.Take(5).Select(b => b.ToString("X2")));
            Device = new BluetoothDevice(Address, this);
            defaultFirmware = BundledFirmware(name);
            Firmware = Option("fw", defaultFirmware);
            Bond = Option("bonded", "0") == "1" ? Bond.Bonded : Bond.None;
        }

        internal string Entry { get; }
        public string Name { get; }
        public string Address { get; }
        public string Firmware { get; private set; }
        public Bond Bond { get; internal set; }
        public int Rssi => int.Parse(Option("rssi", "-55"));
        internal BluetoothDevice Device { get; }
        internal bool Advertising { get { lock (this) return link == null; } }

        string Option(string key, string fallback) => options.TryGetValue(key, out var v) ? v : fallback;

        /// <summary>The firmware each model ships with here: the version the app bundles, so no update is due.</summary>
        static string BundledFirmware(string name)
        {
            string[] order = { "CAMEO3", "Portrait 4", "Portrait 3", "Portrait2", "CAMEO 4", "CURIO 2", "CAMEO 5", "MARK2" };
            string[] versions = { "1.00", "1.02", "5.02", "1.00", "5.05", "1.14", "1.04", "1.06" };
            int i = Array.FindIndex(order, o => name.Contains(o, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? "1.00" : versions[i];
        }

        internal void Accept(BluetoothGatt gatt)
        {
            lock (this)
            {
                link?.DroppedByPeer();
                link = gatt;
                indicate = false;
                command.Clear();
                escape = 0;
                updateArmed = updating = false;
            }
            gatt.Connected(this);
        }

        internal void Drop(BluetoothGatt gatt)
        {
            lock (this)
                if (link == gatt) link = null;
        }

        internal List<BluetoothGattService> Services() => new List<BluetoothGattService>
        {
            new BluetoothGattService(ServiceUuid,
                new BluetoothGattCharacteristic(DownstreamUuid),
                new BluetoothGattCharacteristic(UpstreamUuid, new BluetoothGattDescriptor(CccdUuid)),
                new BluetoothGattCharacteristic(StatusUuid))
        };

        internal void DescriptorWritten(BluetoothGatt gatt, Guid characteristic, byte[] value)
        {
            if (characteristic == Guid.Parse(UpstreamUuid))
                indicate = value.Length > 0 && (value[0] & 2) != 0;
        }

        /// <summary>Bytes written by the phone, read as GPGL; called on the link's thread.</summary>
        internal void Received(BluetoothGatt gatt, Guid characteristic, byte[] data)
        {
            if (characteristic != Guid.Parse(DownstreamUuid)) return;
            Air.Log(data);
            foreach (var b in data)
                Read(gatt, b);
            if (updating)
                Thread.Sleep(int.Parse(Option("flash", "0"))); // the write is answered once the packet is stored
        }

        void Reply(BluetoothGatt gatt, string text)
        {
            if (indicate)
                gatt.Indicate(Guid.Parse(UpstreamUuid), Encoding.ASCII.GetBytes(text));
        }

        void Read(BluetoothGatt gatt, byte b)
        {
            if (escape == 1)
            {
                escapeCode = b;
                escape = b == 0x00 ? 2 : 0; // ESC 0 d: a nudge, one more byte
                if (escape == 0) Escape(gatt, b);
                return;
            }
            if (escape == 2) { escape = 0; return; } // nudge direction: the carriage moves, nothing to answer
            if (b == ESC) { escape = 1; return; }
            if (updating) { firmwareBytes++; return; }
            if (b == ETX)
            {
                Command(gatt, command.ToString());
                command.Clear();
            }
            else
                command.Append((char)b);
        }

        void Escape(BluetoothGatt gatt, byte code)
        {
            switch (code)
            {
                case 0x05: Reply(gatt, "0"); return; // status: ready
                case 0x35: Reply(gatt, Option("mat", "0") + (char)ETX); break; // mat loaded?
                case 0x11: Reply(gatt, $"{Name} V{Firmware}" + (char)ETX); updateArmed = true; return; // version, before an update
                case 0x12: // update status
                    if (updating)
                    {
                        updating = false;
                        bool ok = firmwareBytes > 0;
                        Reply(gatt, ok ? "0" : "1");
                        if (ok) Reboot();
                    }
                    else
                    {
                        updating = updateArmed;
                        firmwareBytes = 0;
                        Reply(gatt, "-1");
                    }
                    break;
                case 0x13: updating = false; break; // cancel the update
            }
            updateArmed = false;
        }

        void Command(BluetoothGatt gatt, string cmd)
        {
            updateArmed = false;
            if (cmd == "FG")
                Reply(gatt, $"{Name} V{Firmware}" + (char)ETX);
            else if (cmd == "TK")
                Reply(gatt, Option("tools", "2,0") + (char)ETX);
            else if (cmd == "TG")
                Reply(gatt, Option("mat", "0") + (char)ETX);
            else if (cmd.StartsWith("TP0"))
                thicknessProbe = cmd.Length > 4 ? cmd.Substring(4) : "0,0";
            else if (cmd == "TP1")
                Reply(gatt, $"{(char)STX}AE{thicknessProbe},{int.Parse(Option("thickness", "30")):D4}{(char)ETX}");
            else if (cmd.StartsWith("TB123,") || cmd.StartsWith("TB124,"))
                Reply(gatt, (Option("regmarks", "1") == "1" ? "0" : "1") + (char)ETX);
        }

        /// <summary>After a good update the cutter restarts: it drops the link and runs the new firmware.</summary>
        void Reboot()
        {
            Firmware = defaultFirmware;
            Timer t = null;
            t = new Timer(_ => { t.Dispose(); PowerOff(); }, null, 200, Timeout.Infinite);
        }

        /// <summary>Drops the link, as a cutter switched off does.</summary>
        internal void PowerOff()
        {
            BluetoothGatt g;
            lock (this) { g = link; link = null; }
            g?.DroppedByPeer();
        }
    }
}
