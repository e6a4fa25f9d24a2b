using System;
using System.Collections.Generic;
using System.Threading;
using BoardStandIn;
using ModbusLib;
using Xunit;

namespace DataTACLib.Tests
{
    /// <summary>Discover, through the ModbusLib replacement, against the board stand-in on loopback.</summary>
    public class ModbusLinkTests
    {
        [Fact]
        public void DiscoverRaisesAnEventForTheBoardThatAnswers()
        {
            var board = new Board();
            var modbus = Modbus.CreateModbus(Modbus.ModbusType.TCPIP);
            try
            {
                modbus.DiscoverAddress = "127.0.0.1";
                modbus.DiscoverPort = board.AnswerDiscover(0, "00:50:C2:12:34:56", "CB4 TAC6");
                var discovered = new List<DiscoveredEventArgs>();
                modbus.m_modbusEventHandler.RaiseDiscoveredEvent += (s, e) => { lock (discovered) discovered.Add(e); };
                modbus.Discover(true);
                for (int i = 0; i < 100 && discovered.Count == 0; i++)
                    Thread.Sleep(20);
                modbus.Discover(false);

                lock (discovered)
                {
                    Assert.NotEmpty(discovered);
                    Assert.Equal("TAC", discovered[0].Type);
                    Assert.Equal(new[] { "00:50:C2:12:34:56" }, discovered[0].MacAddress);
                    Assert.Equal(new[] { "127.0.0.1" }, discovered[0].IPAdddress);
                    Assert.Equal(new[] { "CB4 TAC6" }, discovered[0].ControlBoard);
                }
            }
            finally
            {
                board.Stop();
            }
        }
    }
}
