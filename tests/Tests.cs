/*
 * Tests the library and the program's entry point against the scale stub, which serves scale 1
 * (1250, still), scale 2 (700, still) and scale 3 (800, unsettled). Each test runs in a new
 * temporary current directory, writes its INI files there and checks the output file or the
 * console text.
 */
using NetWiCoLib;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>Úlohy programu proti náhradě serveru a pravidla, na kterých stojí.</summary>
    public class NetWiCoTests
    {
        private const int Port = 5098;
        private readonly String today = DateTime.Now.ToString("yyyy-MM-dd");
        private readonly NetWiCoUDPClient client = new() { SecondsBeforeExpiration = 1, ServerIpAddressString = "127.0.0.1", ServerUdpPort = Port };

        static NetWiCoTests()
        {
            // The static constructor starts the server once, so every test shares port 5098; as a
            // background thread, it does not keep the process alive while it is blocked in
            // Receive.
            new Thread(() => Stubs.ScaleServer.Serve(Port, new[] { "1=1250", "2=700", "3=800~" })) { IsBackground = true }.Start();
        }

        public NetWiCoTests()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            // Waits up to 5 s for the server to answer; the result is not checked.
            SpinWait.SpinUntil(() => client.TryGetValue(1, out _), 5000);
        }

        private static void WriteIni(int netId, String line = "")
        {
            File.WriteAllText($"server{netId}.ini", $"[Network]\nNetName=Vaha{netId}\n{line}\nNetId={netId}\nServerIpAddress=127.0.0.1\nServerUdpPort={Port}\n"
                + $"[Timer]\nInterval=1\n[Output]\nFile=vahy.txt\nValuesInFileCount=2\nValuesInFileIndex={(netId - 1) % 2}\nFullDateTimePattern=yyyy-MM-dd");
        }

        private static String Run(params String[] args)
        {
            StringWriter output = new();
            Console.SetOut(output);
            // Invokes the entry point of the assembly holding FileOutput, passing args as its
            // single string array.
            typeof(FileOutput).Assembly.EntryPoint.Invoke(null, new Object[] { args });
            return output.ToString();
        }

        [Fact]
        public void EveryConnectionIsReadAtStandStillIntoOneFile()
        {
            WriteIni(1);
            WriteIni(2);
            Run();
            Assert.Equal(new[] { today + ";1250", today + ";700" }, File.ReadAllLines("vahy.txt"));
        }

        [Fact]
        public void NamePicksOnlyItsConnectionIgnoringCaseAndKeepsOtherLines()
        {
            WriteIni(1);
            WriteIni(2);
            File.WriteAllLines("vahy.txt", new[] { "old", "old" });
            Run("VAHA2");
            Assert.Equal(new[] { "old", today + ";700" }, File.ReadAllLines("vahy.txt"));
        }

        [Fact]
        public void FastReadsAnUnsettledScale()
        {
            WriteIni(3);
            Assert.Contains("Váha Vaha3 = 800", Run("", "fast"));
        }

        [Fact]
        public void MissingIniFileIsReported()
        {
            Assert.Throws<IniFileNotFoundException>(() => new IniReader().ReadFromIniFiles("server?.ini", ""));
        }

        [Theory]
        [InlineData("NetId=abc")]
        [InlineData("[Display]")]
        [InlineData("Color=red")]
        [InlineData("NetName")]
        public void BadLineIsReportedWithFileAndLine(String line)
        {
            WriteIni(1, line);
            IniFileParseException ex = Assert.Throws<IniFileParseException>(() => new IniReader().ReadFromIniFiles("server?.ini", "Timer"));
            Assert.Equal("Chyba v souboru server1.ini na řádku 3.", ex.Message);
        }

        [Fact]
        public void UnsettledScaleTimesOutAndUnknownScaleFails()
        {
            // Scale 3 never settles, so this returns false after about one second.
            Assert.False(client.TryGetStandStillValue(3, out _));
            Assert.False(client.TryGetValue(9, out _));
        }

        [Fact]
        public void EchoTellsARunningServerFromAStoppedOne()
        {
            Assert.Equal("Server 127.0.0.1:5098 odpověděl na echo.", client.SendEcho());
            // Nothing answers on port 5097, so the receive fails and the echo reports no answer.
            client.ServerUdpPort = 5097;
            Assert.Equal("Server 127.0.0.1:5097 neodpověděl na echo.", client.SendEcho());
        }

        [Fact]
        public void FileOutputSkipsWhenOffAndFailsIntoAMissingFolder()
        {
            Assert.True(new FileOutput(1, 0) { FileSend = false, FileName = "off.txt" }.SetLastValue(1));
            Assert.False(File.Exists("off.txt"));
            // The folder does not exist in the new temporary directory, so writing throws and the
            // method returns false.
            Assert.False(new FileOutput(1, 0) { FileSend = true, FileName = "missing/vahy.txt" }.SetLastValue(1));
        }
    }
}
