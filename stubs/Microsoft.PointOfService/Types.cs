// Stand-in for the POS for .NET types that DraratixSimulator, its tests and the example host use:
// enums with the UnifiedPOS numbers, values, events, the exception and the service object attribute.
using System;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// An enum in this stub; in POS for .NET, DeviceType is a static class of string constants, so
    /// the attribute's DeviceType is a string there.
    /// </summary>
    public enum DeviceType { CashChanger }

    public enum ErrorCode
    {
        Success = 0, Closed = 101, Claimed = 102, NotClaimed = 103, NoService = 104, Disabled = 105, Illegal = 106,
        NoHardware = 107, Offline = 108, NoExist = 109, Exists = 110, Failure = 111, Timeout = 112, Busy = 113, Extended = 114
    }

    public enum ControlState { Closed = 1, Idle = 2, Busy = 3, Error = 4 }
    public enum CashDepositStatus { Start = 1, End = 2, None = 3, Count = 4, Jam = 5 }
    public enum CashChangerStatus { OK = 0, Empty = 11, NearEmpty = 12, EmptyOK = 13, Jam = 31, JamOK = 32, Asynchronous = 91 }
    public enum CashChangerFullStatus { OK = 0, Full = 21, NearFull = 22, FullOK = 23 }
    public enum CashDepositAction { Change = 1, NoChange = 2, Repay = 3 }
    public enum CashDepositPause { Pause = 11, Restart = 12 }
    public enum HealthCheckLevel { Internal = 1, External = 2, Interactive = 3 }
    public enum CompareFirmwareResult { Older = 1, Same = 2, Newer = 3, Different = 4, Unknown = 5 }
    public enum PowerReporting { None = 0, Standard = 1, Advanced = 2 }
    public enum PowerNotification { Disabled = 0, Enabled = 1 }
    public enum PowerState { Unknown = 2000, Online = 2001, Off = 2002, Offline = 2003, OffOffline = 2004 }
    public enum StatisticCategories { All, Manufacturer, Upos }
    public enum CashCountType { Coin, Bill }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceObjectAttribute : Attribute
    {
        public ServiceObjectAttribute(DeviceType deviceType, string name, string description, int uposMajor, int uposMinor)
        {
            DeviceType = deviceType; Name = name; Description = description; UposMajor = uposMajor; UposMinor = uposMinor;
        }
        public DeviceType DeviceType { get; }
        public string Name { get; }
        public string Description { get; }
        public int UposMajor { get; }
        public int UposMinor { get; }
    }

    /// <summary>
    /// Carries only the message and ErrorCode here; the POS for .NET exception also exposes
    /// ErrorCodeExtended.
    /// </summary>
    public class PosControlException : Exception
    {
        public PosControlException(string message, ErrorCode errorCode) : base(message) { ErrorCode = errorCode; }
        public ErrorCode ErrorCode { get; }
    }

    public class CashCount
    {
        public CashCount(CashCountType type, int nominalValue, int count) { Type = type; NominalValue = nominalValue; Count = count; }
        public CashCountType Type { get; }
        public int NominalValue { get; }
        public int Count { get; }
    }

    public class CashCounts
    {
        public CashCounts(CashCount[] counts, bool discrepancy) { Counts = counts; Discrepancy = discrepancy; }
        public CashCount[] Counts { get; }
        public bool Discrepancy { get; }
    }

    public class CashUnits
    {
        public CashUnits(int[] coins, int[] bills) { Coins = coins; Bills = bills; }
        public int[] Coins { get; }
        public int[] Bills { get; }
    }

    public class ServiceIndex
    {
        public ServiceIndex(int byte0, int byte1, int byte2, int byte3) { Byte0 = byte0; Byte1 = byte1; Byte2 = byte2; Byte3 = byte3; }
        public int Byte0 { get; }
        public int Byte1 { get; }
        public int Byte2 { get; }
        public int Byte3 { get; }
    }

    public class DirectIOData
    {
        public DirectIOData(int data, object obj) { Data = data; Object = obj; }
        public int Data { get; }
        public object Object { get; }
    }

    public class Statistic
    {
        public Statistic(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public delegate void DataEventHandler(object sender, DataEventArgs e);
    public delegate void StatusUpdateEventHandler(object sender, StatusUpdateEventArgs e);
    public delegate void DirectIOEventHandler(object sender, DirectIOEventArgs e);

    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(int status) { Status = status; }
        public int Status { get; }
    }

    public class StatusUpdateEventArgs : EventArgs
    {
        public StatusUpdateEventArgs(int status) { Status = status; }
        public int Status { get; }
    }

    public class DirectIOEventArgs : EventArgs
    {
        public DirectIOEventArgs(int eventNumber, int data, object obj) { EventNumber = eventNumber; Data = data; Object = obj; }
        public int EventNumber { get; }
        public int Data { get; }
        public object Object { get; }
    }
}
