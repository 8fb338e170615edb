// Stand-in for POS for .NET's PosCommon and CashChanger base classes: only the members that
// Draratix.PointOfService.DraratixSimulator overrides, plus Open. Not Microsoft's code.
using System;
using System.Collections.Generic;

namespace Microsoft.PointOfService
{
    public abstract class PosCommon
    {
        public abstract bool CapCompareFirmwareVersion { get; }
        public abstract PowerReporting CapPowerReporting { get; }
        public abstract bool CapStatisticsReporting { get; }
        public abstract bool CapUpdateFirmware { get; }
        public abstract bool CapUpdateStatistics { get; }
        public abstract string CheckHealthText { get; }
        public abstract bool Claimed { get; }
        public abstract string DeviceDescription { get; }
        public abstract bool DeviceEnabled { get; set; }
        public abstract string DeviceName { get; }
        public abstract bool FreezeEvents { get; set; }
        public abstract PowerNotification PowerNotify { get; set; }
        public abstract PowerState PowerState { get; }
        public abstract string ServiceObjectDescription { get; }
        public abstract Version ServiceObjectVersion { get; }
        public abstract ControlState State { get; }

        public abstract void Open();
        public abstract string CheckHealth(HealthCheckLevel level);
        public abstract void Claim(int timeout);
        public abstract void Close();
        public abstract CompareFirmwareResult CompareFirmwareVersion(string firmwareFileName);
        public abstract DirectIOData DirectIO(int command, int data, object obj);
        public abstract void Release();
        public abstract void ResetStatistics();
        public abstract void ResetStatistic(string statistic);
        public abstract void ResetStatistics(StatisticCategories statistics);
        public abstract void ResetStatistics(string[] statistics);
        public abstract string RetrieveStatistics();
        public abstract string RetrieveStatistic(string statistic);
        public abstract string RetrieveStatistics(StatisticCategories statistics);
        public abstract string RetrieveStatistics(string[] statistics);
        public abstract void UpdateFirmware(string firmwareFileName);
        public abstract void UpdateStatistic(string name, object value);
        public abstract void UpdateStatistics(Statistic[] statistics);
        public abstract void UpdateStatistics(StatisticCategories statistics, object value);

        public abstract event DirectIOEventHandler DirectIOEvent;
        public abstract event StatusUpdateEventHandler StatusUpdateEvent;
    }

    public abstract class CashChanger : PosCommon
    {
        public abstract bool AsyncMode { get; set; }
        public abstract int AsyncResultCode { get; }
        public abstract int AsyncResultCodeExtended { get; }
        public abstract bool CapDeposit { get; }
        public abstract bool CapDepositDataEvent { get; }
        public abstract bool CapDiscrepancy { get; }
        public abstract bool CapEmptySensor { get; }
        public abstract bool CapFullSensor { get; }
        public abstract bool CapJamSensor { get; }
        public abstract bool CapNearEmptySensor { get; }
        public abstract bool CapNearFullSensor { get; }
        public abstract bool CapPauseDeposit { get; }
        public abstract bool CapRealTimeData { get; }
        public abstract bool CapRepayDeposit { get; }
        public abstract CashUnits CurrencyCashList { get; }
        public abstract string CurrencyCode { get; set; }
        public abstract string[] CurrencyCodeList { get; }
        public abstract int CurrentExit { get; set; }
        public abstract int CurrentService { get; set; }
        public abstract int DataCount { get; }
        public abstract bool DataEventEnabled { get; set; }
        public abstract int DepositAmount { get; }
        public abstract CashUnits DepositCashList { get; }
        public abstract string[] DepositCodeList { get; }
        public abstract CashCount[] DepositCounts { get; }
        public abstract CashDepositStatus DepositStatus { get; }
        public abstract int DeviceExits { get; }
        public abstract CashChangerStatus DeviceStatus { get; }
        public abstract CashUnits ExitCashList { get; }
        public abstract CashChangerFullStatus FullStatus { get; }
        public abstract bool RealTimeDataEnabled { get; set; }
        public abstract int ServiceCount { get; }
        public abstract ServiceIndex ServiceIndex { get; }

        public abstract void AdjustCashCounts(IEnumerable<CashCount> cashCounts);
        public abstract void BeginDeposit();
        public abstract void ClearInput();
        public abstract void DispenseCash(CashCount[] cashCounts);
        public abstract void DispenseChange(int amount);
        public abstract void EndDeposit(CashDepositAction successAction);
        public abstract void FixDeposit();
        public abstract void PauseDeposit(CashDepositPause pauseAction);
        public abstract CashCounts ReadCashCounts();

        public abstract event DataEventHandler DataEvent;
    }
}
