/*
 * Polls the print-queue table on a UI timer, turns each new row into a Pqitem and passes it
 * through the static ConcurrentQueue to one background thread. That thread dispatches each item to
 * a MyPrintHandler method chosen by its ptype. Both threads report through showmsg, which moves to
 * the UI thread when needed. The test button feeds the same queue, so test prints and queued jobs
 * print one after another.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MilaLin.dao;
using MilaLin.util;
using Newtonsoft.Json;

namespace Milalin
{
    /// <summary>
    /// 主窗口：从 dd_printerQueue 取打印任务，排队交给 MyPrintHandler，并显示打印消息
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// 打印队列，任何线程都可以放入
        /// </summary>
        public static ConcurrentQueue<Pqitem> printqueue = new ConcurrentQueue<Pqitem>();

        private ListBox msglist = new ListBox();

        private TextBox testname = new TextBox();

        private Button testbtn = new Button();

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so intake_Tick and its database
        /// reads run there and never overlap each other.
        /// </summary>
        private System.Windows.Forms.Timer intake = new System.Windows.Forms.Timer();

        public MainForm()
        {
            Text = "打印客户端";
            ClientSize = new Size(520, 360);
            testname.SetBounds(10, 10, 380, 24);
            testbtn.SetBounds(400, 8, 110, 28);
            testbtn.Text = "测试打印";
            testbtn.Click += testbtn_Click;
            msglist.SetBounds(10, 44, 500, 306);
            msglist.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(testname);
            Controls.Add(testbtn);
            Controls.Add(msglist);

            intake.Interval = 2000;
            intake.Tick += intake_Tick;
            intake.Start();
            // A background thread, so the endless loop in runQueue does not keep the process alive
            // once the form closes.
            new Thread(runQueue) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 在消息列表中显示一行
        /// </summary>
        public void showmsg(String msg)
        {
            // Calls from the queue thread are re-posted with BeginInvoke, which returns without
            // waiting, so printing never blocks on the UI.
            if (msglist.InvokeRequired)
            {
                msglist.BeginInvoke(new Action<String>(showmsg), msg);
                return;
            }
            msglist.Items.Add(DateTime.Now.ToString("HH:mm:ss") + " " + msg);
            msglist.TopIndex = msglist.Items.Count - 1;
        }

        /// <summary>
        /// 新的打印任务（status 0）放入队列，并标为已取（status 1）
        /// </summary>
        private void intake_Tick(object sender, EventArgs e)
        {
            // An exception ends this pass. Rows not yet marked stay at status 0 and are read again
            // on the next tick, two seconds later.
            try
            {
                PrintDao pdao = new PrintDao();
                foreach (Dictionary<String, Object> row in pdao.getPrintQueues())
                {
                    if (Convert.ToInt32(row["status"]) != 0)
                    {
                        continue;
                    }
                    Pqitem item = new Pqitem();
                    item.priority = 0;
                    // pcontent is a JSON object. The row's printtype and printername are copied
                    // into it as ptype and printname, which is what printItem routes on.
                    item.pcontent = JsonConvert.DeserializeObject<Dictionary<String, Object>>((String)row["pcontent"]);
                    item.pcontent["ptype"] = row["printtype"].ToString();
                    item.pcontent["printname"] = row["printername"];
                    // The row is marked taken before it is enqueued, so the next tick does not
                    // queue it a second time.
                    pdao.setPrintQueue(row["cfmainkey"].ToString(), 1);
                    printqueue.Enqueue(item);
                }
            }
            catch (Exception ex)
            {
                showmsg("读取打印队列异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 队列线程：一次打印一项，每项之间稍停，打印机出错时不会不停地重试
        /// </summary>
        private void runQueue()
        {
            while (true)
            {
                Pqitem item;
                if (printqueue.TryDequeue(out item))
                {
                    try
                    {
                        printItem(item.pcontent);
                    }
                    catch (Exception ex)
                    {
                        showmsg("打印异常:" + ex.Message);
                    }
                }
                // The pause follows every pass, printed or not, so even a job that fails at once
                // is followed by half a second of rest.
                Thread.Sleep(500);
            }
        }

        private void printItem(Dictionary<String, Object> pcontent)
        {
            object shopname, ptype;
            pcontent.TryGetValue("shopname", out shopname);
            pcontent.TryGetValue("ptype", out ptype);
            // printname is read with the indexer, so an item without it throws here and runQueue
            // reports it. shopname and ptype may be absent.
            String printname = Convert.ToString(pcontent["printname"]);
            MyPrintHandler handler = new MyPrintHandler(pcontent, this);
            handler.shopname = Convert.ToString(shopname);
            // A missing ptype gives Convert.ToString(null) = "", so the test button's item goes to
            // handler.print. A value matching no case prints nothing.
            switch (Convert.ToString(ptype))
            {
                case "1": handler.windowPrint(printname); break;
                case "2": handler.huadanPrint(printname); break;
                case "3": handler.jiedanPrint(printname); break;
                case "4": handler.bookPrint(printname); break;
                case "5": handler.tuiPrint(printname); break;
                case "6": handler.qtuiPrint(printname); break;
                case "7": handler.yingyePrint(printname); break;
                case "8": handler.cuiPrint(printname); break;
                case "9": handler.jiaobanPrint(printname); break;
                case "10": handler.paiduiPrint(printname); break;
                case "": handler.print(printname); break;
            }
        }

        /// <summary>
        /// 测试打印：名字按打印路由写，如 ip127.0.0.1、COM3#9600、USB\VID_…、LPT1、PDF
        /// </summary>
        private void testbtn_Click(object sender, EventArgs e)
        {
            // 交给队列线程打印：SDK 一次只开一个端口，不能与队列里的任务同时打印
            Pqitem item = new Pqitem();
            item.priority = 0;
            // The test slip's shop name is the window title.
            item.pcontent = new Dictionary<String, Object> { { "printname", testname.Text.Trim() }, { "shopname", Text } };
            printqueue.Enqueue(item);
        }
    }
}
