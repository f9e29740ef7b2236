/*
 * xUnit tests that queue one window ticket per printer channel through TestHost and read what
 * lands on the fake device or in the message list. The channels are network, serial, PDF printer,
 * USB device file and an unknown queue. Each test waits with TestHost.WaitFor for output or
 * failure messages rather than sleeping a fixed time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// The window ticket (ptype 1) on each channel, and the failure paths of its network and
    /// serial branches: a failed job is put back on the queue and printed once the printer is back.
    /// </summary>
    public class ChannelTests
    {
        [Fact]
        public void NetworkTicketLandsAsGb18030()
        {
            string file;
            Process np = TestHost.NetPrinter("127.0.0.2", out file);
            try
            {
                TestHost.AddPrinter("ip127.0.0.2", psize: "80");
                TestHost.Queue("ip127.0.0.2", 1, QueueTests.WindowTicket("B3"));
                // The wait ends on GS V, the cut command, so the ticket is complete before its
                // text is checked. The second argument shows what was read if the wait fails.
                Assert.True(TestHost.WaitFor(() => TestHost.Read(file, "GB18030").Contains("\u001dV")), TestHost.Read(file, "GB18030"));
                string text = TestHost.Read(file, "GB18030");
                Assert.Contains("B3号桌 007", text);
                Assert.Contains("宫保鸡丁", text);
                Assert.Contains("米饭", text);
            }
            finally
            {
                np.Kill();
            }
        }

        [Fact]
        public void NetworkFailuresAreRetriedUntilThePrinterIsBack()
        {
            TestHost.AddPrinter("ip127.0.0.3");
            TestHost.Queue("ip127.0.0.3", 1, QueueTests.WindowTicket("C4"));
            // nothing listening: requeued as a network job, the failure shown
            Assert.True(TestHost.WaitFor(() => TestHost.Messages().Count(m => m.Contains("初始化127.0.0.3的打印机参数失败")) >= 2));

            string file;
            Process np = TestHost.NetPrinter("127.0.0.3", out file, "0x80");
            try
            {
                // paper out: requeued, nothing printed
                Assert.True(TestHost.WaitFor(() => TestHost.Messages().Any(m => m.Contains("127.0.0.3的打印机处于非正常状态") && m.Contains("缺纸"))));
                // The printer in the failing state must receive no bytes at all.
                Assert.Equal("", TestHost.Read(file));
            }
            finally
            {
                np.Kill();
                // Waiting for exit lets the failing fake printer release its address before the
                // healthy one starts on the same address.
                np.WaitForExit();
            }
            np = TestHost.NetPrinter("127.0.0.3", out file);
            try
            {
                // The ticket still pending from the failed attempts now prints on the healthy
                // printer.
                Assert.True(TestHost.WaitFor(() => TestHost.Read(file, "GB18030").Contains("C4号桌")));
            }
            finally
            {
                np.Kill();
            }
        }

        [Fact]
        public void SerialTicketIsRetriedUntilThePortOpens()
        {
            string port = Path.Combine(TestHost.Dir, "COM7");
            // A directory where the port file would be makes opening the port fail. Deleting it
            // lets a later retry open the port.
            Directory.CreateDirectory(port);
            TestHost.AddPrinter("COM7");
            TestHost.Queue("COM7", 1, QueueTests.WindowTicket("D5"));
            // a port that cannot be opened: requeued with its name unchanged
            Assert.True(TestHost.WaitFor(() => TestHost.Messages().Count(m => m.Contains("初始化COM7的打印机参数失败")) >= 2));
            Directory.Delete(port);
            Assert.True(TestHost.WaitFor(() => TestHost.Read(port, "GB18030").Contains("\u001dV")), TestHost.Read(port, "GB18030"));
            string text = TestHost.Read(port, "GB18030");
            Assert.Contains("D5号桌", text);
            Assert.Contains("宫保鸡丁", text);
        }

        [Fact]
        public void WindowsPrinterTicketLandsAsPdf()
        {
            // Taken one second back, so a PDF written in the same second as the start still counts
            // as new.
            DateTime start = DateTime.Now.AddSeconds(-1);
            TestHost.AddPrinter("PDF");
            TestHost.Queue("PDF", 1, QueueTests.WindowTicket("E6"));
            // The PDF path is given 60 seconds.
            Assert.True(TestHost.WaitFor(() => TestHost.PdfText(start).Contains("米饭"), 60), TestHost.PdfText(start));
            string text = TestHost.PdfText(start);
            Assert.Contains("E6", text);
            Assert.Contains("宫保鸡丁", text);
        }

        [Fact]
        public void UsbTicketLandsInTheDeviceFile()
        {
            string file = Path.GetFullPath("usb-test.prn");
            File.Delete(file);
            TestHost.AddPrinter(@"USB\VID_0416&PID_5011\TEST");
            TestHost.Queue(@"USB\VID_0416&PID_5011\TEST", 1, QueueTests.WindowTicket("F7"));
            Assert.True(TestHost.WaitFor(() => TestHost.Read(file).Contains("米饭")), TestHost.Read(file));
            Assert.Contains("F7", TestHost.Read(file));
            // ESC m in the device file shows the printer bytes reached it.
            Assert.Contains("\u001bm", TestHost.Read(file));
        }

        [Fact]
        public void UnknownWindowsPrinterIsRetriedWithItsMessage()
        {
            TestHost.AddPrinter("NoSuchQueue");
            TestHost.Queue("NoSuchQueue", 1, QueueTests.WindowTicket("G8"));
            // A message counts whether the name starts it or follows a space, such as the one
            // after a time prefix. Two messages show the job was retried.
            Assert.True(TestHost.WaitFor(() => TestHost.Messages().Count(m => m.StartsWith("NoSuchQueue打印机异常") || m.Contains(" NoSuchQueue打印机异常")) >= 2), string.Join("\n", TestHost.Messages()));
            TestHost.RemovePrinter("NoSuchQueue");
        }
    }
}
