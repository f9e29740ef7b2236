/*
 * Queues report and slip jobs under ptype 7 to 10, and drives the main window's test print, then
 * reads what reaches each kind of port. PDF output is written by CUPS and read with pdftotext; LPT
 * and USB output lands in working-folder files, COM output in files under TestHost.Dir, and
 * network output in stub printers' files. The payload builders use distinct shop names and a
 * trailing 七 in item names, so each assertion matches only its own ticket in shared output.
 * Failures counts a host's init-failure messages, and OpenTo reads /proc/net/tcp. The retry and
 * fault tests use both to show that jobs were requeued or dropped and that sockets were closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// Reports and slips through the main window's queue: yingye (7), cui (8), jiaoban (9),
    /// paidui (10), and the test print from the main window's box.
    /// </summary>
    public class ReportTicketTests
    {
        /// <summary>
        /// Builds the business-report payload for ptype 7. The first payment line has one refund
        /// worth 30 and should gain a refund row, "——微信七退款", and the amounts are expected with two
        /// decimals (1234.5 as 1234.50). "chongzhiunms" is the key as the program reads it.
        /// </summary>
        static Dictionary<string, object> Yingye()
        {
            return new Dictionary<string, object>
            {
                { "shopname", "营业七号店" }, { "ydate", "2026-12-14" }, { "yingyenums", "37" }, { "yingyee", "1234.5" },
                { "lines", new[] {
                    new { name = "微信七", nums = "20", svalue = "800", tnums = "1", tvalue = "30", cvalue = "0" },
                    new { name = "现金七", nums = "17", svalue = "434.5", tnums = "0", tvalue = "0", cvalue = "0" } } },
                { "xiaofeinums", "5" }, { "xiaofei", "210" }, { "chongzhiunms", "3" }, { "chongzhi", "500" }, { "yhnums", "4" }, { "youhui", "25.5" },
            };
        }

        /// <summary>
        /// Builds the reminder slip for ptype 8. The second item's name is long enough to wrap: its
        /// first twelve characters are checked on their own, and its last character is expected
        /// right after the quantity, as "2七".
        /// </summary>
        static Dictionary<string, object> Cui(string table)
        {
            return new Dictionary<string, object>
            {
                { "shopname", "催菜七号店" }, { "tablename", table }, { "createdate", "2026-12-14 11:30" }, { "ctime", "2026-12-14 11:55" },
                { "items", new[] { new { name = "水煮鱼七", num = "1" }, new { name = "特别长的一道菜名字要折行七", num = "2" } } },
            };
        }

        /// <summary>
        /// Builds the handover payload for ptype 9. Amounts are expected as two decimals followed
        /// by 元. The member-card payway gets a consumption suffix. Returns print by count ("1份") or
        /// by weight ("0.5斤") depending on which field is nonzero.
        /// </summary>
        static Dictionary<string, object> Jiaoban()
        {
            return new Dictionary<string, object>
            {
                { "shopname", "交班七号店" }, { "sdate", "2026-12-14 08:00至16:00" }, { "overplus", "100" }, { "pettycash", "200" },
                { "xianjin", "1300.5" }, { "totalmoney", "2888.8" },
                { "payways", new[] {
                    new { id = "1", payway = "现金七", money = "1300.5" },
                    new { id = "2", payway = "微信七", money = "1588.3" },
                    new { id = "3", payway = "会员卡七", money = "99" } } },
                { "todaySalesList", new[] {
                    new { name = "红烧肉七", proUnit = "份", count = "12", expCount = "1", expWeight = "0", multPrice = "456" },
                    new { name = "鲈鱼七", proUnit = "斤", count = "3", expCount = "0", expWeight = "0.5", multPrice = "180" } } },
            };
        }

        /// <summary>
        /// Builds the queue-number payload for ptype 10. tablesize "B" and number 27 are expected
        /// as "B27号", with the "3-4人用餐" head-count line, and cnt 4 as the waiting count.
        /// </summary>
        static Dictionary<string, object> Paidui()
        {
            return new Dictionary<string, object> { { "shopname", "排队七号店" }, { "tablesize", "B" }, { "number", "27" }, { "cnt", "4" } };
        }

        /// <summary>
        /// Unlike Assert.Contains, this puts the whole ticket text in the failure message, which
        /// helps when a long ticket misses one part.
        /// </summary>
        static void AssertAll(string text, params string[] parts)
        {
            foreach (string part in parts)
            {
                Assert.True(text.Contains(part), part + " missing in:\n" + text);
            }
        }

        /// <summary>
        /// Types the printer name in the main window's box and clicks its test-print button.
        /// </summary>
        static void TestPrint(string name)
        {
            // The window's controls belong to the UI thread, so the typing and the click go
            // through Invoke. Reading Form also starts the host if no test has yet.
            TestHost.Form.Invoke(new Action(() =>
            {
                TestHost.Form.Controls.OfType<TextBox>().First().Text = name;
                TestHost.Form.Controls.OfType<Button>().First().PerformClick();
            }));
        }

        static int Failures(string host)
        {
            // Messages accumulate over all tests, so each test uses its own address and compares
            // against counts it can predict.
            return TestHost.Messages().Count(m => m.Contains("初始化" + host + "的打印机参数失败"));
        }

        /// <summary>
        /// This machine's connections to host:9100 still open on our side (established or close
        /// wait), from /proc/net/tcp.
        /// </summary>
        static int OpenTo(string host)
        {
            string remote = BitConverter.ToUInt32(System.Net.IPAddress.Parse(host).GetAddressBytes(), 0).ToString("X8") + ":238C";
            return File.ReadAllLines("/proc/net/tcp").Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Count(f => f[2] == remote && (f[3] == "01" || f[3] == "08"));
        }

        [Fact]
        public void YingyeReportOnWindowsPrinter()
        {
            // start is moved back one second so that a PDF written in the same second still
            // counts. PdfText reads every PDF since start, so the second report adds to the text
            // rather than replacing it.
            DateTime start = DateTime.Now.AddSeconds(-1);
            TestHost.AddPrinter("PDF");
            TestHost.Queue("PDF", 7, Yingye());
            // CUPS and PDF conversion are slower than port files, hence the 60-second wait.
            Assert.True(TestHost.WaitFor(() => TestHost.PdfText(start).Contains("营业七号店"), 60), TestHost.PdfText(start));
            AssertAll(TestHost.PdfText(start), "营业明细", "1234.50", "—微信七", "800.00", "——微信七退款", "—现金七", "434.50",
                "—会员消费", "210", "—会员充值", "500", "—优惠", "25.5");

            // no payment lines: the member, top-up and discount rows still print
            Dictionary<string, object> empty = Yingye();
            empty["shopname"] = "营业空明细店";
            // An empty lines array tests the report with no payment rows. The new values for the
            // three remaining rows differ from the first report's, so only this report can match
            // them.
            empty["lines"] = new object[0];
            empty["xiaofei"] = "321.7";
            empty["chongzhi"] = "654.3";
            empty["youhui"] = "9.75";
            TestHost.Queue("PDF", 7, empty);
            Assert.True(TestHost.WaitFor(() => TestHost.PdfText(start).Contains("营业空明细店"), 60), TestHost.PdfText(start));
            AssertAll(TestHost.PdfText(start), "321.7", "654.3", "9.75");
        }

        [Fact]
        public void YingyeReportOnANetworkPrinterNearPaperEndIsShown()
        {
            string file;
            Process np = TestHost.NetPrinter("127.0.16.28", out file, "0x40");
            try
            {
                TestHost.AddPrinter("ip127.0.16.28");
                TestHost.Queue("ip127.0.16.28", 7, Yingye());
                // A 0x40 status is expected to be reported in the message list, paper near end,
                // and to send no bytes to the printer.
                Assert.True(TestHost.WaitFor(() => TestHost.Messages().Any(m => m.Contains("127.0.16.28的打印机处于非正常状态") && m.Contains("纸将尽"))), string.Join("\n", TestHost.Messages()));
                Assert.Equal("", TestHost.Read(file));
            }
            finally
            {
                np.Kill();
            }
        }

        [Fact]
        public void CuiSlipOnUsb()
        {
            string file = Path.GetFullPath("usb-test.prn");
            File.Delete(file);
            // The USB printer's output goes to usb-test.prn in the working folder.
            TestHost.AddPrinter(@"USB\VID_0416&PID_5011\TEST");
            TestHost.Queue(@"USB\VID_0416&PID_5011\TEST", 8, Cui("U7"));
            Assert.True(TestHost.WaitFor(() => TestHost.Read(file).Contains("水煮鱼七")), TestHost.Read(file));
            // The first wait sees the items; the second waits for the ESC m sequence that follows
            // them, so the whole slip is there before the layout is checked.
            Assert.True(TestHost.WaitFor(() => TestHost.Read(file).Contains("\u001bm")), TestHost.Read(file));
            AssertAll(TestHost.Read(file), "【催菜】", "U7号桌", "下单时间     2026-12-14 11:30", "催菜时间     2026-12-14 11:55",
                "特别长的一道菜名字要折行", "2七");
        }

        [Fact]
        public void CuiSlipSkipsPrintersWithCuicaiOff()
        {
            string off = Path.Combine(TestHost.Dir, "COM71"), on = Path.Combine(TestHost.Dir, "COM72");
            TestHost.AddPrinter("COM71", isprintcuicai: "0");
            TestHost.AddPrinter("COM72", isprintcuicai: "1");
            TestHost.Queue("COM71", 8, Cui("R71"));
            TestHost.Queue("COM72", 8, Cui("R72"));
            // taken in order: once COM72 has its slip, COM71's job is done
            Assert.True(TestHost.WaitFor(() => TestHost.Read(on, "GB18030").Contains("\u001dV")), TestHost.Read(on, "GB18030"));
            AssertAll(TestHost.Read(on, "GB18030"), "R72号桌", "水煮鱼七");
            // No file for COM71 means its slip was never written, not even partly.
            Assert.False(File.Exists(off));
        }

        [Fact]
        public void CuiSlipOnAWindowsPrinterWhoseNameHoldsIp()
        {
            // "Receipt" (a cups-pdf queue made by scripts/setup.sh) holds "ip" but does not start
            // with it: a Windows printer, not a network one
            DateTime start = DateTime.Now.AddSeconds(-1);
            // A printer named Receipt must reach the Windows path, and the test confirms this
            // through the PDF text. On timeout it shows the messages, since the PDF would be
            // empty.
            TestHost.AddPrinter("Receipt");
            TestHost.Queue("Receipt", 8, Cui("P24"));
            Assert.True(TestHost.WaitFor(() => TestHost.PdfText(start).Contains("P24号桌"), 60), string.Join("\n", TestHost.Messages()));
            AssertAll(TestHost.PdfText(start), "【催菜】", "水煮鱼七");
        }

        [Fact]
        public void JiaobanHandoverOnNetwork()
        {
            string file;
            Process np = TestHost.NetPrinter("127.0.3.1", out file);
            try
            {
                TestHost.AddPrinter("ip127.0.3.1", psize: "80");
                TestHost.Queue("ip127.0.3.1", 9, Jiaoban());
                Assert.True(TestHost.WaitFor(() => TestHost.Read(file, "GB18030").Contains("\u001dV")), TestHost.Read(file, "GB18030"));
                // The handover ticket is checked in full: the shift range, cash and takings, one
                // row per payway, and the day's sales with counts, returns and totals.
                AssertAll(TestHost.Read(file, "GB18030"), "交班七号店", "交班小票", "2026-12-14 08:00至16:00", "班前现金金额", "100.00元",
                    "备用金", "200.00元", "本班现金余额", "1300.50元", "本班营收", "2888.80元", "——现金七", "——微信七", "1588.30元",
                    "——会员卡七消费", "99.00元", "今日销量", "红烧肉七", "12份", "1份", "456元", "鲈鱼七", "3斤", "0.5斤", "180元");
            }
            finally
            {
                np.Kill();
            }
        }

        [Fact]
        public void PaiduiNumberOnSerial()
        {
            // COM73 is a file under TestHost.Dir. Nothing deletes it first, so a name used only
            // here keeps other output out.
            string port = Path.Combine(TestHost.Dir, "COM73");
            TestHost.AddPrinter("COM73", psize: "80");
            TestHost.Queue("COM73", 10, Paidui());
            Assert.True(TestHost.WaitFor(() => TestHost.Read(port, "GB18030").Contains("\u001dV")), TestHost.Read(port, "GB18030"));
            AssertAll(TestHost.Read(port, "GB18030"), "取号时间：", "排队七号店", "3-4人用餐", "B27号", "当前等待4桌");
        }

        [Fact]
        public void TestPrintFromTheWindowOnLpt()
        {
            string file = Path.GetFullPath("lpt1-test.prn");
            File.Delete(file);
            // The test print builds its own fixed page, so no payload is queued. "ok test" is the
            // last part it waits for.
            TestPrint("LPT1");
            Assert.True(TestHost.WaitFor(() => TestHost.Read(file).Contains("ok test")), TestHost.Read(file));
            AssertAll(TestHost.Read(file), "菜单 【455】", "So You Want？", "厨房:123", "我找到了哈哈哈");
        }

        [Fact]
        public void TestPrintOnAnAwayNetworkPrinterIsRetriedUntilItIsBack()
        {
            TestPrint("ip127.0.3.4");
            // At least one failure message must appear before the stub starts, so the page is
            // known to have failed and been requeued while no printer was listening.
            Assert.True(TestHost.WaitFor(() => Failures("127.0.3.4") >= 1, 60), string.Join("\n", TestHost.Messages()));

            string file;
            Process np = TestHost.NetPrinter("127.0.3.4", out file);
            try
            {
                // Once the stub is listening, a later retry delivers the page. The test print then
                // has to go through to the cut.
                Assert.True(TestHost.WaitFor(() => TestHost.Read(file, "GB18030").Contains("\u001dV"), 60), TestHost.Read(file, "GB18030"));
                AssertAll(TestHost.Read(file, "GB18030"), "菜单 【455】", "厨房:123 送单人:44");
            }
            finally
            {
                np.Kill();
            }
        }

        [Fact]
        public void TestPrintClosesTheNetworkPortWhenThePrinterReportsAFault()
        {
            string file;
            // paper near end before printing: requeued, the port closed between the tries
            Process np = TestHost.NetPrinter("127.0.9.1", out file, "0x40");
            try
            {
                TestPrint("ip127.0.9.1");
                // The two-second pause lets at least one try run against the 0x40 status. OpenTo
                // must then drop to zero within three seconds, and nothing may have been written.
                System.Threading.Thread.Sleep(2000);
                Assert.True(TestHost.WaitFor(() => OpenTo("127.0.9.1") == 0, 3));
                Assert.Equal("", TestHost.Read(file));
            }
            finally
            {
                np.Kill();
                // WaitForExit makes sure the old stub is gone before a new one takes the same
                // address, and the requeued test print keeps retrying meanwhile.
                np.WaitForExit();
            }
            // status 0 passes the check before printing but not the one after it: shown, the port closed
            np = TestHost.NetPrinter("127.0.9.1", out file, "0x00");
            try
            {
                Assert.True(TestHost.WaitFor(() => TestHost.Messages().Any(m => m.Contains("127.0.9.1打印异常打印机状态错误")), 60), string.Join("\n", TestHost.Messages()));
                // After the status error the connection must also be closed, not left in
                // close-wait.
                Assert.True(TestHost.WaitFor(() => OpenTo("127.0.9.1") == 0, 3));
            }
            finally
            {
                np.Kill();
            }
        }

        [Fact]
        public void FailedSlipsAreRetriedAsTheirKindButTheReportIsDropped()
        {
            TestHost.AddPrinter("ip127.0.3.2");
            TestHost.AddPrinter("ip127.0.3.3");
            TestHost.Queue("ip127.0.3.2", 8, Cui("N8"));
            TestHost.Queue("ip127.0.3.2", 9, Jiaoban());
            TestHost.Queue("ip127.0.3.2", 10, Paidui());
            TestHost.Queue("ip127.0.3.3", 7, Yingye());
            // nothing listening: each slip fails, is requeued and fails again; the report once
            Assert.True(TestHost.WaitFor(() => Failures("127.0.3.2") >= 6, 60), string.Join("\n", TestHost.Messages()));
            // Exactly one failure for the report host shows the business report was not requeued.
            Assert.Equal(1, Failures("127.0.3.3"));

            string file2, file3;
            Process np2 = TestHost.NetPrinter("127.0.3.2", out file2);
            Process np3 = TestHost.NetPrinter("127.0.3.3", out file3);
            try
            {
                // back under their own ptype and "ip" name: each prints as its kind
                Assert.True(TestHost.WaitFor(() => new[] { "N8号桌", "交班小票", "B27号" }.All(TestHost.Read(file2, "GB18030").Contains), 60), TestHost.Read(file2, "GB18030"));
                AssertAll(TestHost.Read(file2, "GB18030"), "水煮鱼七", "交班七号店", "红烧肉七", "排队七号店", "当前等待4桌");
                Assert.Equal("", TestHost.Read(file3));
                // The report host stays empty, and its failure count is still one after its stub
                // started, so the dropped report never returned.
                Assert.Equal(1, Failures("127.0.3.3"));
            }
            finally
            {
                np2.Kill();
                np3.Kill();
            }
        }
    }
}
