/*
 * xUnit tests of the order tickets. Each builds a job's content with Huadan, Jiedan or inline
 * data, queues it with a ptype through TestHost, waits for the cut or a known closing line on the
 * target device, then checks the printed text. The skip tests use the queue row's status to know a
 * job was taken even though it printed nothing. The network test checks that failed jobs are
 * retried and printed by their own kind's page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MilaLin.dao;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// Order tickets: the window ticket in its one-slip-per-dish mode (ptype 1), the huadan
    /// (ptype 2) and the jiedan (ptype 3), their printer options, and the retry of the two latter
    /// on a network printer.
    /// </summary>
    public class OrderTicketTests
    {
        /// <summary>
        /// The items cover each line marker: agioprice 20 gives "(折)", price 0 gives "(赠)",
        /// isexception "1" gives "(退)", and istaocan "0" leaves the line off.
        /// </summary>
        static Dictionary<string, object> Huadan(string table)
        {
            // amount 100, less exceptionamount 10 and youhui 5.5, is the 84.5 that the huadan
            // tests expect after "实收".
            return new Dictionary<string, object>
            {
                { "shopname", "米拉林伍" },
                { "comm", "谢谢惠顾伍" },
                { "main", new { tablename = table, serialno = "8", orderno = "2026121400502", addtime = "2026-12-14 11:31", sctime = "2026-12-14 12:01", payway = "微信", amount = "100", exceptionamount = "10", youhui = "5.5", remark = "划单备注伍", customremark = "加急伍" } },
                { "items", new object[] {
                    new { name = "红烧肉伍", num = "2", price = "30", zuofa = "少糖伍", isexception = "0", agioprice = "0", guigename = "小份", unit = "份" },
                    new { name = "赠菜伍", num = "1", price = "0", zuofa = "", isexception = "0" },
                    new { name = "折菜伍", num = "1", price = "20", zuofa = "", isexception = "0", agioprice = "20" },
                    new { name = "退菜伍", num = "1", price = "15", zuofa = "", isexception = "1", weight = "1.5" },
                    new { name = "套餐伍", num = "1", price = "50", zuofa = "", isexception = "0", istaocan = "0" } } },
            };
        }

        /// <summary>
        /// option, when given, names a key set to "1", such as "zizhu" or "isprintjiedan", which a
        /// printer's settings may make it skip.
        /// </summary>
        static Dictionary<string, object> Jiedan(string table, string option = null)
        {
            var content = new Dictionary<string, object>
            {
                { "shopname", "米拉林伍" },
                { "comm", "欢迎再来伍" },
                { "main", new {
                    name = "米拉林伍号店", tablename = table, orderno = "2026121400503", addtime = "2026-12-14 11:32",
                    amount = "120", weifuamount = "0", yifuamount = "110", amountexception = "6", youhui = "8", fuwufei = "4",
                    remark = "结单备注伍", customremark = "开票伍",
                    vcats = new object[] {
                        new { catname = "热菜伍", items = new object[] {
                            new { name = "水煮鱼伍", num = "2", price = "30", agioprice = "25", discountprice = "30", isexception = "0", guigename = "辣", unit = "份", youhui = "0" },
                            new { name = "退单菜伍", num = "1", price = "12", agioprice = "0", discountprice = "12", isexception = "1", youhui = "0" } } },
                        new { catname = "主食伍", items = new object[] {
                            new { name = "称重虾伍", num = "1", price = "80", weight = "0.5", agioprice = "0", discountprice = "80", isexception = "0", youhui = "0" } } } },
                    pays = new object[] { new { money = "100", type = "1", payway = "微信" }, new { money = "10", type = "7", payway = "现金" } },
                    reorders = new object[] { new { refund_fee = "12", payway = "支付宝" } } } },
            };
            if (option != null)
            {
                content[option] = "1";
            }
            return content;
        }

        static bool Taken(string key)
        {
            // Status 1 is set when intake_Tick takes the row, so this waits until the job reached
            // the print queue, even if it prints nothing.
            return TestHost.WaitFor(() => Convert.ToInt32(new PrintDao().getPrintQueue(key)["status"]) == 1);
        }

        static int Count(string text, string part)
        {
            // n occurrences split the text into n + 1 parts.
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void WindowTicketPrintsOneSlipPerDishOnSerial()
        {
            string port = Path.Combine(TestHost.Dir, "COM5");
            // The serial port's output is a file named after the port under TestHost.Dir.
            TestHost.AddPrinter("COM5", psize: "80", fontsize: "1");
            TestHost.Queue("COM5", 1, new Dictionary<string, object>
            {
                { "shopname", "米拉林伍" },
                { "isyicaiyidan", "1" },
                { "extra", "补" },
                { "main", new { tablename = "TERRACE-W5", serialno = "7", orderno = "2026121400501", addtime = "2026-12-14 11:30", sctime = "2026-12-14 12:00", remark = "少辣伍", customremark = "快上伍" } },
                { "zitems", new object[] {
                    new { name = "酸菜鱼伍", num = "2", price = "28", zuofa = "微辣伍", isprint = "0", isset = "0", guigename = "大份", unit = "份" },
                    new { name = "已打印菜伍", num = "1", price = "9", zuofa = "", isprint = "1", isset = "0" },
                    new { name = "套餐配菜伍", num = "1", price = "0", zuofa = "", isprint = "0", isset = "1" },
                    new { name = "鲜切牛肉伍", num = "1", price = "40", zuofa = "", isprint = "0", isset = "0", weight = "0.5", istaocan = "0" } } },
            });
            // Each slip ends with GS V, so two cuts mean both dishes printed.
            Assert.True(TestHost.WaitFor(() => Count(TestHost.Read(port, "GB18030"), "\u001dV") >= 2), TestHost.Read(port, "GB18030"));
            string[] slips = TestHost.Read(port, "GB18030").Split(new[] { "\u001dV" }, StringSplitOptions.None);
            // two slips, each with the whole header once and the remark; the dish already printed
            // and the set part (isset "1") have none
            Assert.Equal(3, slips.Length);
            foreach (string slip in slips.Take(2))
            {
                Assert.Contains("米拉林伍", slip);
                // serialno "7" prints as "007", and extra follows it in brackets.
                Assert.Equal(1, Count(slip, "TERRACE-W5号桌 007 (补)"));
                // a label wider than its centring room starts at the left edge (ESC $ 0 0)
                Assert.Equal("\u001b$\0\0", slip.Substring(slip.IndexOf("TERRACE-W5号桌") - 13, 4));
                Assert.Contains("2026121400501", slip);
                Assert.Contains("2026-12-14 12:00", slip);
                Assert.Contains("备注:少辣伍快上伍", slip);
                Assert.DoesNotContain("已打印菜伍", slip);
                Assert.DoesNotContain("套餐配菜伍", slip);
            }
            // The dish name carries guigename in brackets, the count carries unit, and zuofa sits
            // in angle brackets.
            Assert.Contains("酸菜鱼伍(大份)", slips[0]);
            Assert.Contains("2份", slips[0]);
            Assert.Contains("<微辣伍>", slips[0]);
            Assert.DoesNotContain("牛肉", slips[0]);
            // weight "0.5" shows on the slip, and istaocan "0" appends "(套)" to the name.
            Assert.Contains("鲜切牛肉伍(套)", slips[1]);
            Assert.Contains("0.5", slips[1]);
            Assert.DoesNotContain("酸菜鱼", slips[1]);
        }

        [Fact]
        public void HuadanLandsOnUsb()
        {
            // The USB output is read from this file, deleted first so only this run's bytes count.
            string file = Path.GetFullPath("usb-test.prn");
            File.Delete(file);
            TestHost.AddPrinter(@"USB\VID_0416&PID_5011\TEST");
            TestHost.Queue(@"USB\VID_0416&PID_5011\TEST", 2, Huadan("H5"));
            // Waits for ESC m before reading, as the USB window-ticket test does.
            Assert.True(TestHost.WaitFor(() => TestHost.Read(file).Contains("\u001bm")), TestHost.Read(file));
            string text = TestHost.Read(file);
            foreach (string part in new[] { "米拉林伍", "H5号桌 008", "2026121400502", "2026-12-14 11:31", "2026-12-14 12:01", "微信买单",
                "红烧肉伍(小份)", "2份", "30.00", "<少糖伍>", "(赠)赠菜伍", "0.00", "(折)折菜伍", "20.00", "(退)退菜伍", "1.5", "15.00",
                "总金额", "100元", "-异常金额", "10元", "优惠", "5.5元", "实收", "84.5元", "备注:划单备注伍加急伍", "谢谢惠顾伍" })
            {
                Assert.Contains(part, text);
            }
            // a set-menu line (istaocan "0") is left off
            Assert.DoesNotContain("套餐伍", text);
        }

        [Fact]
        public void JiedanLandsOnWindowsPrinter()
        {
            DateTime start = DateTime.Now.AddSeconds(-1);
            TestHost.AddPrinter("PDF");
            TestHost.Queue("PDF", 3, Jiedan("J5"));
            // Waits for the closing comm line, with 60 seconds for the PDF path.
            Assert.True(TestHost.WaitFor(() => TestHost.PdfText(start).Contains("欢迎再来伍"), 60), TestHost.PdfText(start));
            // "60" is 2 × 30 for the fish and "40" is 0.5 × 80 for the weighed shrimp. Payment
            // type 7 prints as "现金找零", and the refund line has a leading minus.
            string text = TestHost.PdfText(start);
            // main "name" stands in for the shop name on this page
            foreach (string part in new[] { "米拉林伍号店", "J5号桌", "2026121400503", "2026-12-14 11:32", "已支付", "热菜伍", "主食伍",
                "(折)水煮鱼伍(辣)", "2份", "60", "(退)退单菜伍", "称重虾伍", "0.5", "40", "总金额", "120", "优惠", "8元", "服务费", "4元",
                "微信支付", "100元", "现金找零", "10元", "-支付宝退款", "12元" })
            {
                Assert.Contains(part, text);
            }
        }

        [Fact]
        public void HuadanAndJiedanLandOnLpt()
        {
            string file = Path.GetFullPath("lpt1-test.prn");
            File.Delete(file);
            TestHost.AddPrinter("LPT1");
            // a two-digit count with a two-character unit: wider than its 5 columns, yet under 5 characters
            Dictionary<string, object> huadan = Huadan("L5");
            huadan["items"] = new object[] { new { name = "小份菜伍", num = "12", price = "3", zuofa = "", isexception = "0", unit = "小份" } };
            // on the jiedan also no isexception (a returned dish), no discountprice and an empty agioprice
            Dictionary<string, object> jiedan = Jiedan("L6");
            // The jiedan main is an anonymous object, so it is turned into a JObject to append a
            // dish to the second category's items.
            Newtonsoft.Json.Linq.JObject main = Newtonsoft.Json.Linq.JObject.FromObject(jiedan["main"]);
            ((Newtonsoft.Json.Linq.JArray)main["vcats"][1]["items"]).Add(Newtonsoft.Json.Linq.JObject.FromObject(new { name = "小份菜陆", num = "12", price = "3", agioprice = "", unit = "小份", youhui = "0" }));
            jiedan["main"] = main;
            TestHost.Queue("LPT1", 2, huadan);
            TestHost.Queue("LPT1", 3, jiedan);
            // Two ESC m, one per ticket.
            Assert.True(TestHost.WaitFor(() => Count(TestHost.Read(file), "\u001bm") >= 2), TestHost.Read(file));
            // "-36.00" is the 12 × 3 dish printed as a returned amount.
            string text = TestHost.Read(file);
            foreach (string part in new[] { "L5号桌 008", "小份菜伍", "L6号桌", "称重虾伍", "(退)小份菜陆", "-36.00", "欢迎再来伍" })
            {
                Assert.Contains(part, text);
            }
            // Count and unit print together once on each ticket.
            Assert.Equal(2, Count(text, "12小份"));
        }

        [Fact]
        public void HuadanIsSkippedOnPrinterThatPrintsNoXiadan()
        {
            TestHost.AddPrinter("COM52", isprintxiadan: "1");
            TestHost.AddPrinter("COM53", isprintxiadan: "0");
            // Taken shows the COM52 job left the queue before the COM53 job is added. The queue
            // thread prints one job at a time in order, so once COM53 has printed, COM52 has had
            // its turn.
            Assert.True(Taken(TestHost.Queue("COM52", 2, Huadan("X52"))));
            TestHost.Queue("COM53", 2, Huadan("X53"));
            Assert.True(TestHost.WaitFor(() => TestHost.Read(Path.Combine(TestHost.Dir, "COM53"), "GB18030").Contains("谢谢惠顾伍")));
            // The skipped job never wrote to its port, so no file exists.
            Assert.False(File.Exists(Path.Combine(TestHost.Dir, "COM52")));
        }

        [Fact]
        public void JiedanIsSkippedByZizhuAndIsprintjiedanRules()
        {
            string com54 = Path.Combine(TestHost.Dir, "COM54"), com56 = Path.Combine(TestHost.Dir, "COM56");
            TestHost.AddPrinter("COM54", ismaidanprint: "1", isprintjiedan: "0");
            TestHost.AddPrinter("COM56", ismaidanprint: "0", isprintjiedan: "1");
            // skipped: a zizhu job where ismaidanprint is "1", an isprintjiedan job where isprintjiedan is "1"
            Assert.True(Taken(TestHost.Queue("COM54", 3, Jiedan("Z54", "zizhu"))));
            Assert.True(Taken(TestHost.Queue("COM56", 3, Jiedan("P56", "isprintjiedan"))));
            // printed: each key on the printer whose other option is set
            TestHost.Queue("COM54", 3, Jiedan("P54", "isprintjiedan"));
            TestHost.Queue("COM56", 3, Jiedan("Z56", "zizhu"));
            // Waiting on both cuts means the two printed jobs are done; the skipped ones were
            // taken earlier.
            Assert.True(TestHost.WaitFor(() => TestHost.Read(com54, "GB18030").Contains("\u001dV") && TestHost.Read(com56, "GB18030").Contains("\u001dV")));
            string text54 = TestHost.Read(com54, "GB18030"), text56 = TestHost.Read(com56, "GB18030");
            Assert.Contains("P54号桌", text54);
            Assert.DoesNotContain("Z54", text54);
            Assert.Contains("Z56号桌", text56);
            Assert.DoesNotContain("P56", text56);
            // every divider ends its line, the one above the payments too
            Assert.Contains("微信支付", text56);
            Assert.DoesNotContain("-\u001b$", text56);
        }

        [Fact]
        public void HuadanAndJiedanAreRetriedOnNetworkAsThemselves()
        {
            const string name = "ip127.0.1.2";
            Process np = null;
            try
            {
                TestHost.AddPrinter(name, psize: "80");
                TestHost.Queue(name, 2, Huadan("RH"));
                TestHost.Queue(name, 3, Jiedan("RJ"));
                // nothing listening: both fail and are requeued, each at least twice
                Assert.True(TestHost.WaitFor(() => TestHost.Messages().Count(m => m.Contains("初始化127.0.1.2的打印机参数失败")) >= 4));
                string file;
                np = TestHost.NetPrinter("127.0.1.2", out file);
                Assert.True(TestHost.WaitFor(() => Count(TestHost.Read(file, "GB18030"), "\u001dV") >= 2), TestHost.Read(file, "GB18030"));
                string text = TestHost.Read(file, "GB18030");
                // The two tickets may arrive in either order, so the text is cut at the first GS V
                // and the halves are swapped if the first is not the huadan.
                string huadan = text.Substring(0, text.IndexOf("\u001dV")), jiedan = text.Substring(text.IndexOf("\u001dV"));
                if (!huadan.Contains("RH"))
                {
                    string t = huadan; huadan = jiedan; jiedan = t;
                }
                // each printed once, by its own kind's page
                Assert.Equal(1, Count(text, "RH号桌 008"));
                Assert.Equal(1, Count(text, "RJ号桌"));
                // The payment line and 84.5 total belong to the huadan page, and the paid mark and
                // refund line to the jiedan page, so neither job was printed as the other kind.
                Assert.Contains("微信买单", huadan);
                Assert.Contains("84.5元", huadan);
                Assert.Contains("已支付", jiedan);
                Assert.Contains("-支付宝退款", jiedan);
            }
            finally
            {
                // Removes the printer record even when an assertion fails. The fake printer is
                // killed only if it was started.
                TestHost.RemovePrinter(name);
                if (np != null)
                {
                    np.Kill();
                }
            }
        }
    }
}
