/*
 * Exercises DraratixSimulator only through the PosCommon and CashChanger members a POS host calls,
 * and checks results as POS error codes, drawer contents and raised events. Each test builds its
 * own simulator, usually through Enabled, and compares drawer contents as short strings from Held.
 * Deposit and Events also drive the drawer side directly through OPOSCashChanger.LastOpened. They
 * read it right after Open, so no other Open may run in between.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.PointOfService;
using OposCashChanger_1_11_Lib;
using Xunit;

namespace Draratix.PointOfService.Tests
{
    // One class: tests that reach the drawer through OPOSCashChanger.LastOpened must not run side by side.
    public class DraratixSimulatorTests
    {
        /// <summary>
        /// Assert.Throws matches the exact exception type, not subclasses; the ErrorCode it returns
        /// lets a test check which POS error it got.
        /// </summary>
        static ErrorCode Fails(Action call) => Assert.Throws<PosControlException>(call).ErrorCode;
        static CashCount Coin(int value, int count) => new CashCount(CashCountType.Coin, value, count);
        static CashCount Bill(int value, int count) => new CashCount(CashCountType.Bill, value, count);

        /// <summary>Opened, claimed and enabled as a host does it, with the cash given put in the drawer.</summary>
        static DraratixSimulator Enabled(params CashCount[] cash)
        {
            // Open, Claim and enabling must come in this order: Lifecycle shows that Claim before
            // Open fails with Closed and enabling before Claim fails with NotClaimed.
            var so = new DraratixSimulator();
            so.Open();
            so.Claim(1000);
            so.DeviceEnabled = true;
            // With no cash given the drawer stays empty, which AdjustAndReadCashCounts relies on
            // to see the Empty status first.
            if (cash.Length > 0)
                so.AdjustCashCounts(cash);
            return so;
        }

        /// <summary>The denominations held, as "value:count" for those with a count.</summary>
        static string Held(CashCount[] counts) => string.Join(",", counts.Where(c => c.Count > 0).Select(c => c.NominalValue + ":" + c.Count));
        static string Held(CashChanger so) => Held(so.ReadCashCounts().Counts);

        [Fact]
        public void Lifecycle()
        {
            var so = new DraratixSimulator();
            // A Claim on a simulator that was never opened gives Closed rather than a timeout.
            Assert.Equal(ErrorCode.Closed, Fails(() => so.Claim(0)));
            so.Open();
            Assert.Equal(ControlState.Idle, so.State);
            Assert.Equal(ErrorCode.Illegal, Fails(so.Open));
            Assert.Equal(ErrorCode.NotClaimed, Fails(() => so.DeviceEnabled = true));
            so.Claim(1000);
            Assert.True(so.Claimed);
            // Being claimed is not enough: cash operations also need DeviceEnabled.
            Assert.Equal(ErrorCode.Disabled, Fails(() => so.DispenseChange(10)));
            so.DeviceEnabled = true;
            Assert.True(so.DeviceEnabled);
            so.Release();
            Assert.False(so.Claimed);
            so.Close();
            Assert.Equal(ControlState.Closed, so.State);
        }

        [Fact]
        public void DeviceInformation()
        {
            var so = Enabled();
            Assert.Equal("Draratix Simulator", so.DeviceName);
            Assert.Equal("Draratix smart cash drawer simulator", so.DeviceDescription);
            Assert.Equal("Draratix Simulator POS for NET Service Object v1.11.1", so.ServiceObjectDescription);
            Assert.Equal(new Version(1, 11, 1, 3), so.ServiceObjectVersion);
            Assert.True(so.CapDeposit && so.CapRepayDeposit && so.CapEmptySensor && so.CapCompareFirmwareVersion && so.CapUpdateStatistics);
            Assert.False(so.CapJamSensor || so.CapDiscrepancy || so.CapNearFullSensor);
            Assert.Equal(PowerReporting.Standard, so.CapPowerReporting);
            Assert.Equal(PowerState.Online, so.PowerState);
            Assert.Equal(new[] { 1, 5, 10, 50, 100, 500 }, so.CurrencyCashList.Coins);
            Assert.Equal(new[] { 1000, 2000, 5000, 10000 }, so.CurrencyCashList.Bills);
            Assert.Equal(new[] { "JPY" }, so.CurrencyCodeList);
            Assert.Equal(new[] { "JPY" }, so.DepositCodeList);
            ServiceIndex index = so.ServiceIndex;
            // The four service index bytes are compared as one array, 1 to 4.
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { index.Byte0, index.Byte1, index.Byte2, index.Byte3 });

            so.CurrentExit = 1;
            so.RealTimeDataEnabled = true;
            so.PowerNotify = PowerNotification.Enabled;
            Assert.Equal(1, so.CurrentExit);
            Assert.True(so.RealTimeDataEnabled);
            Assert.Equal(PowerNotification.Enabled, so.PowerNotify);
            // JPY is the only entry in CurrencyCodeList, so any other code is refused and the
            // current one is kept.
            Assert.Equal(ErrorCode.Illegal, Fails(() => so.CurrencyCode = "USD"));
            Assert.Equal("JPY", so.CurrencyCode);
        }

        [Fact]
        public void AdjustAndReadCashCounts()
        {
            var so = Enabled();
            Assert.Equal(CashChangerStatus.Empty, so.DeviceStatus);
            so.AdjustCashCounts(new[] { Coin(100, 7), Bill(1000, 3) });
            Assert.Equal(CashChangerStatus.OK, so.DeviceStatus);
            CashCount[] counts = so.ReadCashCounts().Counts;
            // 10 is the 6 coin plus 4 bill denominations from CurrencyCashList, zero counts
            // included.
            Assert.Equal(10, counts.Length);
            Assert.Contains(counts, c => c.Type == CashCountType.Coin && c.NominalValue == 100 && c.Count == 7);
            Assert.Contains(counts, c => c.Type == CashCountType.Bill && c.NominalValue == 1000 && c.Count == 3);
            Assert.Equal("100:7,1000:3", Held(counts));
        }

        [Fact]
        public void DispenseChange()
        {
            var so = Enabled(Coin(10, 20), Coin(100, 10), Coin(500, 4), Bill(1000, 5));
            // Largest first, 1730 = 1000 + 500 + 2x100 + 3x10, which takes 1000:5 to 4, 500:4 to
            // 3, 100:10 to 8 and 10:20 to 17.
            so.DispenseChange(1730);
            Assert.Equal("10:17,100:8,500:3,1000:4", Held(so));
            // The smallest coin held is 10, so 3 cannot be paid. The call fails with Extended, and
            // the unchanged counts on the next line show nothing was paid out.
            Assert.Equal(ErrorCode.Extended, Fails(() => so.DispenseChange(3)));
            Assert.Equal("10:17,100:8,500:3,1000:4", Held(so));

            using var done = new ManualResetEventSlim();
            // In async mode the call returns at once. The result is only known once a status
            // update with the Asynchronous value arrives, and the wait is capped at 5 seconds.
            so.StatusUpdateEvent += (sender, e) => { if (e.Status == (int)CashChangerStatus.Asynchronous) done.Set(); };
            so.AsyncMode = true;
            // 100000 is far more than the 6470 held (170 + 800 + 1500 + 4000), so the async result
            // is Extended with extended code 201.
            so.DispenseChange(100000);
            Assert.True(done.Wait(5000));
            Assert.Equal((int)ErrorCode.Extended, so.AsyncResultCode);
            Assert.Equal(201, so.AsyncResultCodeExtended);
        }

        [Fact]
        public void DispenseCash()
        {
            var so = Enabled(Coin(100, 10), Bill(1000, 5));
            so.DispenseCash(new[] { Coin(100, 2), Bill(1000, 1) });
            // DispenseCash takes exactly the counts asked for: 100:10-2 and 1000:5-1.
            Assert.Equal("100:8,1000:4", Held(so));
        }

        [Fact]
        public void Deposit()
        {
            var so = Enabled();
            // The drawer object must be taken after Enabled's Open, because LastOpened points at
            // the most recent one.
            var drawer = OPOSCashChanger.LastOpened;
            int dataEvents = 0;
            so.DataEvent += (sender, e) => dataEvents++;
            so.BeginDeposit();
            Assert.Equal(CashDepositStatus.Start, so.DepositStatus);
            // The insert string lists "value:count" pairs separated by semicolons; this one puts
            // in three 100 coins and one 1000 bill.
            drawer.InsertCash("100:3;1000:1");
            so.PauseDeposit(CashDepositPause.Pause);
            // This coin goes in while the deposit is paused. It adds nothing to the amount (1800 =
            // 300 + 1000 + 500) and nothing to the drawer.
            drawer.InsertCash("10:1");
            so.PauseDeposit(CashDepositPause.Restart);
            drawer.InsertCash("500:1");
            // Only the two inserts made while counting queue data; with DataEventEnabled false
            // none is delivered yet.
            Assert.Equal(2, so.DataCount);
            Assert.Equal(0, dataEvents);
            // Enabling delivers one queued event, not both.
            so.DataEventEnabled = true;
            Assert.Equal(1, dataEvents);
            // EndDeposit before FixDeposit is refused with Illegal.
            Assert.Equal(ErrorCode.Illegal, Fails(() => so.EndDeposit(CashDepositAction.NoChange)));
            so.FixDeposit();
            Assert.Equal(1800, so.DepositAmount);
            Assert.Equal(CashDepositStatus.Count, so.DepositStatus);
            Assert.Contains(so.DepositCounts, c => c.Type == CashCountType.Bill && c.NominalValue == 1000 && c.Count == 1);
            so.EndDeposit(CashDepositAction.NoChange);
            Assert.Equal(CashDepositStatus.End, so.DepositStatus);
            // The drawer was empty, so after NoChange it holds exactly what was counted; the 10
            // from the paused insert is absent.
            Assert.Equal("100:3,500:1,1000:1", Held(so));

            so.BeginDeposit();
            drawer.InsertCash("100:1");
            so.FixDeposit();
            // Repay gives the inserted 100 back, so the counts match those before this deposit.
            so.EndDeposit(CashDepositAction.Repay);
            Assert.Equal("100:3,500:1,1000:1", Held(so));
            // One entry was left after the earlier delivery, and this deposit's insert adds one
            // more, giving 2.
            Assert.Equal(2, so.DataCount);
            // ClearInput drops the queued data, so DataCount returns to 0.
            so.ClearInput();
            Assert.Equal(0, so.DataCount);
        }

        [Fact]
        public void DirectIO()
        {
            var so = Enabled(Coin(100, 2), Bill(1000, 5));
            // After command 3 with two 1000 bills, command 1 reports counts without those bills
            // and command 2 reports just them. ReadCashCounts still shows all five bills.
            so.DirectIO(3, 0, new[] { Bill(1000, 2) });
            Assert.Equal("100:2,1000:3", Held(((CashCounts)so.DirectIO(1, 0, null).Object).Counts));
            Assert.Equal("1000:2", Held(((CashCounts)so.DirectIO(2, 0, null).Object).Counts));
            Assert.Equal("100:2,1000:5", Held(so));
            // Adjusting with the -1 bill value makes ReadCashCounts show the counts command 1
            // reported.
            so.AdjustCashCounts(new[] { Bill(-1, 0) });
            Assert.Equal("100:2,1000:3", Held(so));
            // An unknown command is refused whether its object is a string or null.
            Assert.Equal(ErrorCode.Illegal, Fails(() => so.DirectIO(9, 0, "")));
            Assert.Equal(ErrorCode.Illegal, Fails(() => so.DirectIO(9, 0, null)));
        }

        [Fact]
        public void Events()
        {
            var so = Enabled();
            var statuses = new List<int>();
            DirectIOEventArgs report = null;
            so.StatusUpdateEvent += (sender, e) => statuses.Add(e.Status);
            so.DirectIOEvent += (sender, e) => report = e;
            so.AdjustCashCounts(new[] { Coin(10, 1) });
            so.DispenseChange(10);
            // Adding a coin to an empty drawer reports EmptyOK, and paying it out reports Empty;
            // no other status update is raised in between.
            Assert.Equal(new[] { (int)CashChangerStatus.EmptyOK, (int)CashChangerStatus.Empty }, statuses);

            so.FreezeEvents = true;
            // The event is raised from the drawer side while events are frozen, so it is held
            // back. Unfreezing delivers it with its number, data and text unchanged.
            OPOSCashChanger.LastOpened.RaiseDirectIOEvent(7, 42, "door opened");
            Assert.Null(report);
            so.FreezeEvents = false;
            Assert.Equal((7, 42, "door opened"), (report.EventNumber, report.Data, report.Object));
        }

        [Fact]
        public void Statistics()
        {
            var so = Enabled(Coin(10, 5));
            so.DispenseChange(10);
            // Retrieving everything gives the three names in a fixed order; the single
            // DispenseChange made DispenseCount 1.
            Assert.Equal("CommunicationErrorCount=0,DispenseCount=1,DepositCount=0", so.RetrieveStatistics());
            // Manufacturer holds DispenseCount and DepositCount, and Upos holds
            // CommunicationErrorCount.
            Assert.Equal("DispenseCount=1,DepositCount=0", so.RetrieveStatistics(StatisticCategories.Manufacturer));
            // A list of names comes back in the order asked for, not the fixed order.
            Assert.Equal("DepositCount=0,DispenseCount=1", so.RetrieveStatistics(new[] { "DepositCount", "DispenseCount" }));

            so.UpdateStatistic("DepositCount", 5);
            so.UpdateStatistics(new[] { new Statistic("CommunicationErrorCount", 2) });
            Assert.Equal("CommunicationErrorCount=2,DispenseCount=1,DepositCount=5", so.RetrieveStatistics());
            // Updating a category sets every statistic in it to the value, here
            // CommunicationErrorCount to 3.
            so.UpdateStatistics(StatisticCategories.Upos, 3);
            Assert.Equal("CommunicationErrorCount=3", so.RetrieveStatistics(StatisticCategories.Upos));

            so.ResetStatistic("DepositCount");
            Assert.Equal("DepositCount=0", so.RetrieveStatistic("DepositCount"));
            // Resetting Manufacturer zeroes its two counts and leaves CommunicationErrorCount at
            // 3.
            so.ResetStatistics(StatisticCategories.Manufacturer);
            Assert.Equal("CommunicationErrorCount=3,DispenseCount=0,DepositCount=0", so.RetrieveStatistics());
            so.ResetStatistics();
            Assert.Equal("CommunicationErrorCount=0,DispenseCount=0,DepositCount=0", so.RetrieveStatistics());
            // A name the simulator does not keep is refused with Illegal.
            Assert.Equal(ErrorCode.Illegal, Fails(() => so.RetrieveStatistic("JamCount")));
        }

        [Fact]
        public void HealthAndFirmware()
        {
            var so = Enabled();
            Assert.Equal("Internal HCheck: Successful", so.CheckHealth(HealthCheckLevel.Internal));

            string folder = Directory.CreateTempSubdirectory().FullName;
            // The file is named after the version and also contains it, so the comparisons hold
            // whichever of the two the simulator reads.
            string Firmware(string version)
            {
                string path = Path.Combine(folder, version);
                File.WriteAllText(path, version + "\n");
                return path;
            }
            // Older, Same and Newer around 1.0.0 show that the starting firmware is 1.0.0.
            Assert.Equal(CompareFirmwareResult.Older, so.CompareFirmwareVersion(Firmware("0.9.0")));
            Assert.Equal(CompareFirmwareResult.Same, so.CompareFirmwareVersion(Firmware("1.0.0")));
            Assert.Equal(CompareFirmwareResult.Newer, so.CompareFirmwareVersion(Firmware("1.2.0")));

            var statuses = new List<int>();
            so.StatusUpdateEvent += (sender, e) => statuses.Add(e.Status);
            so.UpdateFirmware(Firmware("1.2.0"));
            // Updating firmware raises exactly one status update, 2200. Afterwards 1.2.0 compares
            // as Same.
            Assert.Equal(new[] { 2200 }, statuses);
            Assert.Equal(CompareFirmwareResult.Same, so.CompareFirmwareVersion(Firmware("1.2.0")));
            // A path with no file behind it fails with NoExist.
            Assert.Equal(ErrorCode.NoExist, Fails(() => so.CompareFirmwareVersion(Path.Combine(folder, "missing"))));
            // The temporary folder is deleted only when every assertion before it passed.
            Directory.Delete(folder, true);
        }
    }
}
