/*
 * Prints a shift-handover receipt and business-detail receipts, using the shared pcontent
 * dictionary and shopname as the receipt data. jiaobanPrint holds thisLock while it works. It
 * looks up the printer's config by name and picks a transport from the name: network, serial, USB
 * device path, parallel port, or else a Windows print queue. It then hands off to the page writer
 * for that transport. When an open fails, a network status is bad or an exception is caught, it
 * tags pcontent with ptype "9", the printer name and shopname, then enqueues it on
 * MainForm.printqueue at priority 1. The page writers read the printer's psize to choose column
 * offsets and separator width, format money with two decimals, then feed, cut and pause.
 */
using Milalin;
using MilaLin.dao;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json.Linq;
using PosPrintService;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Printing;
namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// Holding thisLock for the whole call serializes every caller that locks the same object,
        /// so only one receipt is sent through this handler's shared pcontent and printDocument1 at
        /// a time.
        /// </summary>
        public void jiaobanPrint(string printname)
        {
            lock (thisLock)
            {
                try
                {
                    Console.WriteLine("档口小票的打印:" + printname);
                    // IndexOf is case-sensitive. A name starting with "ip" takes the network
                    // branch even if it also holds "COM", "USB\VID" or "LPT", so the order of the
                    // checks below decides the port type.
                    int ipos = printname.IndexOf("ip");
                    int comindex = printname.IndexOf("COM");
                    int usbindex = printname.IndexOf("USB\\VID");
                    int lptindex = printname.IndexOf("LPT");
                    // When no config entry comes back for the name, the job is dropped here:
                    // nothing is printed and nothing is requeued.
                    PrintDao printdao = new PrintDao();
                    Dictionary<string, object> printer = printdao.getPrint(printname);
                    if (printer == null || printer.Count == 0)
                    {
                        return;
                    }

                    // Only a name that starts with "ip" matches; a name with "ip" later in it
                    // falls through to the COM, USB, LPT and queue checks.
                    if (ipos == 0)
                    {
                        BeiYangOPOS pos = new BeiYangOPOS();
                        try
                        {
                            // Everything after the leading "ip" is used as the network address. The
                            // config was looked up with the full name, so every requeue below puts
                            // "ip" back to keep the queued name matching that config entry and
                            // this branch.
                            printname = printname.Substring(ipos + 2);
                            // For example, "ipHOST" opens "HOST", and from here on printname holds
                            // the bare address that the status query and page writer also use.
                            bool ret = pos.OpenNetPort(printname); //ip

                            if (!ret)
                            {
                                Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                // This is a single retry, one second after the first attempt.
                                System.Threading.Thread.Sleep(1000);
                                ret = pos.OpenNetPort(printname); //打开端口
                                if (!ret)
                                {
                                    Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    this.pcontent["ptype"] = "9";
                                    this.pcontent["printname"] = "ip" + printname;
                                    this.pcontent["shopname"] = shopname;
                                    Pqitem pitem = new Pqitem();
                                    pitem.priority = 1;//first
                                    pitem.pcontent = pcontent;
                                    MainForm.printqueue.Enqueue(pitem);
                                    return;
                                }
                            }
                            // POS_NETQueryStatus fills this byte; it starts at 0 so that no bit
                            // counts as set if nothing is written.
                            byte pstatus = 0;


                            BeiYangOPOS.POS_NETQueryStatus(printname, out pstatus);
                            StringBuilder sb = new StringBuilder();
                            // Each of the six checked bits adds its own message, and any one of
                            // them blocks printing, including paper-near-end (0x40). Bits 0x01 and
                            // 0x08 are not checked. For example, 0x48 yields one message (0x40),
                            // and the receipt is still requeued.
                            if ((pstatus & 0x10) == 0x10) { sb.AppendLine("打印机出错！"); } // 有错误
                            if ((pstatus & 0x02) == 0x02) { sb.AppendLine("打印机脱机！"); } // 打印机脱机
                            if ((pstatus & 0x04) == 0x04) { sb.AppendLine("上盖打开！"); } // 上盖打开
                            if ((pstatus & 0x20) == 0x20) { sb.AppendLine("切刀出错！"); } // 切刀出错
                            if ((pstatus & 0x40) == 0x40) { sb.AppendLine("纸将尽！"); } // 纸将尽
                            if ((pstatus & 0x80) == 0x80) { sb.AppendLine("缺纸！"); } // 缺纸
                            if (sb.Length > 0)
                            {
                                Console.WriteLine("Error {0}", $"{printname}的打印机处于非正常状态：{sb.ToString()}。请检测打印机配置。");
                                this.pcontent["ptype"] = "9";

                                this.pcontent["printname"] = "ip" + printname;
                                this.pcontent["shopname"] = shopname;

                                Pqitem pitem = new Pqitem();
                                pitem.priority = 1;//first
                                pitem.pcontent = this.pcontent;
                                MainForm.printqueue.Enqueue(pitem);
                                form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                return;
                            }
                            // The page writer sends its output through the static BeiYangOPOS
                            // calls on the port opened above. It throws if the status check before
                            // the cut fails, and that exception lands in the catch below, which
                            // requeues the receipt.
                            this.jiaobanPrintPage(printname, printer);
                        }
                        catch
                        {
                            this.pcontent["ptype"] = "9";

                            this.pcontent["printname"] = "ip" + printname;
                            this.pcontent["shopname"] = shopname;
                            Pqitem pitem = new Pqitem();
                            pitem.priority = 1;//first
                            pitem.pcontent = this.pcontent;
                            MainForm.printqueue.Enqueue(pitem);
                            form.showmsg(printname + "交班打印机异常：");
                        }
                        finally
                        {
                            // The port is closed on every path through this branch, including the
                            // early returns after a requeue.
                            pos.ClosePrinterPort();
                        }
                        // Returning here keeps a network printer from also being tried as COM, USB
                        // or LPT.
                        return;
                    }
                    //COM口
                    if (comindex >= 0)
                    {
                        // The whole printer name is used as the serial port name, so it must be a
                        // port name the system accepts.
                        ComBeiYangOPOS pos = new ComBeiYangOPOS();
                        try
                        {
                            SerialPort sp = new SerialPort();
                            // The baud rate comes from the config's "pbites" entry. A missing or
                            // non-numeric value makes int.Parse throw, and the catch below then
                            // requeues the job.
                            int baudrate = int.Parse(printer["pbites"].ToString());
                            sp.BaudRate = baudrate;
                            sp.PortName = printname;

                            // Only the baud rate, port name and 8 data bits are set; parity, stop
                            // bits and handshake keep the SerialPort defaults.
                            sp.DataBits = 8;
                            
                            bool ret = pos.OpenComPort(ref sp);
                            // Here a failed open gets no retry and no requeue, only a message; the
                            // finally block still closes the port.
                            if (!ret)
                            {
                                string msg = string.Format("初始化{0}的打印机参数失败。请检测打印机配置", printname);
                                Console.WriteLine(msg);
                                form.showmsg(msg);

                                return;
                            }
                            this.jiaobanComPrintPage(printname, printer);
                        }
                        catch
                        {
                            this.pcontent["ptype"] = "9";
                            // The serial name was never shortened, so it is stored as it was
                            // passed in.
                            this.pcontent["printname"] = printname;
                            this.pcontent["shopname"] = shopname;

                            Pqitem pitem = new Pqitem();
                            pitem.priority = 1;//first
                            pitem.pcontent = this.pcontent;
                            MainForm.printqueue.Enqueue(pitem);
                            form.showmsg(printname + "交班打印机异常：");
                        }
                        finally
                        {
                            pos.ClosePrinterPort();
                        }
                        return;
                    }
                    // The USB page writer receives the raw device path. Any exception it throws
                    // reaches the outer catch and is requeued under that name.
                    if (usbindex >= 0)//usb口
                    {
                        this.jiaobanUsbPrintPage(printname, printer);
                        return;
                    }
                    if (lptindex >= 0)
                    {
                        this.jiaobanLptPrintPage(printname, printer);
                        return;
                    }
                    // Names that match none of the patterns are treated as Windows print queue
                    // names and printed through PrintDocument.
                    Console.WriteLine("划单小票的打印:" + printname);
                    this.printDocument1 = new System.Drawing.Printing.PrintDocument();


                    // StandardPrintController prints without the progress dialog that Windows
                    // Forms shows by default.
                    printDocument1.PrintController = new System.Drawing.Printing.StandardPrintController();


                    // An empty name or "default" leaves PrinterSettings on the system default
                    // printer.
                    if (printname != null && !"".Equals(printname) && !"default".Equals(printname))
                    {
                        printDocument1.PrinterSettings.PrinterName = printname;

                    }
                    printDocument1.DocumentName = "test";
                    // For each page, both handlers run in the order they were added:
                    // printDocument1_PageUnit first, then printDocument1_jiaobanPrintPage.
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_jiaobanPrintPage);
                    // Print() returns once the document has been spooled; the one-second sleep
                    // keeps thisLock held a little longer before the next job.
                    printDocument1.Print();
                    System.Threading.Thread.Sleep(1000);
                }
                catch
                {
                    // This catch handles failures outside the network and serial branches, such as
                    // the config lookup, the USB or LPT writers and the spooler. It requeues under
                    // the name exactly as received.
                    this.pcontent["ptype"] = "9";
                    this.pcontent["printname"] = printname;
                    this.pcontent["shopname"] = shopname;

                    Pqitem pitem = new Pqitem();
                    pitem.priority = 1;//first
                    pitem.pcontent = this.pcontent;
                    MainForm.printqueue.Enqueue(pitem);
                    form.showmsg(printname + "交班打印机异常：");
                }
            }
        }
        




    
    /// <summary>
    /// Writes the handover receipt only through static BeiYangOPOS calls and never opens a port
    /// itself, so it depends on jiaobanPrint having opened the network port. When pcontent is null,
    /// nothing is sent and nothing is cut.
    /// </summary>
    private void jiaobanPrintPage(string printname, Dictionary<string, object> printer)
        {

            if (this.pcontent != null)
            {
              


                // psize is the paper width from config. For 58 it gives pstype 190, a title width
                // factor of 1 and a 32-dash rule; for 80 it gives 286 and keeps the 48-dash rule.
                // Any other width keeps pstype equal to psize and uses the 48-dash rule.
                uint type = 2;
                int psize = int.Parse(printer["psize"].ToString());
                int pstype = psize;
                string line = "------------------------------------------------";
                if (psize == 58)
                {
                    type = 1;
                    BeiYangOPOS.POS_SetLineSpacing(30);
                    pstype = 190;
                    line = "--------------------------------";
                }
                else if (psize == 70)
                {
                    type = 2;
                    pstype = 250;
                    line = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    type = 2;
                    pstype = 270;
                    line = "---------------------------------------------";
                }
                else if (psize == 80)
                {
                    type = 2;
                    pstype = 286;//260
                }
                BeiYangOPOS.POS_SetRightSpacing(0);
                BeiYangOPOS.POS_SetLineSpacing(30);
                int slen = this.getStringLength(shopname);
                // The x offset shrinks by 6 per unit of getStringLength. For example, psize 80
                // with a length of 20 starts at 286 - 120 = 166.
                BeiYangOPOS.POS_S_TextOut(shopname, (uint)(pstype - slen * 6), 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();

                string title = "交班小票\n";
                int titlelen = this.getStringLength(title);
                BeiYangOPOS.POS_FeedLine();
                // The title is printed at width factor type and height 2, so its offset shrinks by
                // 12 per unit. A length of 9 on 80 mm gives 286 - 108 = 178.
                BeiYangOPOS.POS_S_TextOut(title, (uint)(pstype - titlelen * 12), type, 2U, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                if (this.pcontent.ContainsKey("sdate"))
                {
                    BeiYangOPOS.POS_S_TextOut(this.pcontent["sdate"].ToString(), (uint)(pstype - this.getStringLength(this.pcontent["sdate"].ToString()) * 6), 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                }
                BeiYangOPOS.POS_S_TextOut("班前现金金额", 0, 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_BOLD);
                // ""+value turns a null entry into "", which float.Parse rejects, and a missing
                // key throws. Either exception ends in jiaobanPrint's catch. Parsing uses the
                // current culture, and "F2" turns 12.5 into "12.50".
                string overplus = float.Parse("" + this.pcontent["overplus"]).ToString("F2");
                // Amounts print at (pstype - 48) * 2, for example 476 on 80 mm and 284 on 58 mm,
                // after a label printed at 0.
                BeiYangOPOS.POS_S_TextOut(overplus + "元\n", (uint)((pstype - 48) * 2), 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_BOLD);

                BeiYangOPOS.POS_S_TextOut("备用金", 0, 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_BOLD);
                string pettycash = float.Parse("" + this.pcontent["pettycash"]).ToString("F2");
                BeiYangOPOS.POS_S_TextOut(pettycash + "元\n", (uint)((pstype - 48) * 2), 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_BOLD);

                BeiYangOPOS.POS_S_TextOut("本班现金余额", 0, 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_BOLD);
                string xianjin = float.Parse("" + this.pcontent["xianjin"]).ToString("F2");
                BeiYangOPOS.POS_S_TextOut(xianjin + "元\n", (uint)((pstype - 48) * 2), 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_BOLD);


                BeiYangOPOS.POS_S_TextOut("本班营收（不包含会员卡消费）\n", 0, 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_BOLD);
                string totalmoney = float.Parse("" + this.pcontent["totalmoney"]).ToString("F2");
                BeiYangOPOS.POS_S_TextOut(totalmoney + "元\n", (uint)((pstype - 48) * 2), 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_BOLD);
                BeiYangOPOS.POS_FeedLine();
                // Each pay method is printed as it is read, except id "3", which is held back and
                // printed after a separator below the list. If several entries have id "3", only
                // the last one is kept.
                JArray payways = (JArray)this.pcontent["payways"];
                string balance = "";
                string balancemoney = "";
                if (payways.Count > 0)
                {
                    for (int i = 0; i < payways.Count; i++)
                    {
                        JToken product = payways[i];
                        if (product["id"].ToString() != "3")
                        {
                            BeiYangOPOS.POS_S_TextOut("——" + product["payway"].ToString(), 0, 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            string moneystr = float.Parse("" + product["money"]).ToString("F2");
                            BeiYangOPOS.POS_S_TextOut(moneystr + "元", (uint)((pstype - 48) * 2), 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                        }
                        else
                        {
                            balance = "—" + product["payway"].ToString();
                            string moneystr = product["money"].ToString();
                            balancemoney = float.Parse(moneystr).ToString("F2");
                        }
                    }
                }
                if (balance != "")
                {//会员卡消费不计入营业额
                    BeiYangOPOS.POS_S_TextOut(line + "\n", 0U, 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                    // balance already begins with "—", so this row starts with two dashes.
                    BeiYangOPOS.POS_S_TextOut("—" + balance + "消费", 0U, 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_S_TextOut(balancemoney + "元\n", (uint)((pstype - 48) * 2), 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                BeiYangOPOS.POS_S_TextOut("\n\n", 0U, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                // Any failure in the sales table, such as a missing todaySalesList or a
                // non-numeric expCount, is swallowed. The rows printed so far stay, and the
                // receipt still gets its feeds, status check and cut.
                try//销量单据明细
                {
                    JArray todaySalesList = (JArray)this.pcontent["todaySalesList"];
                    if (todaySalesList.Count > 0)
                    {
                        string info = "今日销量（菜品数量/金额）\n";
                        int infolen = this.getStringLength(info);
                        BeiYangOPOS.POS_S_TextOut(info, (uint)(pstype - infolen * 6), 1U, 2U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        BeiYangOPOS.POS_FeedLine();
                        BeiYangOPOS.POS_S_TextOut("项目", 0, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        // Columns sit at 40%, 64% and 82% of pstype, truncated and then doubled.
                        // On 80 mm that gives 114*2 = 228, 183*2 = 366 and 234*2 = 468.
                        BeiYangOPOS.POS_S_TextOut("正常(数量)", (uint)(pstype * 0.40) * 2, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        BeiYangOPOS.POS_S_TextOut("退(数量)", (uint)(pstype * 0.64) * 2, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        BeiYangOPOS.POS_S_TextOut("金额\n", (uint)(pstype * 0.82) * 2, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        BeiYangOPOS.POS_FeedLine();
                        for (int i = 0; i < todaySalesList.Count; i++)
                        {
                            JToken product = todaySalesList[i];
                            string name = product["name"].ToString();
                            BeiYangOPOS.POS_S_TextOut(name, 0, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            string proUnit = product["proUnit"].ToString();

                            string count = product["count"].ToString();
                            BeiYangOPOS.POS_S_TextOut(count + proUnit, (uint)(pstype * 0.40) * 2, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            // The returned column shows expCount when it is above zero and
                            // expWeight otherwise, so an item with no returns prints its expWeight
                            // value there.
                            if (float.Parse(product["expCount"] + "") > 0)
                            {
                                string expCount = product["expCount"].ToString();
                                BeiYangOPOS.POS_S_TextOut(expCount  + proUnit, (uint)(pstype * 0.64) * 2, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            } else
                            {
                                string expWeight = product["expWeight"].ToString();
                                BeiYangOPOS.POS_S_TextOut(expWeight + proUnit, (uint)(pstype * 0.64) * 2, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            }
                            string multPrice = product["multPrice"].ToString();
                            BeiYangOPOS.POS_S_TextOut(multPrice + "元\n", (uint)(pstype * 0.82) * 2, 1U, 1U, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                        }
                    }
                }
                catch
                {
                }

               
                
                // Six line feeds move the last text past the cutter, and the two-second pause
                // comes before the status query.
                BeiYangOPOS.POS_FeedLine();BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_FeedLine();BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_FeedLine();BeiYangOPOS.POS_FeedLine();
                System.Threading.Thread.Sleep(2000);

                // If this status check fails, the exception skips the cut and jiaobanPrint
                // requeues the whole receipt, even though its text has already been sent.
                if (!getNetStatus(printname))
                {
                    throw new Exception("打印机状态错误");
                }
                BeiYangOPOS.POS_CutPaper(0, 100);
            }
        }

        //USB口打印
        private void yingyeUsbPrintPage(string printname, Dictionary<string, object> printer)
        {
            // Writes the business-detail receipt to a USB printer opened by device path. Each line
            // is passed to OnWriteData on the same stream. No exception is caught here, so it goes
            // to the caller while the using blocks release the handle and the stream.
            if (this.pcontent != null)
            {

                Dictionary<string, object> data = pcontent;
                uint type = 2;
                int psize = int.Parse(printer["psize"].ToString());
                int pstype = psize;
                string line = "------------------------------------------------";
                if (psize == 58)
                {
                    type = 1;
                    pstype = 190;
                    line = "--------------------------------";
                }
                else if (psize == 70)
                {
                    type = 2;
                    pstype = 250;
                    line = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    type = 2;
                    pstype = 260;
                    line = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    type = 2;
                    pstype = 260;
                }
                using (SafeFileHandle handle = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
                {
                    using (FileStream stream = new FileStream(handle, FileAccess.ReadWrite))
                    {
                        // The flags and the trailing number passed to OnWriteData are the same for
                        // every row of one kind: shop name, title and date use 2, and table rows
                        // use 1.
                        this.OnWriteData(stream, shopname, false, false, false, 2);

                        this.OnWriteData(stream, "营业明细", true, true, false, 2);
                        if (pcontent.ContainsKey("ydate"))
                        {
                            this.OnWriteData(stream, pcontent["ydate"].ToString(), false, false, false, 2);
                        }
                        this.OnWriteData(stream, "项目        总营业笔数  总营业额", false, false, false, 1);
                        this.OnWriteData(stream, line, false, false, false, 1);
                        // "{0,-8}" pads the four-character label to 8 characters, and Replace then
                        // doubles those 4 spaces to 8, so the label takes 12 characters before the
                        // count.
                        string xian = string.Format("{0,-8}", "总营业额");
                        string ynum = string.Format("{0,4}", pcontent["yingyenums"]);
                        xian = xian.Replace(" ", "  ");

                        string ye = float.Parse("" + pcontent["yingyee"]).ToString("F2");
                        string sye = string.Format("{0,8}", ye);


                        // A table row is the name column, the count right-aligned in 4 places,
                        // four spaces, then the amount right-aligned in 8 places. For example,
                        // count "3" and amount "45" become "   3" and "   45.00".
                        this.OnWriteData(stream, xian + ynum + "    " + sye, false, true, false, 1);
                        this.OnWriteData(stream, "(不含会员消费)", false, true, false, 1);
                        JArray lines = (JArray)data["lines"];
                        if (lines.Count > 0)
                        {
                            for (int i = 0; i < lines.Count; i++)
                            {
                                JToken product = lines[i];
                                string name = product["name"].ToString();
                                string nums = product["nums"].ToString();
                                string svalue = product["svalue"].ToString();
                                int namelen = this.getStringLength(name);
                                // Names below 16 in getStringLength get spaces up to 16; longer
                                // names are neither cut nor padded, so their row's later columns
                                // shift right.
                                if (namelen < 16)
                                {
                                    int last = 16 - namelen;
                                    if (last > 0)
                                    {
                                        string padding = string.Format("{0,-" + last + "}", "");
                                        name = name + padding;
                                    }

                                }
                                nums = string.Format("{0,4}", nums);
                                string moneystr = float.Parse(svalue).ToString("F2");
                                moneystr = string.Format("{0,8}", moneystr);
                                this.OnWriteData(stream, name + nums + "    " + moneystr, false, true, false, 1);

                                // A refund sub-row appears only when tnums is above zero. It shows
                                // tnums as written and the "tvalue" amount. "cvalue" is parsed for
                                // every line, so a missing or non-numeric cvalue throws even when
                                // there is no refund.
                                string adjustnums = product["tnums"].ToString();
                                float tnums = float.Parse(adjustnums);
                                float tvalue = float.Parse(product["cvalue"].ToString());
                                if (tnums > 0)
                                {
                                    name = "—" + product["name"].ToString() + "退款";
                                    namelen = this.getStringLength(name);
                                    if (namelen < 16)
                                    {
                                        int last = 16 - namelen;
                                        if (last > 0)
                                        {
                                            string padding = string.Format("{0,-" + last + "}", "");
                                            name = name + padding;
                                        }

                                    }
                                    moneystr = product["tvalue"].ToString();
                                    moneystr = float.Parse(moneystr).ToString("F2");
                                    moneystr = string.Format("{0,8}", moneystr);
                                    nums = string.Format("{0,4}", adjustnums);

                                    this.OnWriteData(stream, name + nums + "    " + moneystr, false, true, false, 1);
                                }
                            }
                        }

                        this.OnWriteData(stream, line, false, false, false, 1);
                        // The three summary rows (member spending, member recharge, discount) use
                        // the same 4-wide count and 8-wide amount layout as the item rows. They
                        // read the keys "xiaofeinums", "chongzhiunms" and "yhnums" for their
                        // counts.
                        string values = data["xiaofei"].ToString();
                        string oldvalue = float.Parse(values).ToString("F2");
                         values = string.Format("{0,8}", oldvalue);
                        string xiaofeinums = data["xiaofeinums"].ToString();
                        xiaofeinums = string.Format("{0,4}", xiaofeinums);
                        this.OnWriteData(stream, "—会员消费      " + xiaofeinums + "    " + values, false, true, false, 1);

                        values = data["chongzhi"].ToString();
                        oldvalue = float.Parse(values).ToString("F2");
                        values = string.Format("{0,8}", oldvalue);
                        xiaofeinums = data["chongzhiunms"].ToString();
                        xiaofeinums = string.Format("{0,4}", xiaofeinums);
                        this.OnWriteData(stream, "—会员充值      " + xiaofeinums + "    " + values, false, true, false, 1);

                        values = data["youhui"].ToString();
                        oldvalue = float.Parse(values).ToString("F2");
                        values = string.Format("{0,8}", oldvalue);
                        xiaofeinums = data["yhnums"].ToString();
                        xiaofeinums = string.Format("{0,4}", xiaofeinums);
                        this.OnWriteData(stream, "—优惠          " + xiaofeinums + "    " + values + "\n\n", false, true, false, 1);
                        // The paper is cut before the one-second pause and before the stream is
                        // closed.
                        this.cutPage(stream);
                        System.Threading.Thread.Sleep(1000);
                        stream.Close();
                    }
                }
            }
        }


        private void  yingyeLptPrintPage(string printname, Dictionary<string, object> printer)
        {
            // Returns before opening the port when pcontent is null. Otherwise it writes the same
            // business-detail layout through LPTControls, adding an explicit "\n" to each line it
            // sends.
            if (this.pcontent == null) return;
            LPTControls lpt = new LPTControls();
            lpt.Open(printname);
            Dictionary<string, object> data = pcontent;
            uint type = 2;
            int psize = int.Parse(printer["psize"].ToString());
            int pstype = psize;
            string line = "------------------------------------------------";
            string space = "";

            if (psize == 58)
            {
                type = 1;
                pstype = 190;
                line = "--------------------------------";
            }
            else if (psize == 70)
            {
                type = 2;
                pstype = 250;
                line = "-----------------------------------------";
            }
            else if (psize == 76)
            {
                type = 2;
                pstype = 260;
                line = "----------------------------------------";
            }
            else if (psize == 80)
            {
                 space ="                "; 

                type = 2;
                pstype = 260;
            }
            lpt.OnWriteData(shopname + "\n\n", false, false, false, 2);

            lpt.OnWriteData("营业明细\n\n", true, true, false, 2);
            if (pcontent.ContainsKey("ydate"))
            {
                lpt.OnWriteData(pcontent["ydate"].ToString() + "\n\n", false, false, false, 2);
            }
            lpt.OnWriteData("项目        总营业笔数  总营业额\n", false, false, false, 1);
            lpt.OnWriteData(line + "\n", false, false, false, 1);
            // This label is longer than 8 characters, so "{0,-8}" adds no padding and Replace
            // finds no spaces to double.
            string xian = string.Format("{0,-8}", "总营业额(不含会员消费)");

            string ynum = string.Format("{0,4}", pcontent["yingyenums"]);
            xian = xian.Replace(" ", "  ");

            string ye = float.Parse("" + pcontent["yingyee"]).ToString("F2");
            string sye = string.Format("{0,8}", ye);


            lpt.OnWriteData(xian + ynum + "    " + sye +"\n", false, true, false, 1);
            JArray lines = (JArray)data["lines"];
            if (lines.Count > 0)
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    JToken product = lines[i];
                    string name = product["name"].ToString();
                    string nums = product["nums"].ToString();
                    string svalue = product["svalue"].ToString();
                    int namelen = this.getStringLength(name);
                    if (namelen < 16)
                    {
                        int last = 16 - namelen;
                        if (last > 0)
                        {
                            string padding = string.Format("{0,-" + last + "}", "");
                            name = name + padding;
                        }

                    }
                    nums = string.Format("{0,4}", nums);
                    string moneystr = float.Parse(svalue).ToString("F2");
                    moneystr = string.Format("{0,8}", moneystr);
                    // Each item row here gets a leading "—", and refund rows also start with "—"
                    // from the name built below.
                    lpt.OnWriteData( "—"+name + nums + "    " + moneystr+"\n", false, true, false, 1);

                    string adjustnums = product["tnums"].ToString();
                    float tnums = float.Parse(adjustnums);
                    float tvalue = float.Parse(product["cvalue"].ToString());
                    if (tnums > 0)
                    {
                        name = "—" + product["name"].ToString() + "退款";
                        namelen = this.getStringLength(name);
                        if (namelen < 16)
                        {
                            int last = 16 - namelen;
                            if (last > 0)
                            {
                                string padding = string.Format("{0,-" + last + "}", "");
                                name = name + padding;
                            }

                        }
                        moneystr = product["tvalue"].ToString();
                        moneystr = float.Parse(moneystr).ToString("F2");
                        moneystr = string.Format("{0,8}", moneystr);
                        nums = string.Format("{0,4}", adjustnums);

                        lpt.OnWriteData(name + nums + "    " + moneystr + "\n", false, true, false, 1);
                    }
                }
            }

            // The summary rows follow after the rule, in the same order as the USB receipt.
            lpt.OnWriteData(line + "\n", false, false, false, 1);
            string values = data["xiaofei"].ToString();
            string oldvalue = float.Parse(values).ToString("F2");
            values = string.Format("{0,8}", oldvalue);
            string xiaofeinums = data["xiaofeinums"].ToString();
            xiaofeinums = string.Format("{0,4}", xiaofeinums);
            lpt.OnWriteData("—会员消费        " + xiaofeinums + "    " + values + "\n", false, true, false, 1);

            values = data["chongzhi"].ToString();
            oldvalue = float.Parse(values).ToString("F2");
            values = string.Format("{0,8}", oldvalue);
            xiaofeinums = data["chongzhiunms"].ToString();
            xiaofeinums = string.Format("{0,4}", xiaofeinums);
            lpt.OnWriteData("—会员充值      " + xiaofeinums + "    " + values + "\n", false, true, false, 1);

            values = data["youhui"].ToString();
            oldvalue = float.Parse(values).ToString("F2");
            values = string.Format("{0,8}", oldvalue);
            xiaofeinums = data["yhnums"].ToString();
            xiaofeinums = string.Format("{0,4}", xiaofeinums);
            // The four trailing newlines feed the discount row clear of the cutter before
            // CutPaper.
            lpt.OnWriteData("—优惠          " + xiaofeinums + "    " + values + "\n\n\n\n", false, true, false, 1);
            lpt.CutPaper();
            System.Threading.Thread.Sleep(1000);
            // The port is closed after the one-second pause that follows the cut.
            lpt.Close();
            return;




        }
    }
}
