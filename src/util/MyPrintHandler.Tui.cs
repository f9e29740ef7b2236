/*
 * Prints a return slip for one dish from the shared pcontent dictionary, and picks the transport
 * from the printer name. tuiPrint takes the lock and looks up the printer row through PrintDao. It
 * then sends the slip to a network, serial, USB, parallel-port or spooler path. The four
 * raw-device paths print the same content: header, table, order and return times, one item row
 * with its quantity, an optional remark, then a paper cut. The printer row's psize and fontsize
 * settings set column widths, separators and x positions. When an attempt fails inside one of
 * tuiPrint's catch paths, pcontent is put back on MainForm.printqueue with priority 1 and a
 * message is shown on the form.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Drawing.Printing;
using PosPrintService;
using MilaLin.dao;
using Milalin;
using System.IO.Ports;
using Microsoft.Win32.SafeHandles;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// Routes one return slip by substrings of printname, tested in this order: "ip" at the start,
        /// then "COM", then "USB\VID", then "LPT", else the Windows spooler. A name that matches
        /// several goes to the first branch. Everything runs under thisLock because all branches
        /// read and write the shared pcontent.
        /// </summary>
        public void tuiPrint(string printname)
        {
            lock (thisLock)
            {
                try
                {
                    Console.WriteLine("档口小票的打印:" + printname);
                    // All four indexes are taken from the name as passed in, before the network
                    // branch strips its prefix. Only the ip test requires position 0; COM, USB\VID
                    // and LPT match anywhere in the name.
                    int ipindex = printname.IndexOf("ip");
                    int comindex = printname.IndexOf("COM");
                    int usbindex = printname.IndexOf("USB\\VID");
                    int lptindex = printname.IndexOf("LPT");
                    PrintDao dao = new PrintDao();
                    // The printer row is looked up by the full name, with any ip prefix included.
                    // A null row is not rejected here: the raw-device paths throw when they index
                    // it, and that exception ends in a catch that requeues the slip.
                    Dictionary<string, object> printer = dao.getPrint(printname);
                    // A stored isprintexcep of "0" ends the call with nothing printed and nothing
                    // requeued. A missing key, or any other value, goes on to print.
                    if (printer != null && printer.ContainsKey("isprintexcep") && printer["isprintexcep"].ToString().Equals("0"))
                    {
                        return;
                    }
                    // Network branch. Everything after the prefix is stripped works on the bare
                    // address, and the requeue paths below put the prefix back.
                    if (ipindex == 0)
                    {
                        BeiYangOPOS beiYang = new BeiYangOPOS();
                        try
                        {
                            // This drops the leading "ip", so "ipX" becomes "X". The
                            // address without the prefix is what OpenNetPort and the status query
                            // expect.
                            printname = printname.Substring(ipindex + 2);
                            // One retry after a one-second pause. The branch gives up only when
                            // the second attempt also fails.
                            Boolean isOpen = beiYang.OpenNetPort(printname);
                            if (!isOpen)
                            {
                                Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                System.Threading.Thread.Sleep(1000);
                                isOpen = beiYang.OpenNetPort(printname);
                                if (!isOpen)
                                {
                                    Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    this.form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    // On giving up, pcontent is tagged with ptype "5", the
                                    // ip-prefixed name and the shop name, then enqueued with
                                    // priority 1. The return inside the try still runs the finally
                                    // block, so the port is closed.
                                    pcontent["ptype"] = "5";
                                    pcontent["printname"] = "ip" + printname;
                                    pcontent["shopname"] = this.shopname;
                                    Pqitem item=new Pqitem();
                                    item.priority = 1;
                                    item.pcontent=pcontent;
                                    MainForm.printqueue.Enqueue(item);
                                    return;
                                }
                            }
                            byte status = 0;
                            // Each tested bit adds one line of text, and bits 1 and 8 are never
                            // tested. For example, status 192 (64 + 128) produces both the
                            // paper-low and out-of-paper lines.
                            BeiYangOPOS.POS_NETQueryStatus(printname, out status);
                            StringBuilder sb = new StringBuilder();
                            if ((status & 16) == 16)
                            {
                                sb.AppendLine("打印机出错！");
                            }
                            if ((status & 2) == 2)
                            {
                                sb.AppendLine("打印机脱机！");
                            }
                            if ((status & 4) == 4)
                            {
                                sb.AppendLine("上盖打开！");
                            }
                            if ((status & 32) == 32)
                            {
                                sb.AppendLine("切刀出错！");
                            }
                            if ((status & 64) == 64)
                            {
                                sb.AppendLine("纸将尽！");
                            }
                            if ((status & 128) == 128)
                            {
                                sb.AppendLine("缺纸！");
                            }
                            // Any collected status text means the slip is requeued instead of
                            // printed, tagged the same way as after a failed open, and the
                            // combined text is shown on the form.
                            if (sb.Length > 0)
                            {
                                string error = printname + "的打印机处于非正常状态：" + sb.ToString() + "。请检测打印机配置。";
                                Console.WriteLine("Error {0}", error);
                                pcontent["ptype"] = "5";
                                pcontent["printname"] = "ip" + printname;
                                pcontent["shopname"] = this.shopname;
                                Pqitem item = new Pqitem();
                                item.priority = 1;
                                item.pcontent = pcontent;
                                MainForm.printqueue.Enqueue(item);
                                form.showmsg(error);
                                return;
                            }
                            // tuiPrintPage writes through the port opened above. A failed status
                            // check inside it throws, and the catch below turns that into a
                            // requeue.
                            tuiPrintPage(printname, printer);
                        }
                        catch (Exception e)
                        {
                            // This catch handles exceptions from opening, querying and printing.
                            // printname has already lost its prefix by this point, so the prefix
                            // is added back before requeueing.
                            pcontent["ptype"] = "5";
                            pcontent["printname"] = "ip" + printname;
                            pcontent["shopname"] = this.shopname;
                            Pqitem item = new Pqitem();
                            item.priority = 1;
                            item.pcontent = pcontent;
                            MainForm.printqueue.Enqueue(item);
                            Console.Write(e.ToString());
                            form.showmsg(printname + "退菜打印机异常：");
                        }
                        finally
                        {
                            // Runs on every exit from the try, including the early returns after a
                            // failed open or a bad status.
                            beiYang.ClosePrinterPort();
                        }
                        // Returning here stops the network case from falling through to the other
                        // transports.
                        return;
                    }
                    // Any name that contains COM is used unchanged as the serial port name.
                    if (comindex >= 0)
                    {
                        ComBeiYangOPOS combeiyang = new ComBeiYangOPOS();
                        try
                        {
                            System.IO.Ports.SerialPort sp = new System.IO.Ports.SerialPort();
                            // The baud rate comes from the pbites column. A non-numeric value or a
                            // null printer row throws here, and the catch below requeues the slip.
                            int baud = int.Parse(printer["pbites"].ToString());
                            sp.BaudRate = baud;
                            sp.PortName = printname;
                            sp.DataBits = 8;
                            // The SerialPort is passed by ref, so OpenComPort can replace the
                            // instance. Unlike the network path, the retry happens at once, with
                            // no pause.
                            Boolean isOpencom = combeiyang.OpenComPort(ref sp);
                            if (!isOpencom)
                            {
                                Console.WriteLine("初始化{0}的打印机参数失败。请检测打印机配置1", printname);
                                isOpencom = combeiyang.OpenComPort(ref sp);
                                
                                if (!isOpencom)
                                {
                                    string str = string.Format("初始化{0}的打印机参数失败。请检测打印机配置2", printname);
                                    Console.WriteLine(str);
                                    form.showmsg(str);
                                    pcontent["ptype"] = "5";
                                    // Serial requeues keep the name exactly as given, with no
                                    // prefix added.
                                    pcontent["printname"] =printname;
                                    pcontent["shopname"] = this.shopname;
                                    Pqitem item = new Pqitem();
                                    item.priority = 1;
                                    item.pcontent = pcontent;
                                    MainForm.printqueue.Enqueue(item);
                                    return;
                                }
                            }
                            // tuiComPrintPage writes through the port opened here. Its exceptions
                            // are caught just below, and the finally block closes the port either
                            // way.
                            tuiComPrintPage(printname, printer);
                        }
                        catch (Exception e)
                        {
                            pcontent["ptype"] = "5";
                            pcontent["printname"] = printname;
                            pcontent["shopname"] = this.shopname;
                            Pqitem item = new Pqitem();
                            item.priority = 1;
                            item.pcontent = pcontent;
                            MainForm.printqueue.Enqueue(item);
                            Console.Write(e.ToString());
                            form.showmsg(printname + "退菜打印机异常：");
                        }
                        finally
                        {
                            // Closes the port on every exit, including the early return after both
                            // open attempts failed.
                            combeiyang.ClosePrinterPort();
                        }
                        return;
                    }
                    // The USB and LPT paths have no local try. Their exceptions reach the outer
                    // catch, which requeues the slip under the name unchanged.
                    if (usbindex >= 0)
                    {
                        tuiUsbPrintPage(printname, printer);
                        return;
                    }
                    if (lptindex >= 0)
                    {
                        tuiLptPrintPage(printname, printer);
                        return;
                    }
                    // A name that matched none of the markers is treated as a Windows printer.
                    // StandardPrintController prints without showing a progress dialog.
                    printDocument1 = new PrintDocument();
                    PrintController pc = new StandardPrintController();
                    printDocument1.PrintController = pc;
                    // An empty name or "default" leaves PrinterSettings on the system default
                    // printer.
                    if (printname != null && !"".Equals(printname) && !"default".Equals(printname))
                    {
                        printDocument1.PrinterSettings.PrinterName = printname;
                    }
                    // The time-of-day suffix lets successive jobs be told apart in the spooler
                    // queue.
                    printDocument1.DocumentName = "test窗口票" + DateTime.Now.TimeOfDay.ToString();
                    // Handlers run in the order they were attached, so printDocument1_PageUnit
                    // runs before printDocument1_tuiPrintPage on each page.
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_tuiPrintPage);
                    printDocument1.Print();
                    // After Print returns, the one-second sleep keeps the lock held, which spaces
                    // this job from the next caller.
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    // Catches failures from the printer lookup and from the USB, LPT and spooler
                    // paths. The slip is requeued under printname as it stands, tagged the same
                    // way as in the inner catches.
                    pcontent["ptype"] = "5";
                    pcontent["printname"] = printname;
                    pcontent["shopname"] = this.shopname;
                    Pqitem item = new Pqitem();
                    item.priority = 1;
                    item.pcontent = pcontent;
                    MainForm.printqueue.Enqueue(item);
                    Console.Write(e.ToString());
                    form.showmsg(printname + "退菜打印机异常：");
                }
            }
        }

        /// <summary>
        /// Writes the slip as plain text through a raw file handle on the USB device whose id is
        /// printname. A null pcontent prints nothing. Here psize only picks the separator: 58 gives
        /// 32 dashes, 70 gives 41 and 76 gives 40. A psize of 80, or any other value, keeps the
        /// 48-dash default.
        /// </summary>
        private void tuiUsbPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {
                int psize = int.Parse(printer["psize"].ToString());
                int maxlen = psize;
                string user_split = "------------------------------------------------";

                if (psize == 58)
                {
                    maxlen = 190;
                    user_split = "--------------------------------";

                }
                else if (psize == 70)
                {
                    maxlen = 250;
                    user_split = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    maxlen = 260;
                    user_split = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    maxlen = 260;
                }

                // The handle and the stream sit in using blocks, so both are released even when a
                // write throws. That exception still reaches tuiPrint's outer catch.
                using (Microsoft.Win32.SafeHandles.SafeFileHandle handle = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
                {

                    using (FileStream sm = new FileStream(handle, FileAccess.ReadWrite))
                    {
                        OnWriteData(sm, "【退菜】\n", true, true, false, 2);
                        // A table name containing Chinese characters is printed as is. Otherwise
                        // 号桌 and a space are appended, so "12" prints as "12号桌 ".
                        string tableName = pcontent["tablename"].ToString();
                        if (HasChinese(tableName))
                        {
                            tableName += " ";
                        }
                        else
                        {
                            tableName += "号桌 ";
                        }
                        OnWriteData(sm, "   " + tableName, true, true, false, 2);
                        OnWriteData(sm, "下单时间     " + pcontent["createdate"].ToString(), false, false, false, 1);
                        OnWriteData(sm, "退菜时间     " + pcontent["tctime"].ToString(), false, false, false, 1);
                        OnWriteData(sm, "项目                        数量", false, false, false, 1);
                        OnWriteData(sm, user_split, false, false, false, 1);
                        string prn_num = pcontent["num"].ToString();
                        string prn_price = pcontent["price"].ToString();
                        // The (退) marker is added before the name is measured, so it counts toward
                        // the 24-unit name column.
                        string prn_name = pcontent["name"].ToString() + "(退)";
                        string prn_othername = "";
                        int namelength = getStringLength(prn_name);
                        // A name wider than 24 units by getStringLength is cut after its first 12
                        // characters. The rest is printed after the quantity on the same line, not
                        // on a new line.
                        if (namelength > 24)
                        {
                            prn_othername = prn_name.Substring(12, prn_name.Length - 12);
                            prn_name = prn_name.Substring(0, 12);
                            // After the cut, the first 12 characters are measured again and padded
                            // up to 24 units in the same way as a short name.
                            int space = 24 - getStringLength(prn_name);
                            if (space > 0)
                            {
                                string padding = string.Format("{0,-" + space + "}", "");
                                prn_name += padding;

                            }
                        }
                        else
                        {
                            // Formatting an empty string left-aligned in a field of this width
                            // yields that many blanks. For example, a name measuring 10 gets 14
                            // spaces and fills the 24-unit column.
                            int space = 24 - getStringLength(prn_name);
                            if (space > 0)
                            {
                                string padding = string.Format("{0,-" + space + "}", "");
                                prn_name += padding;
                            }
                        }

                        // The quantity is right-aligned in three characters, so "2" becomes "  2".
                        // Four spaces separate it from the name column.
                        prn_num = string.Format("{0,3}", prn_num);
                        OnWriteData(sm,prn_name + "    " + prn_num + prn_othername,false, true, false, 1);
                        OnWriteData(sm, user_split, false, false, false, 1);
                        // "备注:" on its own is three characters, so the remark prints only when
                        // pcontent["mark"] adds text. A null mark concatenates as empty and is
                        // skipped.
                        string mark = "备注:" + pcontent["mark"];
                        if(mark.Length>3)
                            OnWriteData(sm, mark, true, true, false, 1);
                        // The stream stays open for one second after the cut command, and is then
                        // closed.
                        cutPage(sm);
                        System.Threading.Thread.Sleep(1000); 
                        sm.Close();
                    }

                }
            }
        }

        /// <summary>
        /// Prints the same slip in the same layout as the USB path, written through LPTControls to
        /// the parallel port named printname. Line breaks are part of the text itself, with extra
        /// blank lines after the header and the table. The control is opened at the start and
        /// closed only at the end, after the cut and a one-second wait. A null pcontent prints
        /// nothing and does not open the port.
        /// </summary>
        private void tuiLptPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {
                LPTControls control = new LPTControls();
                control.Open(printname);

                // row refers to the same dictionary object as pcontent, not a copy.
                Dictionary<string, object> row = pcontent;
                
                // psize picks the separator exactly as on the USB path. An unknown psize keeps the
                // 48-dash default.
                int psize = int.Parse(printer["psize"].ToString());
                int maxlen = psize;
                string user_split = "------------------------------------------------";

                if (psize == 58)
                {
                    maxlen = 190;
                    user_split = "--------------------------------";

                }
                else if (psize == 70)
                {
                    maxlen = 250;
                    user_split = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    maxlen = 260;
                    user_split = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    maxlen = 260;
                }

                control.OnWriteData("【退菜】\n\n", true, true, false, 2);
                string tableName = row["tablename"].ToString();
                if (HasChinese(tableName))
                {
                    tableName += " ";
                }
                else
                {
                    tableName += "号桌 ";
                }
                control.OnWriteData("   " + tableName + "\n\n", true, true, false, 2);
                control.OnWriteData("下单时间     " + row["createdate"].ToString() + "\n", false, false, false, 1);
                control.OnWriteData("退菜时间     " + row["tctime"].ToString() + "\n", false, false, false, 1);
                control.OnWriteData("项目                        数量\n", false, false, false, 1);
                control.OnWriteData(user_split + "\n", false, false, false, 1);
                string prn_num = row["num"].ToString();
                string prn_price = row["price"].ToString();
                string prn_name = row["name"].ToString() + "(退)";
                string prn_othername = "";
                int namelength = getStringLength(prn_name);
                // Same rule as on USB: a name over 24 units keeps its first 12 characters in the
                // column, and the rest follows the quantity on the same line.
                if (namelength > 24)
                {
                    prn_othername = prn_name.Substring(12, prn_name.Length - 12);
                    prn_name = prn_name.Substring(0, 12);
                    int space = 24 - getStringLength(prn_name);
                    if (space > 0)
                    {
                        string padding = string.Format("{0,-" + space + "}", "");
                        prn_name += padding;

                    }
                }
                else
                {
                    int space = 24 - getStringLength(prn_name);
                    if (space > 0)
                    {
                        string padding = string.Format("{0,-" + space + "}", "");
                        prn_name += padding;
                    }
                }

                prn_num = string.Format("{0,3}", prn_num);
                control.OnWriteData(prn_name + "    " + prn_num + prn_othername + "\n", false, true, false, 1);
                control.OnWriteData(user_split + "\n", false, false, false, 1);
                // The remark rule matches the USB path. The remark carries four trailing newlines
                // before CutPaper.
                string mark = "备注:" + row["mark"];
                if (mark.Length > 3)
                    control.OnWriteData(mark + "\n\n\n\n", true, true, false, 1);
                control.CutPaper();
                System.Threading.Thread.Sleep(1000);
                control.Close();
            }
        }

        /// <summary>
        /// Lays out the slip on the network printer with positioned BeiYangOPOS text calls.
        /// tuiPrint calls this only between a successful OpenNetPort and ClosePrinterPort. A null
        /// pcontent prints nothing. After the text is sent, a failed getNetStatus check throws
        /// before the cut, and tuiPrint's catch then requeues the slip.
        /// </summary>
        private void tuiPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {
                uint fontsize = 2;
                int psize = int.Parse(printer["psize"].ToString());
                int maxlen = psize;
                string user_split = "------------------------------------------------";

                // psize picks maxlen, which is the base for every x position, along with the
                // header font width and the separator. 58 gives 190, width 1 and 32 dashes. 70
                // gives 250 and 41, 76 gives 270 and 45, and 80 gives 286 with the 48-dash
                // default. Any other psize is used as maxlen directly, with width 2.
                if (psize == 58)
                {
                    BeiYangOPOS.POS_SetLineSpacing(30);
                    fontsize = 1;
                    maxlen = 190;
                    user_split = "--------------------------------";

                }
                else if (psize == 70)
                {
                    fontsize = 2;
                    maxlen = 250;
                    user_split = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    fontsize = 2;
                    maxlen = 270;
                    user_split = "---------------------------------------------";
                }
                else if (psize == 80)
                {
                    fontsize = 2;
                    maxlen = 286;
                }
                // Right spacing 0 and line spacing 30 are set for every size after the psize
                // choice, so the 58 branch's own line-spacing call is repeated here.
                BeiYangOPOS.POS_SetRightSpacing(0);
                BeiYangOPOS.POS_SetLineSpacing(30);
                int rtlen = getStringLength("【退】");
                // x = (maxlen - width*6) - 12*fontsize, worked out in uint, so the result must not
                // drop below zero. For example, maxlen 286, fontsize 2 and a measured width of 6
                // give 286 - 36 - 24 = 226.
                BeiYangOPOS.POS_S_TextOut("【退】", (uint)(maxlen - rtlen * 6) - 12 * fontsize, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                string tableName = pcontent["tablename"].ToString();
                if (HasChinese(tableName))
                {
                    tableName += " ";
                }
                else
                {
                    tableName += "号桌 ";
                }
                int tablelen = getStringLength(tableName);

                BeiYangOPOS.POS_FeedLine();
                // The table name uses the same formula at 12 per unit and is drawn in the Chinese
                // font at width fontsize and height 2. For example, maxlen 286, fontsize 2 and
                // width 8 give 286 - 96 - 24 = 166.
                BeiYangOPOS.POS_S_TextOut(tableName, (uint)(maxlen - tablelen * 12) - 12 * fontsize, fontsize, 2, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int orbidlen = getStringLength(pcontent["createdate"].ToString()); ;
                // The label sits at x 0, and the value goes on the same line, right-aligned
                // against 2*maxlen. For example, a width of 19 at maxlen 286 starts at 572 - 228 =
                // 344.
                BeiYangOPOS.POS_S_TextOut(pcontent["createdate"].ToString(), (uint)(maxlen * 2 - orbidlen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();

                BeiYangOPOS.POS_S_TextOut("退菜时间", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int updatelen = getStringLength(pcontent["tctime"].ToString());
                BeiYangOPOS.POS_S_TextOut(pcontent["tctime"].ToString(), (uint)(maxlen * 2 - updatelen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
            
                BeiYangOPOS.POS_S_TextOut(user_split, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The 数量 header is placed at (maxlen - getpos(1, "数量")*12)*2, which doubles after
                // the subtraction. The time lines instead double maxlen first.
                BeiYangOPOS.POS_S_TextOut("数量", (uint)((maxlen - getpos(1, "数量") * 12) * 2), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut(user_split, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                string prn_num = pcontent["num"].ToString();
                string prn_price = pcontent["price"].ToString();
                string prn_name = pcontent["name"].ToString() + "(退)";
                string prn_othername = "";
                // The fontsize column sets the item font width, its height, and how many
                // characters fit before a wrap. 1 gives 1, 1 and 12; 2 gives 2, 1 and 10; 3 gives
                // 2, 2 and 10. A value of 0, or any other value, keeps width 2, a height equal to
                // the header fontsize, and 10.
                int fontsizeset = int.Parse(printer["fontsize"].ToString());
                uint newfont = 2;
                uint rows = fontsize;
                int textlen = 10;
                if (fontsizeset == 0)
                {

                }
                else if (fontsizeset == 1)
                {
                    newfont = 1;
                    rows = 1;
                    textlen = 12;
                }
                else if (fontsizeset == 2)
                {
                    newfont = 2;
                    rows = 1;
                    textlen = 10;
                }
                else if (fontsizeset == 3)
                {
                    newfont = 2;
                    rows = 2;
                }
                // This split counts characters with Length, not getStringLength as on USB and LPT,
                // and the remainder goes on its own line below. For example, a 13-character name
                // with textlen 10 prints 10 characters, then the last 3 on the next line.
                if (prn_name.Length > textlen)
                {
                    prn_othername = prn_name.Substring(textlen, prn_name.Length - textlen);
                    prn_name = prn_name.Substring(0, textlen);
                }
                BeiYangOPOS.POS_S_TextOut(prn_name, 0, newfont, rows, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The quantity is padded to six and right-aligned against 2*maxlen, with its width
                // scaled by newfont. For example, maxlen 286, newfont 2 and a measured width of 6
                // give 572 - 144 = 428.
                prn_num = string.Format("{0,6}", prn_num);
                int numlen = getStringLength(prn_num);
                BeiYangOPOS.POS_S_TextOut(prn_num, (uint)(maxlen * 2 - numlen * 12 * newfont), newfont, rows, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                if (!prn_othername.Equals(""))
                {
                    BeiYangOPOS.POS_S_TextOut(prn_othername, 0, newfont, rows, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                }

                BeiYangOPOS.POS_S_TextOut(user_split, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                // The remark prints only when the mark value adds text, since the label alone is
                // three characters. It is drawn at width fontsize and height 2.
                string mark = "备注:" + pcontent["mark"];
                if (mark.Length > 3)
                    BeiYangOPOS.POS_S_TextOut(mark, 0, fontsize, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                BeiYangOPOS.POS_S_TextOut("\n\n", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                // After a two-second wait, getNetStatus is queried. A false result throws before
                // POS_CutPaper, so that slip is left uncut and is requeued by tuiPrint.
                System.Threading.Thread.Sleep(2000);
                if (!getNetStatus(printname))
                {
                    throw new Exception("打印机状态错误");
                }
                BeiYangOPOS.POS_CutPaper(1, 30);
            }
        }
        /// <summary>
        /// A serial copy of the network layout using ComBeiYangOPOS, with the same psize table, x
        /// formulas and fontsize rules. tuiPrint calls it only after OpenComPort succeeds and
        /// closes the port afterwards. It waits one second instead of two and does no status check,
        /// so the paper is cut once the text calls return without throwing. A null pcontent prints
        /// nothing.
        /// </summary>
        private void tuiComPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {
                uint fontsize = 2;
                int psize = int.Parse(printer["psize"].ToString());
                int maxlen = psize;
                string user_split = "------------------------------------------------";

                if (psize == 58)
                {
                    ComBeiYangOPOS.POS_SetLineSpacing(30);
                    fontsize = 1;
                    maxlen = 190;
                    user_split = "--------------------------------";

                }
                else if (psize == 70)
                {
                    fontsize = 2;
                    maxlen = 250;
                    user_split = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    fontsize = 2;
                    maxlen = 270;
                    user_split = "---------------------------------------------";
                }
                else if (psize == 80)
                {
                    fontsize = 2;
                    maxlen = 286;
                }
                ComBeiYangOPOS.POS_SetRightSpacing(0);
                ComBeiYangOPOS.POS_SetLineSpacing(30);
                int rtlen = getStringLength("【退】");
                // Same uint position formula as the network header. For example, maxlen 250 (psize
                // 70), fontsize 2 and width 6 give 250 - 36 - 24 = 190.
                ComBeiYangOPOS.POS_S_TextOut("【退】", (uint)(maxlen - rtlen * 6) - 12 * fontsize, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                string tableName = pcontent["tablename"].ToString();
                if (HasChinese(tableName))
                {
                    tableName += " ";
                }
                else
                {
                    tableName += "号桌 ";
                }
                int tablelen = getStringLength(tableName);

                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut(tableName, (uint)(maxlen - tablelen * 12) - 12 * fontsize, fontsize, 2, ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int orbidlen = getStringLength(pcontent["createdate"].ToString()); ;
                // Right-aligned against 2*maxlen as on the network path. For example, at maxlen
                // 190 (psize 58), a width of 19 starts at 380 - 228 = 152.
                ComBeiYangOPOS.POS_S_TextOut(pcontent["createdate"].ToString(), (uint)(maxlen * 2 - orbidlen * 12), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                ComBeiYangOPOS.POS_S_TextOut("退菜时间", 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int updatelen = getStringLength(pcontent["tctime"].ToString());
                ComBeiYangOPOS.POS_S_TextOut(pcontent["tctime"].ToString(), (uint)(maxlen * 2 - updatelen * 12), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                ComBeiYangOPOS.POS_S_TextOut(user_split, 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_S_TextOut("数量", (uint)((maxlen - getpos(1, "数量") * 12) * 2), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut(user_split, 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                string prn_num = pcontent["num"].ToString();
                string prn_price = pcontent["price"].ToString();
                string prn_name = pcontent["name"].ToString() + "(退)";
                string prn_othername = "";
                int fontsizeset = int.Parse(printer["fontsize"].ToString());
                uint newfont = 2;
                uint rows = fontsize;
                int textlen = 10;
                if (fontsizeset == 0)
                {

                }
                else if (fontsizeset == 1)
                {
                    newfont = 1;
                    rows = 1;
                    textlen = 12;
                }
                else if (fontsizeset == 2)
                {
                    newfont = 2;
                    rows = 1;
                    textlen = 10;
                }
                else if (fontsizeset == 3)
                {
                    newfont = 2;
                    rows = 2;
                }
                // Same character-count split as the network path: 10 or 12 characters stay on the
                // first line, and the rest prints on the line below.
                if (prn_name.Length > textlen)
                {
                    prn_othername = prn_name.Substring(textlen, prn_name.Length - textlen);
                    prn_name = prn_name.Substring(0, textlen);
                }
                ComBeiYangOPOS.POS_S_TextOut(prn_name, 0, newfont, rows, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                prn_num = string.Format("{0,6}", prn_num);
                int numlen = getStringLength(prn_num);
                // The quantity is right-aligned against 2*maxlen, scaled by newfont. For example,
                // newfont 1, maxlen 250 and width 6 give 500 - 72 = 428.
                ComBeiYangOPOS.POS_S_TextOut(prn_num, (uint)(maxlen * 2 - numlen * 12 * newfont), newfont, rows, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                if (!prn_othername.Equals(""))
                {
                    ComBeiYangOPOS.POS_S_TextOut(prn_othername, 0, newfont, rows, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    ComBeiYangOPOS.POS_FeedLine();
                }

                ComBeiYangOPOS.POS_S_TextOut(user_split, 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                string mark = "备注:" + pcontent["mark"];
                if (mark.Length > 3)
                    ComBeiYangOPOS.POS_S_TextOut(mark, 0, fontsize, 2, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                ComBeiYangOPOS.POS_S_TextOut("\n\n", 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                // With no status query here, this one-second wait is the only pause before the
                // cut.
                System.Threading.Thread.Sleep(1000);
                
                ComBeiYangOPOS.POS_CutPaper(1, 30);
            }
        }
    }
}
