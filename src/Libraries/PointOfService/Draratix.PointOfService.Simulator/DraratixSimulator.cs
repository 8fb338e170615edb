using System;
using System.Collections.Generic;
using Microsoft.PointOfService;
using OposCashChanger_1_11_Lib;


namespace Draratix.PointOfService
{
    /// <summary>
    /// Registers the class as a CashChanger service object reporting version 1.11.
    /// </summary>
    [ServiceObjectAttribute(
      DeviceType.CashChanger,
      "DraratixSimulator",
      "Draratix Simulator Service Object",
      1,
      11)]


	public sealed class DraratixSimulator : CashChanger
	{
		#region Global constants

        /// <summary>
        /// Passed to occ.Open as the OPOS logical device name.
        /// </summary>
        const string cOPOSServiceObjectLogicalName = "DraratixSimulator";

        const string cServiceObjectDescription = "Draratix Simulator POS for NET Service Object v1.11.1";
        const string cServiceObjectVersion     = "1.11.1.3";

        const string cDeviceName = "Draratix Simulator";
        const string cDeviceDescription = "Draratix smart cash drawer simulator";

        /// <summary>
        /// These command numbers get special handling in DirectIO. Any other number is passed
        /// through with its object as text.
        /// </summary>
        const int cDIRECTIOCMD_ReadDispensableCashCounts = 1;
        const int cDIRECTIOCMD_ReadNotDispensableCashCounts = 2;
        const int cDIRECTIOCMD_DispenseCashBillsToStacker = 3;

	#endregion

	#region Global variables

        bool bOpened;
        bool bClaimed;
        bool bEnabled;

        /// <summary>
        /// The stacker token and -1 mark the same entry in the string and CashCount formats. The
        /// converters translate one into the other.
        /// </summary>
        private const string cSTACKERCOLLECTED_STRINGOPOS = "STACKER:COLLECTED"; // Only valid in ArCashCount string format
        private const int cSTACKERCOLLECTED_BILLVALUE     = -1;                 // Only valid in ArCashCount int format

	#endregion

	#region Global OPOS objects

        private OPOSCashChanger occ = null;

        #endregion

	#region Constructors, etc.

        public DraratixSimulator()
        {
            DraratixConstructor();
        }

        ~DraratixSimulator()
        {
            DraratixDestructor();
        }

        private void DraratixConstructor()
        {
            bOpened = bClaimed = bEnabled = false;

            // occ is created here and never reassigned, so every member uses it without a null
            // check. Each handler is attached once per instance.
            occ = new OPOSCashChanger();
            occ.DataEvent += OnDataEvent;
            occ.StatusUpdateEvent += OnStatusUpdateEvent;
            occ.DirectIOEvent += OnDirectIOEvent;
        }

        private void DraratixDestructor()
        {
            // stub
        }

    #endregion

#region Private helper functions
        
        /// <summary>
        /// Checks If the device is not open. If it is not, throws a PosControlException with the error code set to ErrorCode.Closed.
        /// </summary>
        private void MustBeOpened()
        {
            if (!bOpened)
            {
                throw new PosControlException(ErrorCode.Closed.ToString(), ErrorCode.Closed);
            }
        }

        /// <summary>
        /// Checks If the device is open. If it is, throws a PosControlException with the error code set to ErrorCode.Illegal.
        /// </summary>
        private void MustBeClosed()
        {
            if (bOpened)
            {
                throw new PosControlException(ErrorCode.Illegal.ToString(), ErrorCode.Illegal);
            }
        }

        /// <summary>
        /// Checks If the device is not claimed. If it is not, throws a PosControlException with the error code set to ErrorCode.NotClaimed.
        /// </summary>
        private void MustBeClaimed()
        {
            if (!bClaimed)
            {
                throw new PosControlException(ErrorCode.NotClaimed.ToString(), ErrorCode.NotClaimed);
            }
        }

        /// <summary>
        /// Checks If the device is not enabled. If it is not, throws a PosControlException with the error code set to ErrorCode.Disabled.
        /// </summary>
        private void MustBeEnabled()
        {
            if (!bEnabled)
            {
                throw new PosControlException(ErrorCode.Disabled.ToString(), ErrorCode.Disabled);
            }
        }

        /// <summary>
        /// Checks for error, If so throws a PosControlException with the specified error code and its name as description.
        /// </summary>
        /// <param name="ec">The error code to throw an exception for.</param>
        private void ThrowIfError(ErrorCode ec)
        {
            // The enum name becomes the message. A number with no ErrorCode member shows as its
            // numeric text, since enum ToString falls back to the value.
            if (ec != ErrorCode.Success)
            {
                throw new PosControlException(ec.ToString(), ec);
            }
        }

        /// <summary>
        /// Checks for error, If so throws a PosControlException with the appropriate error code and description.
        ///The Result Code property is used to throw a correct exception.
        /// </summary>
        private void ThrowIfResultCodeError()
        {
            // OPOS property setters return no status, so the outcome of the last set is read from
            // ResultCode instead.
            ThrowIfError((ErrorCode)occ.ResultCode);
        }

        /// <summary>
        /// Converts a ';' delimited OPOS string to an array of strings
        /// </summary>
        /// <param name="str">The original ';' delimited string</param>
        /// <returns>The resulting array of strings</returns>
        private string[] StringToArString(string str)
        {
            return str.Split(';');
        }

        /// <summary>
        /// Converts a comma delimited String to a CashUnits object
        /// </summary>
        /// <param name="str">The source string</param>
        /// <returns>The destination CashUnits object</returns>
        private CashUnits StringToCashUnits(string str)
        {
            // The input is "coins;bills" with comma-separated values. For example,
            // "1,5,10;100,500" gives coins [1,5,10] and bills [100,500]. An empty part or a
            // missing ';' yields an empty array, never null. A non-numeric entry throws
            // FormatException.
            int i;
            string[] strUnits = str.Split(';');
            string[] strData = strUnits[0].Length != 0 ? strUnits[0].Split(',') : new string[0];
            int[] coinArray = new int[strData.Length];
            for (i = 0; i < strData.Length; i++)
                coinArray[i] = Int32.Parse(strData[i]);
            strData = (strUnits.Length > 1 && strUnits[1].Length != 0) ? strUnits[1].Split(',') : new string[0];
            int[] billArray = new int[strData.Length];
            for (i = 0; i < strData.Length; i++)
                billArray[i] = Int32.Parse(strData[i]);
            return new CashUnits(coinArray, billArray);
        }

        /// <summary>
        /// Converts a comma delimited String to an array of CashCount objects
        /// </summary>
        /// <param name="str">The source string, delimited by ',' (Ex. 50:1,30:2, ... or 50:1,STACKER:COLLECTED,30:2 , ...)</param>
        /// <returns>The destination CashCount array</returns>
        private CashCount[] StringToArCashCount(string str)
        {
            // An empty string returns null, not an empty array, and DepositCounts, ReadCashCounts
            // and DirectIO pass that null on. A null string throws at Split. The input is
            // "coins;bills" with items written as "value:count". For example, "10:2,50:1;1000:3"
            // gives coin 10×2, coin 50×1 and bill 1000×3, with coins always first.
            if (str == "")
                return null;

            string[] strCCs;

            string[] coinItems = null;
            string[] billItems = null;
            strCCs = str.Split(';');

            int coinLen = 0;
            // An empty coin part, as in ";1000:3", gives no coin entries. A missing or empty bill
            // part gives no bill entries.
            if (strCCs[0].Length != 0)
            {
                coinItems = strCCs[0].Split(',');
                coinLen = coinItems.Length;
            }
            int billLen = 0;
            if (strCCs.Length>1 &&  strCCs[1].Length != 0)
            {
                billItems = strCCs[1].Split(',');
                billLen = billItems.Length;
            }

            CashCount[] cc = new CashCount[coinLen + billLen];
            int index = 0;
            for (int i = 0; i < coinLen; i++)
            {
                strCCs = coinItems[i].Split(':');
                cc[index] = new CashCount(CashCountType.Coin, Int32.Parse(strCCs[0]), Int32.Parse(strCCs[1]));
                index++;
            }
            for (int i = 0; i < billLen; i++)
            {
                // The item is split before the token test. For the stacker token the pieces are
                // simply unused.
                strCCs = billItems[i].Split(':');
                // The stacker token is only recognised among the bills, where it becomes nominal
                // value -1 with count 0. The same token in the coin part reaches Int32.Parse and
                // throws FormatException. An item without ':' throws IndexOutOfRangeException, and
                // a non-numeric value throws FormatException.
                if (billItems[i] == cSTACKERCOLLECTED_STRINGOPOS)
                    cc[index] = new CashCount(CashCountType.Bill, cSTACKERCOLLECTED_BILLVALUE, 0);
                else
                    cc[index] = new CashCount(CashCountType.Bill, Int32.Parse(strCCs[0]), Int32.Parse(strCCs[1]));
                index++;
            }
            return cc;
        }

        /// <summary>
        /// Converts a CashCount array to a comma delimited String
        /// </summary>
        /// <param name="cashCounts">The original CashCount array</param>
        /// <returns>The resulting comma delimited String. (Ex. 50:1,30:2, ... )</returns>
        private string ArCashCountToString(CashCount[] cashCounts)
        {
            int i;
            string OposNominalPart;
            string coinString = "";
            string billString = "";

            // A null array maps to an empty string. The output always lists coin items before bill
            // items, whatever order the input has.
            if (cashCounts == null)
                return "";

            for (i = 0; i < cashCounts.Length; i++)
            {
                OposNominalPart = cashCounts[i].NominalValue.ToString() + ":" + cashCounts[i].Count.ToString();
                if (cashCounts[i].Type == CashCountType.Coin)
                {
                    if (coinString.Length == 0)
                        coinString = OposNominalPart;
                    else
                        coinString += ("," + OposNominalPart);
                }
                else
                {
                    if (billString.Length == 0)
                        billString = OposNominalPart;
                    else
                        billString += ("," + OposNominalPart);
                }
            }
            // The ';' is only added when there are bills. Bills-only input therefore starts with
            // ';': a single bill 1000×3 gives ";1000:3", which StringToArCashCount reads back as a
            // bill. Coins-only input has no ';' at all.
            if (billString.Length != 0)
                coinString += (";" + billString);

            return coinString;
        }

        /// <summary>
        /// Builds the same "coins;bills" layout as ArCashCountToString from any sequence. A null
        /// sequence throws at the foreach.
        /// </summary>
        private string EnumCashCountToString(IEnumerable<CashCount> cashCounts)
        {
            string OposNominalPart;
            string coinString = "";
            string billString = "";

            foreach (CashCount cc in cashCounts)
            {
                OposNominalPart = cc.NominalValue.ToString() + ":" + cc.Count.ToString();
                if (cc.Type == CashCountType.Coin)
                {
                    if (coinString.Length == 0)
                        coinString = OposNominalPart;
                    else
                        coinString += ("," + OposNominalPart);
                }
                else
                {
                    // A bill with nominal value -1 is written as the stacker token. This is the
                    // reverse of the mapping in StringToArCashCount, so counts parsed from the
                    // device can be sent back through AdjustCashCounts.
                    if (cc.NominalValue == cSTACKERCOLLECTED_BILLVALUE)
                        OposNominalPart = cSTACKERCOLLECTED_STRINGOPOS;

                    if (billString.Length == 0)
                        billString = OposNominalPart;
                    else
                        billString += ("," + OposNominalPart);                    
                }
            }
            if (billString.Length != 0)
                coinString += (";" + billString);

            return coinString;
        }

        /// <summary>
        /// Converts an OPOS uint to a POS.NET ServiceIndex object
        /// </summary>
        /// <param name="ui">The original unsigned integer</param>
        /// <returns>The resulting ServiceIndex object</returns>
        private ServiceIndex IntToServiceIndex(uint ui)
        {
            // Splits the packed OPOS value into its four bytes, lowest byte first. Masking and
            // then dividing by 0x100, 0x10000 or 0x1000000 is the same as shifting right by 8, 16
            // or 24 bits. For example, 0x04030201 becomes ServiceIndex(1, 2, 3, 4).
            return new ServiceIndex(
                (int)(ui                                                               & 0x000000ff),
                (int)((ui  & 0x0000ff00) / 0x100),
                (int)((ui  & 0x00ff0000) / 0x10000),
                (int)((ui  & 0xff000000) / 0x1000000));
        }

        #endregion 

        #region OPOS event handlers

        /// <summary>
        /// OPOS OnDataEvent handler
        /// </summary>
        private void OnDataEvent(int Status)
        {
            // With no subscriber the OPOS event is dropped. Subscribers see this object as the
            // sender.
            if (DataEvent != null)
                DataEvent(this, new DataEventArgs(Status));
        }

        /// <summary>
        /// OPOS OnStatusUpdateEvent handler
        /// </summary>
        private void OnStatusUpdateEvent(int Status)
        {
            if (StatusUpdateEvent != null)
                StatusUpdateEvent(this, new StatusUpdateEventArgs(Status));
        }

        /// <summary>
        /// OPOS OnDirectIOEvent handler
        /// </summary>
        private void OnDirectIOEvent(int EventNumber, ref int pData, ref string pString)
        {
            // The values of pData and pString at the time of the event are copied into the event
            // arguments.
            if (DirectIOEvent != null)
                DirectIOEvent(this, new DirectIOEventArgs(EventNumber, pData, pString));
        }

        #endregion

        #region OPOS Service Object methods

        public override bool AsyncMode
        {
            get
            {
                MustBeOpened();
                return occ.AsyncMode;
            }
            set
            {
                MustBeOpened();
                occ.AsyncMode = value;
                ThrowIfResultCodeError();
            }
        }
        public override int AsyncResultCode
        {
            get
            {
                // Asynchronous results and device status are only read while enabled. Capabilities
                // and lists need only an open device.
                MustBeEnabled();
                return occ.AsyncResultCode;
            }
        }
        public override int AsyncResultCodeExtended
        {
            get
            {
                MustBeEnabled();
                return occ.AsyncResultCodeExtended;
            }
        }
        public override bool CapDeposit
        {
            get
            {
                MustBeOpened();
                return occ.CapDeposit;
            }
        }
        public override bool CapDepositDataEvent
        {
            get
            {
                MustBeOpened();
                return occ.CapDepositDataEvent;
            }
        }
        public override bool CapDiscrepancy
        {
            get
            {
                MustBeOpened();
                return occ.CapDiscrepancy;
            }
        }
        public override bool CapEmptySensor
        {
            get
            {
                MustBeOpened();
                return occ.CapEmptySensor;
            }
        }
        public override bool CapFullSensor
        {
            get
            {
                MustBeOpened();
                return occ.CapFullSensor;
            }
        }
        public override bool CapJamSensor
        {
            get
            {
                MustBeOpened();
                return occ.CapJamSensor;
            }
        }
        public override bool CapNearEmptySensor
        {
            get
            {
                MustBeOpened();
                return occ.CapNearEmptySensor;
            }
        }
        public override bool CapNearFullSensor
        {
            get
            {
                MustBeOpened();
                return occ.CapNearFullSensor;
            }
        }
        public override bool CapPauseDeposit
        {
            get
            {
                MustBeOpened();
                return occ.CapPauseDeposit;
            }
        }
        public override bool CapRealTimeData
        {
            get
            {
                MustBeOpened();
                return occ.CapRealTimeData;
            }
        }
        public override bool CapRepayDeposit
        {
            get
            {
                MustBeOpened();
                return occ.CapRepayDeposit;
            }
        }
        public override CashUnits CurrencyCashList
        {
            get
            {
                MustBeOpened();
                return StringToCashUnits(occ.CurrencyCashList);
            }
        }
        public override string CurrencyCode
        {
            get
            {
                MustBeOpened();
                return occ.CurrencyCode;
            }
            set
            {
                MustBeOpened();
                occ.CurrencyCode = value;
                ThrowIfResultCodeError();
            }
        }
        public override string[] CurrencyCodeList
        {
            get
            {
                MustBeOpened();
                return StringToArString(occ.CurrencyCodeList);
            }
        }
        public override int CurrentExit
        {
            get
            {
                MustBeOpened();
                return occ.CurrentExit;
            }
            set
            {
                MustBeOpened();
                occ.CurrentExit = value;
                ThrowIfResultCodeError();
            }
        }
        public override int CurrentService
        {
            get
            {
                MustBeOpened();
                return occ.CurrentService;
            }
            set
            {
                MustBeOpened();
                occ.CurrentService = value;
                ThrowIfResultCodeError();
            }
        }
        public override int DataCount
        {
            get
            {
                MustBeOpened();
                return occ.DataCount;
            }
        }
        public override bool DataEventEnabled
        {
            get
            {
                MustBeOpened();
                return occ.DataEventEnabled;
            }
            set
            {
                MustBeOpened();
                occ.DataEventEnabled = value;
                ThrowIfResultCodeError();
            }
        }
        public override int DepositAmount
        {
            get
            {
                MustBeOpened();
                return occ.DepositAmount;
            }
        }
        public override CashUnits DepositCashList
        {
            get
            {
                MustBeOpened();
                return StringToCashUnits(occ.DepositCashList);
            }
        }
        public override string[] DepositCodeList
        {
            get
            {
                MustBeOpened();
                return StringToArString(occ.DepositCodeList);
            }
        }
        public override CashCount[] DepositCounts
        {
            get
            {
                MustBeOpened();
                return StringToArCashCount(occ.DepositCounts);
            }
        }
        public override CashDepositStatus DepositStatus
        {
            get
            {
                MustBeEnabled();
                // The OPOS integer code is cast straight to the enum. A number with no matching
                // member comes through as an undeclared enum value.
                return (CashDepositStatus)occ.DepositStatus;
            }
        }
        public override int DeviceExits
        {
            get
            {
                MustBeOpened();
                return occ.DeviceExits;
            }
        }
        public override CashChangerStatus DeviceStatus
        {
            get
            {
                MustBeEnabled();
                return (CashChangerStatus)occ.DeviceStatus;
            }
        }
        public override CashUnits ExitCashList
        {
            get
            {
                MustBeOpened();
                return StringToCashUnits(occ.ExitCashList);
            }
        }
        public override CashChangerFullStatus FullStatus
        {
            get
            {
                MustBeEnabled();
                return (CashChangerFullStatus)occ.FullStatus;
            }
        }
        public override bool RealTimeDataEnabled
        {
            get
            {
                MustBeOpened();
                return occ.RealTimeDataEnabled;
            }
            set
            {
                MustBeOpened();
                occ.RealTimeDataEnabled = value;
                ThrowIfResultCodeError();
            }
        }
        public override int ServiceCount
        {
            get
            {
                MustBeOpened();
                return occ.ServiceCount;
            }
        }
        public override ServiceIndex ServiceIndex
        {
            get
            {
                MustBeOpened();
                // The int is reinterpreted as uint with the same 32 bits in the default unchecked
                // context. A top byte of 0x80 or more therefore still unpacks to a value from 128
                // to 255.
                return IntToServiceIndex((uint)occ.ServiceIndex);
            }
        }
        public override void AdjustCashCounts(IEnumerable<CashCount> cashCounts)
        {
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.AdjustCashCounts(EnumCashCountToString(cashCounts)));
        }
        public override void BeginDeposit()
        {
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.BeginDeposit());
        }
        public override void ClearInput()
        {
            // Clearing input needs only a claim, not an enabled device.
            MustBeClaimed();
            ThrowIfError((ErrorCode)occ.ClearInput());
        }
        public override void DispenseCash(CashCount[] cashCounts)
        {
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.DispenseCash(ArCashCountToString(cashCounts)));
        }
        public override void DispenseChange(int amount)
        {
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.DispenseChange(amount));
        }
        public override void EndDeposit(CashDepositAction successAction)
        {
            MustBeEnabled();
            // The action enum value is passed unchanged as the OPOS integer.
            ThrowIfError((ErrorCode)occ.EndDeposit((int)successAction));
        }
        public override void FixDeposit()
        {
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.FixDeposit());
        }
        public override void PauseDeposit(CashDepositPause pauseAction)
        {
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.PauseDeposit((int)pauseAction));
        }

        public override CashCounts ReadCashCounts()
        {
            // cc is filled in by the device. An empty result becomes a null array inside
            // CashCounts.
            string cc = null;
            bool discrepancy = false;
            ThrowIfError((ErrorCode)occ.ReadCashCounts(ref cc, ref discrepancy));
            return new CashCounts(StringToArCashCount(cc), discrepancy);
        }
        #endregion

        #region Data event

        /// <summary>
        /// Occurs when data has been received from the device.
        /// </summary>
        /// <seealso cref="DataEventHandler">DataEventHandler</seealso>
        /// <seealso cref="DataEventArgs">DataEventArgs</seealso>
        public override event DataEventHandler DataEvent;

        #endregion

    #region Public members and properties of PosCommon

        #region Other member and properties

        /// <summary>
        /// Return true if the device supports firmware comparing, otherwise return false.
        /// </summary>
        public override bool CapCompareFirmwareVersion
        {
            get
            {
                MustBeOpened();
                return occ.CapCompareFirmwareVersion;
            }
        }

        /// <summary>
        /// Indicates the management of power notification by the device.
        /// </summary>
        public override PowerReporting CapPowerReporting
        {
            get
            {
                MustBeOpened();
                return (PowerReporting)occ.CapPowerReporting;
            }
        }

        /// <summary>
        /// Return true if the device supports statistic reporting, false otherwise.
        /// </summary>
        public override bool CapStatisticsReporting
        {
            get
            {
                MustBeOpened();
                return occ.CapStatisticsReporting;
            }
        }

        /// <summary>
        /// Return true if the device supports firmware updating, otherwise return false.
        /// </summary>
        public override bool CapUpdateFirmware
        {
            get
            {
                MustBeOpened();
                return occ.CapUpdateFirmware;
            }
        }

        /// <summary>
        /// Return true if the device supports statistics updating, otherwise return false.
        /// </summary>
        public override bool CapUpdateStatistics
        {
            get
            {
                MustBeOpened();
                return occ.CapUpdateStatistics;
            }
        }

        /// <summary>
        /// Receives the human readable result from the last CheckHealth call.
        /// </summary>
        public override string CheckHealthText
        {
            get
            {
                MustBeOpened();
                return occ.CheckHealthText;
            }
        }

        /// <summary>
        /// Indicates whether or not the application has claimed exclusive use of the specified device.
        /// </summary>
        public override bool Claimed
        {
            get
            {
                MustBeOpened();
                return occ.Claimed;
            }
        }

        /// <summary>
        /// Gets the product description of the device.
        /// </summary>
        public override string DeviceDescription
        {
            // Returns a constant, so it can be read without opening the device.
            get
            {
                return cDeviceDescription;
            }
        }

        /// <summary>
        /// Enables and disables the device.
        /// </summary>
        public override bool DeviceEnabled
        {
            get
            {
                MustBeOpened();
                return occ.DeviceEnabled;
            }
            set
            {
                // Enabling or disabling needs a prior successful Claim, as tracked by bClaimed.
                MustBeClaimed();
                occ.DeviceEnabled = value;
                // The flag is read back from the device rather than copied from value, so a
                // refused enable leaves bEnabled false. It is set before the result check so that
                // it stays in step with the device even when the setter throws.
                bEnabled = occ.DeviceEnabled;
                ThrowIfResultCodeError();
            }
        }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        public override string DeviceName
        {
            get
            {
                return cDeviceName;
            }
        }

        /// <summary>
        /// Disallows the posting of new events to the application.
        /// </summary>
        public override bool FreezeEvents
        {
            get
            {
                MustBeOpened();
                return occ.FreezeEvents;
            }
            set
            {
                MustBeOpened();
                occ.FreezeEvents = value;
                ThrowIfResultCodeError();
            }
        }

        /// <summary>
        /// Reads or sets whether the application would like to be notified of Suspend/Resume power events.
        /// </summary>
        public override PowerNotification PowerNotify
        {
            get
            {
                MustBeOpened();
                return (PowerNotification)occ.PowerNotify;
            }
            set
            {
                MustBeOpened();
                occ.PowerNotify = (int)value;
                ThrowIfResultCodeError();
            }
        }

        /// <summary>
        /// Retrieves the state of the power being supplied to the device.
        /// </summary>
        public override PowerState PowerState
        {
            get
            {
                MustBeOpened();
                return (PowerState)occ.PowerState;
            }
        }

        /// <summary>
        /// Receives the descriptive information for the OPOS POS for .NET service object.
        /// </summary>
        public override string ServiceObjectDescription
        {
            get
            {
                return cServiceObjectDescription;
            }
        }

        /// <summary>
        /// Receives the version number of the OPOS POS for .NET service object.
        /// </summary>
        public override Version ServiceObjectVersion
        {
            get
            {
                // Parsed on every read, so the constant must stay in a form System.Version
                // accepts.
                return new Version(cServiceObjectVersion);
            }
        }

        public override ControlState State
        {
            get
            {
                // While not opened this reports Closed without touching occ, so State can be read
                // at any time.
                if (!bOpened)
                    return ControlState.Closed;
                else
                    return (ControlState)occ.State;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Functions to do an internal test of the device. (Sets ResultCode and ErrorString).
        /// </summary>
        /// <param name="level">The type of test the device will do. See Remarks for details.</param>
        /// <returns>Error string.</returns>
        public override string CheckHealth(HealthCheckLevel level)
        {
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.CheckHealth((int)level));
            // After a successful check, the text is read back as the return value.
            return occ.CheckHealthText;
        }

        /// <summary>
        /// Claims exclusive-use of the device.
        /// </summary>
        /// <param name="timeout">The timeout value in milliseconds. If specified timeout is zero, no wait occurs. If specified the timeout is LockUtility.Infinite, wait forever.</param>
        public override void Claim(int timeout)
        {
            MustBeOpened();
            ThrowIfError((ErrorCode)occ.ClaimDevice(timeout));
            // The flag is only set after the claim succeeds. A failed claim throws first and
            // leaves bClaimed as it was.
            bClaimed = true;
        }

        /// <summary>
        /// Opens the device.
        /// </summary>
        public override void Open()
        {
            MustBeClosed();
            ThrowIfError((ErrorCode)occ.Open(cOPOSServiceObjectLogicalName));
            // bOpened is only set after the OPOS open succeeds, so a failed Open can be retried.
            bOpened = true;
        }

        /// <summary>
        /// Closes the device.
        /// </summary>
        public override void Close()
        {
            MustBeOpened();
            ThrowIfError((ErrorCode)occ.Close());
            // Closing also drops the claim and the enabled state, so all three flags reset. This
            // only happens after a successful close; a failing close leaves them unchanged.
            bOpened = bClaimed = bEnabled = false;
        }

        /// <summary>
        /// Compares a firmware file to the device firmware.
        /// </summary>
        /// <param name="firmwareFileName">The firmware file to be compared.</param>
        /// <returns>A value indicating the results of the comparison.</returns>
        public override CompareFirmwareResult CompareFirmwareVersion(string firmwareFileName)
        {
            MustBeOpened();
            int firmwareResult = 0;
            // The comparison result arrives through the ref argument and is cast to the enum
            // unchanged.
            ThrowIfError((ErrorCode)occ.CompareFirmwareVersion(firmwareFileName, ref firmwareResult));
            return (CompareFirmwareResult)firmwareResult;
        }

        /// <summary>
        /// Executes a device-specific command.
        /// </summary>
        /// <param name="command">The command to be passed to the device.</param> 
        /// <param name="data">Data that can be passed to the device in addition to the command. Specify zero if no data is being sent.</param> 
        /// <param name="obj">An object parameter that can be used with DirectIO commands.</param> 
        /// <returns>Returns a DirectIOData structure containing the passed in command, any data provided by the device and any objects provided by the device.</returns> 
        public override DirectIOData DirectIO(int command, int data, object obj)
        {
            // sobj starts empty and is passed by reference. Every branch returns the data and
            // string as the device wrote them back.
            string sobj = "";
            MustBeOpened();

            switch(command)
            {
                // Both count-reading commands return the device string parsed into CashCounts,
                // with discrepancy always false. An empty string from the device gives a null
                // array.
                case cDIRECTIOCMD_ReadDispensableCashCounts:
                case cDIRECTIOCMD_ReadNotDispensableCashCounts:
                {
                    ThrowIfError((ErrorCode)occ.DirectIO(command, ref data, ref sobj));
                    return new DirectIOData(data, new CashCounts(StringToArCashCount(sobj), false));
                }

                case cDIRECTIOCMD_DispenseCashBillsToStacker:
                {
                    // Only this command requires an enabled device; the others need just an open
                    // one.
                    MustBeEnabled();
                    // obj must be a CashCount array or null. Any other type throws
                    // InvalidCastException, and null is sent as an empty string.
                    sobj = ArCashCountToString((CashCount[])obj);
                    ThrowIfError((ErrorCode)occ.DirectIO(command,ref data, ref sobj));
                    return new DirectIOData(data, null);
                }

                default:
                {
                    // Any other command sends obj as text and returns the device's string in place
                    // of the original object.
                    if (obj != null)
                        sobj = obj.ToString();
                    ThrowIfError((ErrorCode)occ.DirectIO(command,ref data, ref sobj));
                    return new DirectIOData(data, sobj);
                }
            }
        }

        /// <summary>
        /// Releases the exclusive use of the device.
        /// </summary>
        public override void Release()
        {
            MustBeClaimed();
            ThrowIfError((ErrorCode)occ.ReleaseDevice());
            // Releasing also ends the enabled state, so bEnabled is cleared together with
            // bClaimed.
            bClaimed = bEnabled = false;
        }

        /// <summary>
        /// Resets the statistics for the device.
        /// </summary>
        public override void ResetStatistics()
        {
            MustBeEnabled();
            // The empty name is the same one the All category maps to in the overloads below.
            ThrowIfError((ErrorCode)occ.ResetStatistics(""));
        }

        /// <summary>
        /// Resets the statistics defined by the specified statistic parameter for the device statistics.
        /// </summary>
        /// <param name="statistic">The statistic to retrieve.</param>
        public override void ResetStatistic(string statistic)
        {
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.ResetStatistics(statistic));
        }

        /// <summary>
        /// Resets the statistics defined by the specified statistic category parameter for the device statistics.
        /// </summary>
        /// <param name="statistics">The statistic categories to reset.</param>
        public override void ResetStatistics(StatisticCategories statistics)
        {
            string sStat = "";
            // Categories map to statistic name prefixes: "" for All, "M_" for Manufacturer and
            // "U_" for Upos. A value outside these three cases keeps "", which is the same as All.
            switch (statistics)
            {
                case StatisticCategories.All:
                {
                    sStat = "";
                }
                break;
                case StatisticCategories.Manufacturer:
                {
                    sStat = "M_";
                }
                break;
                case StatisticCategories.Upos:
                {
                    sStat = "U_";
                }
                break;
            };
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.ResetStatistics(sStat));
        }

        /// <summary>
        /// Resets the statistics defined by the specified statistics parameter for the device statistics.
        /// </summary>
        /// <param name="statistics">The statistics to reset.</param>
        public override void ResetStatistics(string[] statistics)
        {
            // Names are sent comma-separated, so {"a","b"} becomes "a,b". A null array throws
            // ArgumentNullException before the state check.
            string sStat = String.Join(",", statistics);
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.ResetStatistics(sStat));
        }

        /// <summary>
        /// Retrieves the statistics for the device.
        /// </summary>
        /// <returns>Statistics string</returns>
        public override string RetrieveStatistics()
        {
            string sStat = "";
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.RetrieveStatistics(ref sStat));
            return sStat;
        }

        /// <summary>
        /// Reads the statistics defined by the specified statistic parameter for the device statistics.
        /// </summary>
        /// <param name="statistic">The statistic category to retrieve.</param>
        public override string RetrieveStatistic(string statistic)
        {
            // The requested name goes in through the ref argument, and the device's result
            // replaces it.
            string sStat = statistic;
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.RetrieveStatistics(ref sStat));
            return sStat;
        }

        /// <summary>
        /// Reads the statistics defined by the specified statistic category parameter for the device statistics.
        /// </summary>
        /// <param name="statistics">The statistic categories to retrieve.</param>
        public override string RetrieveStatistics(StatisticCategories statistics)
        {
            string sStat = "";
            switch (statistics)
            {
                case StatisticCategories.All:
                {
                    sStat = "";
                }
                break;
                case StatisticCategories.Manufacturer:
                {
                    sStat = "M_";
                }
                break;
                case StatisticCategories.Upos:
                {
                    sStat = "U_";
                }
                break;
            };
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.RetrieveStatistics(ref sStat));
            return sStat;
        }

        /// <summary>
        /// Reads the statistics defined by the specified statistics parameter for the device statistics.
        /// </summary>
        /// <param name="statistics">The statistics to retrieve.</param>
        public override string RetrieveStatistics(string[] statistics)
        {
            string sStat = String.Join(",", statistics);
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.RetrieveStatistics(ref sStat));
            return sStat;
        }

        /// <summary>
        /// Initiates the updating of the device firmware.
        /// </summary>
        /// <param name="firmwareFileName">The full path to the firmware file to update to.</param>
        public override void UpdateFirmware(string firmwareFileName)
        {
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.UpdateFirmware(firmwareFileName));
        }

        /// <summary>
        /// Updates the statistics defined by the specified statistic and value parameters for the device statistics.
        /// </summary>
        /// <param name="name">The name of the statistic to be updated.</param>
        /// <param name="value">The value for the statistic.</param>
        public override void UpdateStatistic(string name, object value)
        {
            // Sent as "name=value". A null value throws NullReferenceException before the state
            // check.
            string sStat = name + "=" + value.ToString();
            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.UpdateStatistics(sStat));
        }

        /// <summary>
        /// Updates the statistics defined by the specified statistics parameter for the device statistics.
        /// </summary>
        /// <param name="statistics">An array of statistics indicating the statistics to be updated.
        /// If Statistic.Value is zero, then the update statistic will schedule the statistic to be reset.
        /// </param>
        public override void UpdateStatistics(Statistic[] statistics)
        {
            string sStat = "";
            string sNew = "";

            // Two statistics a=1 and b=2 give "a=1,b=2". A null or empty array sends an empty
            // string.
            if (statistics != null)
            {
                for (int i = 0; i < statistics.Length; i++)
                {
                    sNew = statistics[i].Name + "=" + statistics[i].Value.ToString();
                    if (sStat.Length == 0)
                        sStat = sNew;
                    else
                        sStat = sStat + "," + sNew;
                }
            }

            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.UpdateStatistics(sStat));
        }

        /// <summary>
        /// Updates the statistics of the specified statistic category for the device statistics.
        /// </summary>
        /// <param name="statistics">The statistic category to be updated.</param>
        /// <param name="value">The value for the statistics.</param>
        public override void UpdateStatistics(StatisticCategories statistics, object value)
        {
            string sStat = "";

            // Produces "=value", "M_=value" or "U_=value"; for example, Manufacturer with 0 gives
            // "M_=0". A null value throws NullReferenceException.
            switch (statistics)
            {
                case StatisticCategories.All:
                {
                    sStat = "=" + value.ToString();
                }
                break;
                case StatisticCategories.Manufacturer:
                {
                    sStat = "M_=" + value.ToString();
                }
                break;
                case StatisticCategories.Upos:
                {
                    sStat = "U_=" + value.ToString();
                }
                break;
            };

            MustBeEnabled();
            ThrowIfError((ErrorCode)occ.UpdateStatistics(sStat));
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when DirectIO has data to deliver to the application.
        /// </summary>
        public override event DirectIOEventHandler DirectIOEvent;

        /// <summary>
        /// Occurs when the device detects one or more physical status changes from its device sensors.
        /// </summary>
        public override event StatusUpdateEventHandler StatusUpdateEvent;

        #endregion

        #endregion
    }

}
