// Does a POS for .NET host's part: finds the Draratix service object, fills the drawer and pays change.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.PointOfService;

// Picks the first class in the Draratix.PointOfService.Simulator assembly whose ServiceObject
// attribute names a CashChanger called DraratixSimulator, then opens, claims and enables it, loads
// the counts, pays the change and prints the counts before and after. Exits with 2 on bad
// arguments, 1 on a PosControlException, else 0.
if (args.Length != 2 || !int.TryParse(args[1], out int amount))
{
    Console.WriteLine("usage: CashChangerHost <cash, OPOS form: \"10:20,50:10;1000:5\"> <change to pay>");
    return 2;
}

Type type = Assembly.Load("Draratix.PointOfService.Simulator").GetTypes().First(t =>
    t.GetCustomAttribute<ServiceObjectAttribute>() is { DeviceType: DeviceType.CashChanger, Name: "DraratixSimulator" });
var changer = (CashChanger)Activator.CreateInstance(type);

string Counts(CashCount[] counts) => string.Join(" ", counts.Select(c => $"{c.NominalValue}:{c.Count}"));

try
{
    changer.Open();
    changer.Claim(1000);
    changer.DeviceEnabled = true;
    string[] parts = args[0].Split(';');
    // The part index picks the type: the text before the first ';' is coins and every later part
    // is bills, so "10:20,50:10;1000:5" loads coins 10x20 and 50x10 and bills 1000x5.
    changer.AdjustCashCounts(parts.SelectMany((part, bills) => part.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(item =>
        new CashCount(bills == 0 ? CashCountType.Coin : CashCountType.Bill, int.Parse(item.Split(':')[0]), int.Parse(item.Split(':')[1])))));
    Console.WriteLine("before: " + Counts(changer.ReadCashCounts().Counts));
    changer.DispenseChange(amount);
    Console.WriteLine("after:  " + Counts(changer.ReadCashCounts().Counts) + " (" + changer.DeviceStatus + ")");
    changer.DeviceEnabled = false;
    changer.Release();
    changer.Close();
    return 0;
}
catch (PosControlException e)
{
    Console.WriteLine("error: " + e.ErrorCode);
    return 1;
}
