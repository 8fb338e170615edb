using System;
using Microsoft.PointOfService;
using Xunit;

namespace Draratix.PointOfService.Tests
{
    // One class: tests that reach the drawer through OPOSCashChanger.LastOpened must not run side by side.
    public class DraratixSimulatorTests
    {
        static ErrorCode Fails(Action call) => Assert.Throws<PosControlException>(call).ErrorCode;

        [Fact]
        public void Lifecycle()
        {
            var so = new DraratixSimulator();
            Assert.Equal(ErrorCode.Closed, Fails(() => so.Claim(0)));
            so.Open();
            Assert.Equal(ControlState.Idle, so.State);
            Assert.Equal(ErrorCode.Illegal, Fails(so.Open));
            Assert.Equal(ErrorCode.NotClaimed, Fails(() => so.DeviceEnabled = true));
            so.Claim(1000);
            Assert.True(so.Claimed);
            Assert.Equal(ErrorCode.Disabled, Fails(() => so.DispenseChange(10)));
            so.DeviceEnabled = true;
            Assert.True(so.DeviceEnabled);
            so.Release();
            Assert.False(so.Claimed);
            so.Close();
            Assert.Equal(ControlState.Closed, so.State);
        }
    }
}
