// Stand-in for the OPOS Cash Changer control (COM type library OposCashChanger_1_11_Lib) and the Draratix
// drawer behind it: a JPY drawer held in memory, with the members DraratixSimulator calls, plus Open, the
// drawer's slot (InsertCash) and its own report (RaiseDirectIOEvent). No COM, registry or device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OposCashChanger_1_11_Lib
{
    public delegate void OPOSDirectIOEventHandler(int EventNumber, ref int pData, ref string pString);

    public class OPOSCashChanger
    {
        const int Success = 0, Closed = 101, NotClaimed = 103, Disabled = 105, Illegal = 106, NoExist = 109, Extended = 114;
        const int ExtendedShortage = 201, ExtendedBadFirmwareFile = 281;
        const string CashList = "1,5,10,50,100,500;1000,2000,5000,10000";
        const string UposStatistic = "CommunicationErrorCount";
        static readonly int[][] units = { new[] { 1, 5, 10, 50, 100, 500 }, new[] { 1000, 2000, 5000, 10000 } };

        /// <summary>The control opened last, so that a test or the example can reach the drawer.</summary>
        public static OPOSCashChanger LastOpened { get; private set; }

        int[][] dispensable = NewCounts(), inserted = NewCounts();
        readonly int[] stacker = new int[4];
        bool enabled, asyncMode, dataEventEnabled, freezeEvents, realTimeData, depositPaused, depositFixed;
        int currentService, powerNotify, deviceStatus = 11, fullStatus;
        Version firmware = new Version(1, 0, 0);
        readonly Queue<int> dataQueue = new Queue<int>();
        readonly List<Action> frozen = new List<Action>();
        readonly Dictionary<string, int> statistics = new Dictionary<string, int> { [UposStatistic] = 0, ["DispenseCount"] = 0, ["DepositCount"] = 0 };

        public event Action<int> DataEvent;
        public event Action<int> StatusUpdateEvent;
        public event OPOSDirectIOEventHandler DirectIOEvent;

        #region Properties

        public int ResultCode { get; private set; }
        public int ResultCodeExtended { get; private set; }
        public int State { get; private set; } = 1;
        public bool Claimed { get; private set; }
        public bool DeviceEnabled { get => enabled; set { if (Set(Claimed ? Success : NotClaimed) == Success) enabled = value; } }
        public bool AsyncMode { get => asyncMode; set { if (Set(Success) == Success) asyncMode = value; } }
        public int AsyncResultCode { get; private set; }
        public int AsyncResultCodeExtended { get; private set; }
        public bool FreezeEvents { get => freezeEvents; set { if (Set(Success) == Success) freezeEvents = value; Deliver(); } }
        public bool DataEventEnabled { get => dataEventEnabled; set { if (Set(Success) == Success) dataEventEnabled = value; Deliver(); } }
        public int DataCount => dataQueue.Count;
        public bool RealTimeDataEnabled { get => realTimeData; set { if (Set(Success) == Success) realTimeData = value; } }
        public int PowerNotify { get => powerNotify; set { if (Set(Success) == Success) powerNotify = value; } }
        public int CurrentService { get => currentService; set { if (Set(Success) == Success) currentService = value; } }
        public string CurrencyCode { get => "JPY"; set => Set(value == "JPY" ? Success : Illegal); }
        public int CurrentExit { get => 1; set => Set(value == 1 ? Success : Illegal); }
        public string CurrencyCodeList => "JPY";
        public string DepositCodeList => "JPY";
        public string CurrencyCashList => CashList;
        public string DepositCashList => CashList;
        public string ExitCashList => CashList;
        public int DeviceExits => 1;
        public int ServiceCount => 1;
        public int ServiceIndex => 0x04030201;
        public int DeviceStatus => deviceStatus;
        public int FullStatus => fullStatus;
        public int DepositStatus { get; private set; } = 2;
        public int DepositAmount { get; private set; }
        public string DepositCounts { get; private set; } = "";
        public string CheckHealthText { get; private set; } = "";
        public int CapPowerReporting => 1;
        /// <summary>
        /// Reports Online whenever the device is enabled, whatever PowerNotify holds; UnifiedPOS
        /// keeps PowerState at Unknown while PowerNotify is disabled.
        /// </summary>
        public int PowerState => enabled ? 2001 : 2000;
        public bool CapDeposit => true;
        public bool CapDepositDataEvent => true;
        public bool CapPauseDeposit => true;
        public bool CapRepayDeposit => true;
        public bool CapRealTimeData => true;
        public bool CapEmptySensor => true;
        public bool CapFullSensor => true;
        public bool CapCompareFirmwareVersion => true;
        public bool CapUpdateFirmware => true;
        public bool CapStatisticsReporting => true;
        public bool CapUpdateStatistics => true;
        public bool CapDiscrepancy => false;
        public bool CapJamSensor => false;
        public bool CapNearEmptySensor => false;
        public bool CapNearFullSensor => false;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Only the name DraratixSimulator opens, with no registry lookup. Opening a control that
        /// is already open succeeds again here and resets State to Idle, where the OPOS control
        /// answers with OPOS_E_ILLEGAL.
        /// </summary>
        public int Open(string logicalName)
        {
            if (logicalName != "DraratixSimulator")
                return Rc(NoExist);
            State = 2;
            LastOpened = this;
            return Rc(Success);
        }

        public int Close() => Run(false, () => { State = 1; Claimed = enabled = false; return Success; });
        /// <summary>
        /// The timeout is ignored, and the claim succeeds at once on any open control; the OPOS
        /// control waits up to the timeout and fails with OPOS_E_TIMEOUT while another application
        /// holds the device.
        /// </summary>
        public int ClaimDevice(int timeout) => Run(false, () => { Claimed = true; return Success; });
        public int ReleaseDevice() => Run(false, () => { Claimed = enabled = false; return Success; });

        #endregion

        #region Cash

        public int AdjustCashCounts(string cash) => Run(true, () =>
        {
            var items = Parse(cash, true);
            if (items == null)
                return Illegal;
            foreach (var (t, i, n) in items)
                if (i < 0) Array.Clear(stacker); else dispensable[t][i] = n;
            CheckStatus();
            return Success;
        });

        public int ReadCashCounts(ref string cash, ref bool discrepancy)
        {
            int rc = Check(true);
            if (rc == Success)
            {
                cash = Format(dispensable.Select((c, t) => c.Select((n, i) => t == 1 ? n + stacker[i] : n).ToArray()));
                discrepancy = false;
            }
            return Rc(rc);
        }

        public int DispenseChange(int amount) => Dispense(amount > 0, () =>
        {
            var items = new List<(int, int, int)>();
            for (int t = 1; t >= 0; t--)
                for (int i = units[t].Length - 1; i >= 0; i--)
                {
                    int n = Math.Min(amount / units[t][i], dispensable[t][i]);
                    amount -= n * units[t][i];
                    items.Add((t, i, n));
                }
            return amount == 0 ? Take(items, false) : Shortage();
        });

        public int DispenseCash(string cash)
        {
            var items = Parse(cash);
            return Dispense(items != null, () => Take(items, false));
        }

        #endregion

        #region Deposit

        public int BeginDeposit() => Run(true, () =>
        {
            if (DepositStatus != 2)
                return Illegal;
            inserted = NewCounts();
            depositPaused = depositFixed = false;
            DepositStatus = 1;
            ReportDeposit();
            return Success;
        });

        /// <summary>The drawer's slot: the customer puts cash in while a deposit runs.</summary>
        public int InsertCash(string cash)
        {
            var items = Parse(cash);
            if (DepositStatus == 2 || depositPaused || depositFixed || items == null)
                return Illegal;
            foreach (var (t, i, n) in items)
                inserted[t][i] += n;
            DepositStatus = 4;
            if (realTimeData)
                ReportDeposit();
            dataQueue.Enqueue(0);
            Deliver();
            return Success;
        }

        public int PauseDeposit(int action) => Run(true, () =>
        {
            if (DepositStatus == 2 || (action != 11 && action != 12))
                return Illegal;
            depositPaused = action == 11;
            return Success;
        });

        public int FixDeposit() => Run(true, () =>
        {
            if (DepositStatus == 2)
                return Illegal;
            depositFixed = true;
            ReportDeposit();
            return Success;
        });

        public int EndDeposit(int action) => Run(true, () =>
        {
            if (DepositStatus == 2 || !depositFixed || action < 1 || action > 3)
                return Illegal;
            if (action != 3)
                dispensable = dispensable.Select((c, t) => c.Select((n, i) => n + inserted[t][i]).ToArray()).ToArray();
            DepositStatus = 2;
            statistics["DepositCount"]++;
            CheckStatus();
            return Success;
        });

        public int ClearInput() => Run(false, () =>
        {
            if (!Claimed)
                return NotClaimed;
            dataQueue.Clear();
            return Success;
        });

        #endregion

        #region DirectIO, health, firmware and statistics

        public int DirectIO(int command, ref int pData, ref string pString)
        {
            int rc = Check(true);
            if (rc == Success)
                switch (command)
                {
                    case 1: pString = Format(dispensable); break;
                    case 2: pString = Format(new[] { new int[0], stacker }); break;
                    case 3: var items = Parse(pString); rc = items == null ? Illegal : Take(items, true); break;
                    default: rc = Illegal; break;
                }
            return Rc(rc);
        }

        /// <summary>The drawer's own report, passed on as a DirectIOEvent.</summary>
        public void RaiseDirectIOEvent(int eventNumber, int data, string text) =>
            Raise(() => DirectIOEvent?.Invoke(eventNumber, ref data, ref text));

        public int CheckHealth(int level) => Run(true, () =>
        {
            if (level < 1 || level > 3)
                return Illegal;
            CheckHealthText = new[] { "Internal", "External", "Interactive" }[level - 1] + " HCheck: Successful";
            return Success;
        });

        public int CompareFirmwareVersion(string fileName, ref int result)
        {
            int rc = ReadFirmware(fileName, false, out Version version);
            if (rc == Success)
                result = Math.Sign(version.CompareTo(firmware)) + 2;
            return Rc(rc);
        }

        public int UpdateFirmware(string fileName)
        {
            int rc = ReadFirmware(fileName, true, out Version version);
            if (rc == Success)
            {
                firmware = version;
                RaiseStatus(2200);
            }
            return Rc(rc);
        }

        public int RetrieveStatistics(ref string statistic)
        {
            string[] names = SelectStatistics(statistic);
            int rc = Check(true);
            if (rc == Success && names == null)
                rc = Illegal;
            if (rc == Success)
                statistic = string.Join(",", names.Select(name => name + "=" + statistics[name]));
            return Rc(rc);
        }

        public int ResetStatistics(string statistic) => UpdateStatistics(string.Join(",", statistic.Split(',').Select(name => name + "=0")));

        public int UpdateStatistics(string statistic) => Run(true, () =>
        {
            var updates = new List<(string[] names, int value)>();
            foreach (string[] pair in statistic.Split(',').Select(item => item.Split('=')))
            {
                string[] names = SelectStatistics(pair[0]);
                if (pair.Length != 2 || names == null || !int.TryParse(pair[1], out int value))
                    return Illegal;
                updates.Add((names, value));
            }
            foreach (var (names, value) in updates)
                foreach (string name in names)
                    statistics[name] = value;
            return Success;
        });

        #endregion

        #region Helpers

        int Rc(int code) => ResultCode = code;
        int Set(int code) => Rc(State == 1 ? Closed : code);
        int Check(bool mustBeEnabled) => State == 1 ? Closed : mustBeEnabled && !enabled ? Disabled : Success;
        int Run(bool mustBeEnabled, Func<int> work) { int rc = Check(mustBeEnabled); return Rc(rc == Success ? work() : rc); }

        int Shortage()
        {
            ResultCodeExtended = ExtendedShortage;
            return Extended;
        }

        /// <summary>Dispenses at once or, in AsyncMode, answers at once and reports the outcome with StatusUpdateEvent 91.</summary>
        int Dispense(bool valid, Func<int> work) => Run(true, () =>
        {
            if (!valid)
                return Illegal;
            if (!asyncMode)
                return work();
            // The outcome's StatusUpdateEvent is raised on a thread-pool thread here; the OPOS
            // ActiveX control delivers its events on the application's own thread.
            Task.Run(() =>
            {
                AsyncResultCode = work();
                AsyncResultCodeExtended = AsyncResultCode == Extended ? ExtendedShortage : 0;
                RaiseStatus(91);
            });
            return Success;
        });

        /// <summary>Takes cash off the dispensable counts, all or nothing; to the stacker only bills go.</summary>
        int Take(List<(int t, int i, int n)> items, bool toStacker)
        {
            int[][] left = dispensable.Select(c => (int[])c.Clone()).ToArray();
            foreach (var (t, i, n) in items)
                if (!toStacker || t == 1)
                    left[t][i] -= n;
            if (left.Any(c => c.Any(n => n < 0)))
                return Shortage();
            for (int i = 0; toStacker && i < stacker.Length; i++)
                stacker[i] += dispensable[1][i] - left[1][i];
            dispensable = left;
            if (!toStacker)
                statistics["DispenseCount"]++;
            CheckStatus();
            return Success;
        }

        void CheckStatus()
        {
            int device = dispensable.Any(c => c.Any(n => n > 0)) ? 0 : 11, full = stacker.Sum() >= 100 ? 21 : 0;
            if (device != deviceStatus)
                RaiseStatus((deviceStatus = device) == 11 ? 11 : 13);
            if (full != fullStatus)
                RaiseStatus((fullStatus = full) == 21 ? 21 : 23);
        }

        void ReportDeposit()
        {
            DepositAmount = inserted.Select((c, t) => c.Select((n, i) => n * units[t][i]).Sum()).Sum();
            DepositCounts = Format(inserted);
        }

        void RaiseStatus(int status) => Raise(() => StatusUpdateEvent?.Invoke(status));
        void Raise(Action e) { if (freezeEvents) frozen.Add(e); else e(); }

        /// <summary>Sends the events held back while frozen, then one queued DataEvent if enabled.</summary>
        void Deliver()
        {
            if (freezeEvents)
                return;
            Action[] held = frozen.ToArray();
            frozen.Clear();
            foreach (Action e in held)
                e();
            if (dataEventEnabled && dataQueue.Count > 0)
            {
                dataEventEnabled = false;
                DataEvent?.Invoke(dataQueue.Dequeue());
            }
        }

        int ReadFirmware(string fileName, bool mustBeEnabled, out Version version)
        {
            version = null;
            int rc = Check(mustBeEnabled);
            if (rc != Success)
                return rc;
            if (!File.Exists(fileName))
                return NoExist;
            if (Version.TryParse(File.ReadAllText(fileName).Trim(), out version))
                return Success;
            ResultCodeExtended = ExtendedBadFirmwareFile;
            return Extended;
        }

        /// <summary>"" all, "U_" UnifiedPOS ones, "M_" manufacturer ones, else names joined by ','; null for an unknown name.</summary>
        string[] SelectStatistics(string selection)
        {
            if (selection == "" || selection == "U_" || selection == "M_")
                return statistics.Keys.Where(name => selection == "" || (name == UposStatistic) == (selection == "U_")).ToArray();
            string[] names = selection.Split(',');
            return names.All(statistics.ContainsKey) ? names : null;
        }

        static int[][] NewCounts() => new[] { new int[6], new int[4] };

        static string Format(IEnumerable<int[]> counts) =>
            string.Join(";", counts.Select((c, t) => string.Join(",", c.Select((n, i) => units[t][i] + ":" + n))));

        /// <summary>Parses OPOS cash "value:count,...;value:count,..." (coins;bills) into (type, index, count);
        /// "STACKER:COLLECTED" among the bills comes as index -1 where allowed; null when malformed or unknown.</summary>
        static List<(int t, int i, int n)> Parse(string cash, bool stackerCollected = false)
        {
            var items = new List<(int t, int i, int n)>();
            string[] parts = cash.Split(';');
            for (int t = 0; t < parts.Length; t++)
                foreach (string item in parts[t].Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] vc = item.Split(':');
                    int i = t < 2 && vc.Length == 2 && int.TryParse(vc[0], out int value) ? Array.IndexOf(units[t], value) : -1;
                    if (t == 1 && stackerCollected && item == "STACKER:COLLECTED")
                        items.Add((1, -1, 0));
                    else if (i < 0 || !int.TryParse(vc[1], out int n) || n < 0)
                        return null;
                    else
                        items.Add((t, i, n));
                }
            return items;
        }

        #endregion
    }
}
