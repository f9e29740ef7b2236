using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// Takeout (ptype 4 bookPrint), refund slip (5 tuiPrint) and whole-order refund (6 qtuiPrint)
    /// through the main window's queue: one channel each, the isprintexcep rule of the refunds,
    /// and the network retry, which requeues each kind under its own ptype.
    /// </summary>
    public class RefundTicketTests
    {
        /// <summary>
        /// Builds the takeout payload sent under ptype 4. The third item has istaocan "0" and must
        /// not print. The weighed item should print as "0.75kg" at 30.00, and its long name is
        /// split across lines, so the test looks for "称重排骨很长" and "的名字甲" separately.
        /// </summary>
        public static object Book(string tag)
        {
            return new Dictionary<string, object>
            {
                { "shopname", "米拉林" }, { "type", "1" }, { "otype", "meituan" }, { "noticetype", "14" },
                { "orderno", "WM" + tag + "0001" }, { "addtime", "2026-12-14 11:30" }, { "jctime", "12:15" },
                { "items", new object[] {
                    new { name = "鱼香肉丝" + tag, num = "2", price = "18.5", weight = "0", istaocan = "1", unit = "份" },
                    new { name = "称重排骨很长的名字" + tag, num = "1", price = "30", weight = "0.75", unit = "kg" },
                    new { name = "套餐子项" + tag, num = "1", price = "0", istaocan = "0" } } },
                { "realamount", "66.5" }, { "amount", "70.5" }, { "comm", "不要香菜" + tag },
                { "address", "幸福路" + tag + "号" }, { "linkman", "张先生" }, { "sex", "男" }, { "linktel", "13800000000" }, { "usepeoples", "3" },
            };
        }

        /// <summary>
        /// Builds the payload shared by ptype 5 and 6. The price defaults to 12.5, which the
        /// whole-order refund prints as -12.50. The retry test passes 7 and 9 so that the two
        /// kinds' amounts can be told apart.
        /// </summary>
        public static object Refund(string tag, string table, string price = "12.5")
        {
            return new Dictionary<string, object>
            {
                { "shopname", "米拉林" }, { "tablename", table }, { "createdate", "2026-12-14 11:30" }, { "tctime", "2026-12-14 11:45" },
                { "num", "2" }, { "price", price }, { "name", "红烧茄子" + tag }, { "mark", "上错了" + tag },
            };
        }

        [Fact]
        public void TakeoutTicketPrintsOnTheNetwork()
        {
            string file;
            // NetPrinter returns only after the stub's first line of output, so the listener is up
            // before the printer is added and the job queued. The finally block kills it even when
            // an assertion fails.
            Process np = TestHost.NetPrinter("127.0.2.1", out file);
            try
            {
                TestHost.AddPrinter("ip127.0.2.1", psize: "80");
                TestHost.Queue("ip127.0.2.1", 4, Book("甲"));
                // Network output is decoded as GB18030, and the wait ends once the cut command has
                // arrived.
                Assert.True(TestHost.WaitFor(() => TestHost.Read(file, "GB18030").Contains("\u001dV")), TestHost.Read(file, "GB18030"));
                string text = TestHost.Read(file, "GB18030");
                foreach (string s in new[] { "米拉林", "外卖订单（美团）（退）", "WM甲0001", "2026-12-14 11:30", "12:15", "鱼香肉丝", "2份", "18.50",
                    "称重排骨很长", "的名字甲", "0.75kg", "30.00", "66.5元", "备注:不要香菜甲", "幸福路甲号", "张先生  男", "13800000000" })
                {
                    Assert.Contains(s, text);
                }
                // istaocan "0" rows are left out; type "1" prints the address, not the head count
                Assert.DoesNotContain("套餐子项", text);
                Assert.DoesNotContain("用餐人数", text);
            }
            finally
            {
                np.Kill();
            }
        }

        [Fact]
        public void TakeoutTicketThatFailsOnTheParallelPortLeavesItClosed()
        {
            string file = Path.GetFullPath("LPT16");
            // Book returns a Dictionary, so the cast holds and jctime can be removed. Without
            // jctime, the takeout page fails part way through.
            Dictionary<string, object> book = (Dictionary<string, object>)Book("丙");
            book.Remove("jctime");
            TestHost.AddPrinter("LPT16");
            TestHost.Queue("LPT16", 4, book);
            try
            {
                // it throws after the port was opened, and is requeued
                Assert.True(TestHost.WaitFor(() => TestHost.Messages().Any(m => m.Contains("LPT16预定打印机异常"))));
            }
            finally
            {
                // This runs even if the wait times out. The one-second pause lets the queue thread
                // finish its current try. OpenHandles then counts this process's descriptors on
                // the port file and expects none.
                TestHost.RemovePrinter("LPT16");
            }
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(0, TestHost.OpenHandles(file));
        }

        [Fact]
        public void RefundSlipPrintsOnTheParallelPort()
        {
            // This is the same LPT1 output file QueueTests uses. It is deleted first so that older
            // tickets cannot satisfy the checks.
            string file = Path.GetFullPath("lpt1-test.prn");
            File.Delete(file);
            TestHost.AddPrinter("LPT1");
            TestHost.Queue("LPT1", 5, Refund("乙", "51"));
            Assert.True(TestHost.WaitFor(() => TestHost.Read(file).Contains("备注:上错了乙")), TestHost.Read(file));
            string text = TestHost.Read(file);
            // The quantity is expected as two spaces, then 2, then a line end.
            foreach (string s in new[] { "【退菜】", "51号桌", "下单时间     2026-12-14 11:30", "退菜时间     2026-12-14 11:45", "红烧茄子乙(退)", "  2\n" })
            {
                Assert.Contains(s, text);
            }
        }

        [Fact]
        public void WholeOrderRefundPrintsOnTheSerialPort()
        {
            // COM ports are files under TestHost.Dir, which the static constructor hands to the
            // program as POS_PORT_DIR.
            string port = Path.Combine(TestHost.Dir, "COM6");
            File.Delete(port);
            TestHost.AddPrinter("COM6", psize: "80");
            TestHost.Queue("COM6", 6, Refund("丙", "61"));
            Assert.True(TestHost.WaitFor(() => TestHost.Read(port, "GB18030").Contains("\u001dV")), TestHost.Read(port, "GB18030"));
            string text = TestHost.Read(port, "GB18030");
            // the name is cut after six characters, the rest on its own line; the amount is negative
            foreach (string s in new[] { "【退】", "61号桌", "2026-12-14 11:30", "2026-12-14 11:45", "金额", "红烧茄子丙(", "退)", "  2", "-12.50", "备注:上错了丙" })
            {
                Assert.Contains(s, text);
            }
        }

        [Fact]
        public void RefundsSkipPrintersThatDoNotPrintExceptions()
        {
            string port = Path.Combine(TestHost.Dir, "COM62");
            File.Delete(port);
            // isprintexcep "0" is the option that both refund kinds check.
            TestHost.AddPrinter("COM62", isprintexcep: "0");
            TestHost.Queue("COM62", 5, Refund("丁", "53"));
            TestHost.Queue("COM62", 6, Refund("戊", "63"));
            // a takeout ticket, which has no such rule, queued after them shows they were taken
            TestHost.Queue("COM62", 4, Book("己"));
            Assert.True(TestHost.WaitFor(() => TestHost.Read(port, "GB18030").Contains("\u001dV")), TestHost.Read(port, "GB18030"));
            string text = TestHost.Read(port, "GB18030");
            // The takeout ticket came after both refunds were taken, and neither refund remark
            // appears.
            Assert.Contains("WM己0001", text);
            Assert.DoesNotContain("上错了", text);
        }

        [Fact]
        public void NetworkFailuresAreRequeuedAsTheirOwnKind()
        {
            // The message list is shared by all tests, so failures are counted from the current
            // total. Three jobs, each failing once and again after requeue, add at least six.
            int before = TestHost.Messages().Count(m => m.Contains("初始化127.0.2.2的打印机参数失败"));
            TestHost.AddPrinter("ip127.0.2.2", psize: "80");
            TestHost.Queue("ip127.0.2.2", 4, Book("庚"));
            TestHost.Queue("ip127.0.2.2", 5, Refund("辛", "52", "7"));
            TestHost.Queue("ip127.0.2.2", 6, Refund("壬", "62", "9"));
            // nothing listening: each of the three fails, is requeued and fails again
            Assert.True(TestHost.WaitFor(() => TestHost.Messages().Count(m => m.Contains("初始化127.0.2.2的打印机参数失败")) >= before + 6));

            string file;
            Process np = TestHost.NetPrinter("127.0.2.2", out file);
            try
            {
                // Splitting on GS V gives four parts once three tickets have been cut. The wait is
                // raised to 60 seconds to cover the retries.
                Assert.True(TestHost.WaitFor(() => TestHost.Read(file, "GB18030").Split(new[] { "\u001dV" }, StringSplitOptions.None).Length == 4, 60), TestHost.Read(file, "GB18030"));
                string text = TestHost.Read(file, "GB18030");
                // each printed by its own kind's page on the network printer
                Assert.Contains("外卖订单（美团）（退）", text);
                Assert.Contains("WM庚0001", text);
                Assert.Contains("备注:上错了辛", text);
                // The refund slip with price 7 shows no -7.00, while the whole-order refund shows
                // -9.00. This shows each job was printed by its own kind's page.
                Assert.DoesNotContain("-7.00", text);
                Assert.Contains("-9.00", text);
                Assert.Contains("备注:上错了壬", text);
            }
            finally
            {
                np.Kill();
            }
        }
    }
}
