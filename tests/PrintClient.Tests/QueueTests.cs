using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Milalin.util;
using MilaLin.dao;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// Jobs as the program takes them: a dd_printerQueue row, read by the main window's intake,
    /// run by its queue thread through MyPrintHandler.
    /// </summary>
    public class QueueTests
    {
        public static object WindowTicket(string table)
        {
            return new Dictionary<string, object>
            {
                { "shopname", "米拉林" },
                { "main", new { tablename = table, serialno = "7", orderno = "2026121400017", addtime = "2026-12-14 11:30", sctime = "2026-12-14 12:00", remark = "少辣" } },
                // "10小碗" measures six columns in four characters
                { "zitems", new object[] {
                    new { name = "宫保鸡丁", num = "2", price = "28", zuofa = "微辣", isprint = "0", isset = "0" },
                    new { name = "米饭", num = "10", price = "2", zuofa = "", isprint = "0", isset = "0", unit = "小碗" } } },
            };
        }

        [Fact]
        public void QueuedRowIsTakenOncePrintedAndMarked()
        {
            string file = Path.GetFullPath("lpt1-test.prn");
            File.Delete(file);
            TestHost.AddPrinter("LPT1");
            string key = TestHost.Queue("LPT1", 1, WindowTicket("A12"));

            Assert.True(TestHost.WaitFor(() => TestHost.Read(file).Contains("米饭")), TestHost.Read(file));
            string text = TestHost.Read(file);
            Assert.Contains("A12", text);
            Assert.Contains("宫保鸡丁", text);
            Assert.Equal((short)1, new PrintDao().getPrintQueue(key)["status"]);
            // taken once: nothing more arrives on later intakes
            System.Threading.Thread.Sleep(5000);
            Assert.Equal(1, TestHost.Read(file).Split(new[] { "宫保鸡丁" }, StringSplitOptions.None).Length - 1);
        }
    }
}
