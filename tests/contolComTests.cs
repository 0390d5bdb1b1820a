/*
 * Tests the static contolCom against a Python stub board, which the constructor starts on one port
 * at 19200 with four seeded registers. Each test then drives contolCom against that stub, and
 * Dispose closes the port and kills the stub. Because contolCom is used statically, the baud set
 * here applies to every call a test makes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GUI5R7529
{
    // Runs under stubs/plug.sh, so that /dev/ttyUSB0 is the one port listed.
    public class contolComTests : IDisposable
    {
        const string port = "/dev/ttyUSB0";
        Process board;

        public contolComTests()
        {
            string stub = Path.GetFullPath("../../../../stubs/board.py", AppContext.BaseDirectory);
            // The stub's arguments are the port, the baud and the register seeds. 010010=04d2
            // seeds 01 at 0x10 with 0x04d2 = 1234, and the other three seeds are malformed.
            board = Process.Start(new ProcessStartInfo("python3", stub + " " + port + " 19200 010010=04d2 010011=04d20 010012=123 010013=04d2zz")
            {
                RedirectStandardOutput = true
            });
            // Blocks until the stub prints its first line, so no test touches the port before
            // then.
            board.StandardOutput.ReadLine();
            contolCom.SetBaud(19200);
        }

        public void Dispose()
        {
            contolCom.CloseCom();
            board.Kill();
            board.WaitForExit();
        }

        [Fact]
        public void PortFindFindsTheBoard()
        {
            Assert.Equal(port, contolCom.PortFind());
        }

        [Fact]
        public void OpenComOpensANamedPort()
        {
            Assert.True(contolCom.OpenCom(port));
        }

        [Fact]
        public void GetComValReadsARegister()
        {
            contolCom.OpenCom(port);
            Assert.Equal(1234, contolCom.GetComVal("01", 0x10));
        }

        [Fact]
        public void CloseComClosesThePort()
        {
            contolCom.OpenCom(port);
            contolCom.CloseCom();
            // Once the port is closed, a read is expected to give 0xf009 instead of a value.
            Assert.Equal(unchecked((short)0xf009), contolCom.GetComVal("01", 0x10));
        }

        [Theory]
        [InlineData(0x20, 0xf000)]//no such register: no reply
        [InlineData(0x11, 0xf001)]
        [InlineData(0x12, 0xf002)]
        [InlineData(0x13, 0xf002)]//checksum not hex
        public void GetComValFailureCodes(short adr, int code)
        {
            contolCom.OpenCom(port);
            Assert.Equal(unchecked((short)code), contolCom.GetComVal("01", adr));
        }

        [Fact]
        public void PortFindGivesCOM0AtAnotherBaud()
        {
            // At a baud the stub doesn't use, PortFind is expected to give "COM0".
            contolCom.SetBaud(9600);
            Assert.Equal("COM0", contolCom.PortFind());
        }

        [Fact]
        public void OpenComFailsForAMissingPort()
        {
            Assert.False(contolCom.OpenCom("/dev/ttyUSB9"));
        }
    }
}
