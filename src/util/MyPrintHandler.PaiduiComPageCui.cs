/*
 * Prints two kinds of receipts from the shared pcontent dictionary, a waiting-queue ticket and a
 * "催菜" (hurry-up) ticket for a kitchen station, on several kinds of printer. cuiPrint takes a
 * lock, loads the printer's settings through PrintDao and picks a transport from the printer name:
 * network ("ip" prefix), serial ("COM"), USB ("USB\VID"), parallel ("LPT"), or else a Windows
 * PrintDocument. Each transport-specific method then lays out the same content with that
 * transport's primitives. When a job fails, the current pcontent is marked with ptype "8", tagged
 * with printer and shop name, and put back on MainForm.printqueue at priority 1 so another part of
 * the program can deal with it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using MilaLin.dao;
using log4net;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json.Linq;
using PosPrintService;

namespace MilaLin.util
{
    internal partial class MyPrintHandler
    {
        /// <summary>
        /// Lays out a queue ticket on a serial printer through the static ComBeiYangOPOS calls:
        /// take-number time, shop name, table-size label, the large queue number and the count of
        /// tables still waiting, then a cut. It does nothing when pcontent is null, and it relies
        /// on a serial port already being open.
        /// </summary>
        private void paiduiComPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {

                uint fsize = 2;
                // int.Parse throws if "psize" is missing or not numeric. A width that matches none
                // of the branches below keeps lensize equal to psize, so an unlisted 60 gives
                // lensize 60.
                int psize = int.Parse(printer["psize"].ToString());
                int lensize = psize;
                string lenline = "------------------------------------------------";

                // Maps the paper width in millimetres to lensize, the horizontal base used for the
                // centring offsets below. For example, 58 gives 190 and 80 gives 286.
                if (psize == 58)//58mm
                {
                    ComBeiYangOPOS.POS_SetLineSpacing(30);
                    fsize = 1;
                    lensize = 190;
                    lenline = "--------------------------------";
                }
                else if (psize == 70)//70mm
                {
                    fsize = 2;
                    lensize = 250;
                    lenline = "-----------------------------------------";
                }
                else if (psize == 76)//76mm
                {
                    fsize = 2;
                    lensize = 270;
                    lenline = "---------------------------------------------";
                }
                else if (psize == 80)//80mm
                {
                    fsize = 2;
                    lensize = 286;
                }
                // Right spacing 0 and line spacing 30 are set after the branch, so every paper
                // width gets them, 58mm included.
                ComBeiYangOPOS.POS_SetRightSpacing(0);
                ComBeiYangOPOS.POS_SetLineSpacing(30);

                string time = "取号时间：" + DateTime.Now.ToString();

                // The x offset is lensize minus six units per measured character at 1x size. For
                // example, with lensize 286 and a time string that getStringLength measures as 25,
                // the offset is 286 - 150 = 136.
                ComBeiYangOPOS.POS_S_TextOut(time + "\n", (uint)(lensize - getStringLength(time) * 6), 1, 1,
             ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_FeedLine();

                // The shop name is printed at 2x2 in the Chinese font, so each measured character
                // counts twelve units instead of six.
                ComBeiYangOPOS.POS_S_TextOut(shopname + "\n", (uint)(lensize - getStringLength(shopname) * 12), 2, 2, ComBeiYangOPOS.POS_FONT_TYPE_CHINESE,
                ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_FeedLine();
                



                // Turns the single-letter table code into a people-count label: A is 1-2, B is
                // 3-4, C is 5-6 and F is 6+. Any other code, such as "D", passes through unchanged
                // and becomes "D用餐".
                string tablesize = pcontent["tablesize"].ToString();
                if (tablesize.Equals("A"))//小桌
                {
                    tablesize = "1-2人";
                }
                else if (tablesize.Equals("B"))//中桌
                {
                    tablesize = "3-4人";
                }
                else if (tablesize.Equals("C"))//大桌
                {
                    tablesize = "5-6人";
                }
                else if (tablesize.Equals("F"))//超大桌
                {
                    tablesize = "6人+";
                }
                tablesize = tablesize + "用餐";

                // The number reads the raw code from pcontent and not the rewritten label, so code
                // "A" with number 12 gives "A12号".
                string number = pcontent["tablesize"] + pcontent["number"].ToString() + "号";



                string next = "当前等待" + pcontent["cnt"].ToString() + "桌";

                ComBeiYangOPOS.POS_S_TextOut(tablesize + "\n\n", (uint)(lensize - getStringLength(tablesize) * 6), 1, 1,
               ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                // The queue number is printed at 3x3, so each measured character takes eighteen
                // offset units.
                ComBeiYangOPOS.POS_S_TextOut(number + "\n\n", (uint)(lensize - getStringLength(number) * 18), 3, 3, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD,
                ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();


                ComBeiYangOPOS.POS_S_TextOut(next + "\n", (uint)(lensize - getStringLength(next) * 6), 1, 1,
               ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();



                // The blank text and the feed push the last line clear of the cutter before the
                // cut.
                ComBeiYangOPOS.POS_S_TextOut("\n\n", 0, 1, 1,
               ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                // The one-second pause gives the printer time to output the buffered lines before
                // the cut command is sent.
                Thread.Sleep(1000);
                ComBeiYangOPOS.POS_CutPaper(1, 30);
                


            }
        }


        /// <summary>
        /// PrintPage handler that draws the same queue ticket with GDI+ for printers reached
        /// through the Windows spooler. It does nothing when pcontent is null.
        /// </summary>
        private void printDocument1_paiduiPrintPage(object sender, PrintPageEventArgs e)
        {
            if (pcontent != null)
            {
                // Clearing to white starts each page from a blank background before anything is
                // drawn on it.
                e.Graphics.Clear(Color.White);//清除画布,背景设置为白色 

                Graphics g = form.CreateGraphics();//改成form的width理想些

                Font KaiTi9ft = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                Font KaiTi16ft = new Font(new FontFamily("宋体"), 16, FontStyle.Bold);
                Font KaiTi12ft = new Font(new FontFamily("宋体"), 12, FontStyle.Bold);
                // Each line is centred horizontally across the full page width, taken from
                // PageBounds.
                int width = e.PageBounds.Width;

                Pen p = new Pen(Color.Black);
                p.DashStyle = DashStyle.Dash;

                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center; // 既然要自己画，那么g.DrawString中y的坐标就是string的中间，不加这句的话x,y坐标是string的左上角。  
                format.Alignment = StringAlignment.Center;

                // This is the same code-to-label mapping as the serial version, so an unknown code
                // is printed as-is followed by "用餐".
                string tablesize = pcontent["tablesize"].ToString();
                if (tablesize.Equals("A"))//小桌
                {
                    tablesize = "1-2人";
                }
                else if (tablesize.Equals("B"))//中桌
                {
                    tablesize = "3-4人";
                }
                else if (tablesize.Equals("C"))//大桌
                {
                    tablesize = "5-6人";
                }
                else if (tablesize.Equals("F"))//超大桌
                {
                    tablesize = "6人+";
                }
                tablesize = tablesize + "用餐";

                string number = pcontent["tablesize"] + pcontent["number"].ToString() + "号";



                string next = "当前等待" + pcontent["cnt"].ToString() + "桌";

                string time = "取号时间：" + DateTime.Now.ToString();

                // Each line gets a rectangle as wide as the page and as tall as the measured
                // string, placed at fixed y positions of 0, 35, 65, 90 and 120. A longer shop name
                // or a larger font can therefore overlap the next row.
                RectangleF timeRect = new RectangleF(0, 0, width, e.Graphics.MeasureString(time, KaiTi9ft).Height);
                e.Graphics.DrawString(time, KaiTi9ft, Brushes.Black, timeRect, format);
                RectangleF shopnameRect = new RectangleF(0, 35, width, e.Graphics.MeasureString(shopname, KaiTi12ft).Height);
                e.Graphics.DrawString(shopname, KaiTi12ft, Brushes.Black, shopnameRect, format);
                RectangleF tablesizeRect = new RectangleF(0, 65, width, e.Graphics.MeasureString(tablesize, KaiTi9ft).Height);
                e.Graphics.DrawString(tablesize, KaiTi9ft, Brushes.Black, tablesizeRect, format);
                RectangleF numberRect = new RectangleF(0, 90, width, e.Graphics.MeasureString(number, KaiTi16ft).Height);
                e.Graphics.DrawString(number, KaiTi16ft, Brushes.Black, numberRect, format);
                RectangleF nextRect = new RectangleF(0, 120, width, e.Graphics.MeasureString(next, KaiTi9ft).Height);
                e.Graphics.DrawString(next, KaiTi9ft, Brushes.Black, nextRect, format);
                // The fonts, pen, format and form graphics are created anew on every page, so they
                // are all released here before the handler returns.
                g.Dispose(); KaiTi9ft.Dispose(); KaiTi16ft.Dispose(); KaiTi12ft.Dispose(); p.Dispose(); format.Dispose();
            }
        }


        //催菜
        public void cuiPrint(string printname)
        {
            // The lock on thisLock serialises hurry-up jobs, because they all read and write the
            // shared pcontent, form and printDocument1 members.
            lock (thisLock)
            {

                try
                {
                    Console.WriteLine("档口小票的打印:" + printname);
                    //判断是否是开启打印的状态
                    int inet = printname.IndexOf("ip");//网口打印机
                    // Network printers are matched only when "ip" starts the name, as checked with
                    // inet == 0 below. "COM", "USB\VID" and "LPT" match anywhere in the name. The
                    // branches are tested in that order, and the first match returns.
                    int icom = printname.IndexOf("COM");//串口打印机
                    int iusb = printname.IndexOf("USB\\VID");//USB打印机
                    int ilpt = printname.IndexOf("LPT");//并口打印机
                    PrintDao printdao = new PrintDao();
                    // getPrint returns the printer's configuration row. The keys read here and by
                    // the page methods are "isprintcuicai", "psize", "pbites" and "fontsize".
                    Dictionary<string, object> printer = printdao.getPrint(printname);

                    // An unknown or empty printer record ends the job quietly, without requeueing
                    // it.
                    if (printer == null || printer.Count == 0)
                    {
                        return;
                    }
                    //一定开启打印
                    if ("0".Equals(printer["isprintcuicai"].ToString()))
                    {
                        // A value of "0" in isprintcuicai means this printer does not take
                        // hurry-up tickets, so the job is dropped without printing.
                        return;
                    }
                    if (inet == 0)
                    {
                        //网口直接打
                        BeiYangOPOS bypos = new BeiYangOPOS();

                        try
                        {
                            // Drops the leading "ip", so "ipPRN1" becomes "PRN1". Later steps
                            // prepend "ip" again so a requeued job still routes to this branch.
                            printname = printname.Substring(inet + 2);

                            // OpenNetPort receives the name without its "ip" prefix. A failed open
                            // is retried once after a one-second pause before the job is given up.
                            bool st = bypos.OpenNetPort(printname);

                            if (!st)
                            {
                                Console.WriteLine("初始化" + printname
                                                  + "的打印机参数失败。请检测打印机配置");
                                //第二次尝试
                                Thread.Sleep(1000);
                                st = bypos.OpenNetPort(printname);
                                if (!st)
                                {
                                    Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    form.showmsg("初始化" + printname
                                                   + "的打印机参数失败。请检测打印机配置");
                                    // After two failed opens, the user is told through
                                    // form.showmsg and the job is requeued as an unrecoverable
                                    // error so it is not lost.
                                    pcontent["ptype"] = "8";//表示是不能解决的错误
                                    pcontent["printname"] = "ip" + printname;
                                    pcontent["shopname"] = shopname;
                                    Pqitem qitem = new Pqitem();
                                    qitem.priority = 1;
                                    qitem.pcontent = pcontent;
                                    Milalin.MainForm.printqueue.Enqueue(qitem);

                                    return;
                                }

                            }
                            // Each bit of the status byte maps to one message: 16 is a printer
                            // error, 2 is offline, 4 is the cover open, 32 is a cutter error, 64
                            // is paper near its end and 128 is out of paper. For example, 0xC0
                            // (192) sets 64 and 128, so both paper messages are listed.
                            byte bByte = 0x00;
                            //异步方式只能判断当前打印机是不是错误的、
                            //这样写，如果让打印机断电，程序会直接卡死。
                            BeiYangOPOS.POS_NETQueryStatus(printname, out bByte);
                            StringBuilder sb = new StringBuilder();

                            if ((bByte & 16) == 16)
                            {
                                sb.AppendLine("打印机出错！");
                            }
                            if ((bByte & 2) == 2)
                            {
                                sb.AppendLine("打印机脱机！");
                            }
                            if ((bByte & 4) == 4)
                            {
                                sb.AppendLine("上盖打开！");
                            }
                            if ((bByte & 32) == 32)
                            {
                                sb.AppendLine("切刀出错！");
                            }
                            if ((bByte & 64) == 64)
                            {
                                sb.AppendLine("纸将尽！");

                            }
                            if ((bByte & 128) == 128)
                            {
                                sb.AppendLine("缺纸！");
                            }
                            // Any flagged condition, even "paper near end" alone, stops the print,
                            // requeues the job and shows the collected messages.
                            if (sb.Length > 0)
                            {
                                string msg = printname + "的打印机处于非正常状态：" + sb.ToString() + "。请检测打印机配置。";
                                Console.WriteLine("Error {0}", msg);


                                pcontent["ptype"] = "8";//表示是不能解决的错误
                                pcontent["printname"] = "ip" + printname;
                                pcontent["shopname"] = shopname;
                                Pqitem qitem = new Pqitem();
                                qitem.priority = 1;
                                qitem.pcontent = pcontent;
                                Milalin.MainForm.printqueue.Enqueue(qitem);


                                form.showmsg(msg);


                                return;
                            }


                            // Any exception from cuiPrintPage, including the status check it makes
                            // before cutting, falls into the catch below and requeues the job.
                            cuiPrintPage(printname, printer);


                        }
                        catch (Exception ex)
                        {
                            // This catch sees printname already without its prefix, which is why
                            // "ip" is added back here.
                            pcontent["ptype"] = "8";//表示是不能解决的错误
                            pcontent["printname"] = "ip" + printname;
                            pcontent["shopname"] = shopname;
                            Pqitem qitem = new Pqitem();
                            qitem.priority = 1;
                            qitem.pcontent = pcontent;
                            Milalin.MainForm.printqueue.Enqueue(qitem);

                            Console.Write(ex.ToString());
                        }
                        finally
                        {
                            // The network port is closed on every path out of the try, whether the
                            // open failed, a status was flagged, the print succeeded or an
                            // exception was thrown.
                            bypos.ClosePrinterPort();
                        }
                        return;
                    }
                    // The serial branch sends its output through ComBeiYangOPOS static calls once
                    // OpenComPort has succeeded on this port.
                    if (icom >= 0)
                    {
                       //com串口打印机
                            
                            ComBeiYangOPOS bypos = new ComBeiYangOPOS();

                            try
                            {
                                // The port is set up from configuration: the baud rate from
                                // "pbites", the port name as the full printer name and eight data
                                // bits. int.Parse throws on a bad "pbites", and that exception is
                                // caught below.
                                SerialPort comPort1 = new SerialPort();

                                //波特率
                                int iBaudRate = int.Parse(printer["pbites"].ToString());
                                comPort1.BaudRate = iBaudRate;
                                    //串口名
                                comPort1.PortName = printname;
                                //数据位
                                comPort1.DataBits = 8;
                                //通讯是否打开
                                bool st = bypos.OpenComPort(ref comPort1);

                                // The second open attempt follows right away, without the pause
                                // the network branch uses.
                                if (!st)
                                {

                                    Console.WriteLine("初始化{0}的打印机参数失败。请检测打印机配置1", printname);

                                    //尝试第二次初始化
                                    st = bypos.OpenComPort(ref comPort1);
                                    if (!st)
                                    {
                                        string msg = string.Format("初始化{0}的打印机参数失败。请检测打印机配置2",
                                            printname);
                                        Console.WriteLine(msg);
                                        form.showmsg(msg);
                                        pcontent["ptype"] = "8";//表示是不能解决的错误
                                        // Serial names carry no prefix, so printname is requeued
                                        // unchanged.
                                        pcontent["printname"] = printname;
                                        pcontent["shopname"] = shopname;
                                        Pqitem qitem = new Pqitem();
                                        qitem.priority = 1;
                                        qitem.pcontent = pcontent;
                                        Milalin.MainForm.printqueue.Enqueue(qitem);

                                        return;
                                    }

                                }

                                // cuiComPrintPage writes through the port that OpenComPort opened,
                                // and the finally block closes it afterwards.
                                cuiComPrintPage(printname, printer);

                            }
                            catch (Exception ex)
                            {
                                pcontent["ptype"] = "8";//表示是不能解决的错误
                                pcontent["printname"] = printname;
                                pcontent["shopname"] = shopname;
                                Pqitem qitem = new Pqitem();
                                qitem.priority = 1;
                                qitem.pcontent = pcontent;
                                Milalin.MainForm.printqueue.Enqueue(qitem);

                                Console.Write(ex.ToString());
                            }
                            finally
                            {
                                bypos.ClosePrinterPort();
                            }

                            return;
                    }

                    // USB and LPT jobs have no local try block. Their exceptions reach the outer
                    // catch of this method, which requeues the job.
                    if (iusb >= 0)
                    {
                       //USB 打印机
                             
                            cuiUsbPrintPage(printname, printer);

                            return;
                    }
                    if (ilpt >= 0)
                    {
                        //LPT 打印机
                        cuiLptPrintPage(printname, printer);
                        return;
                    }



                    // Any other name is treated as a Windows printer. A new PrintDocument is built
                    // for each job and kept in the shared printDocument1 member.
                    printDocument1 = new PrintDocument();
                    // StandardPrintController prints without the page-progress dialog that the
                    // default controller shows.
                    PrintController printController = new StandardPrintController();

                    printDocument1.PrintController = printController;

                    // A null, empty or "default" name leaves PrinterSettings on the system default
                    // printer.
                    if (printname != null && !"".Equals(printname) && !"default".Equals(printname))
                    {
                        printDocument1.PrinterSettings.PrinterName = printname;
                    }
                    // The time of day is added to the spooler document name so that each job has
                    // its own name.
                    printDocument1.DocumentName = "test窗口票" + DateTime.Now.TimeOfDay.ToString();

                    // Event handlers run in the order they were added, so printDocument1_PageUnit
                    // prepares each page before printDocument1_cuiPrintPage draws on it.
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                    printDocument1.PrintPage += new PrintPageEventHandler(this.printDocument1_cuiPrintPage);

                    //一定注意打印调用的顺序哦 
                    printDocument1.Print();

                    // Print returns once the pages have been rendered and handed to the spooler.
                    // The pause spaces this job from the next one that takes the lock.
                    Thread.Sleep(1000);

                }
                catch (Exception ex)
                {
                    // Unhandled failures from the USB, LPT and spooler paths, and from the
                    // settings lookup, all end here and requeue the job with the name as it was
                    // received.
                    pcontent["ptype"] = "8";//表示是不能解决的错误
                    pcontent["printname"] = printname;
                    pcontent["shopname"] = shopname;
                    Pqitem qitem = new Pqitem();
                    qitem.priority = 1;
                    qitem.pcontent = pcontent;
                    Milalin.MainForm.printqueue.Enqueue(qitem);

                    Console.Write(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Builds the hurry-up ticket as raw output written to a USB printer handle. The USB device
        /// is opened by the printer name passed in.
        /// </summary>
        private void cuiUsbPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {

                int psize = int.Parse(printer["psize"].ToString());
                int lensize = psize;
                string lenline = "------------------------------------------------";

                if (psize == 58)//58mm
                {
                    lensize = 190;
                    lenline = "--------------------------------";
                }
                else if (psize == 70)//70mm
                {
                    lensize = 250;
                    lenline = "-----------------------------------------";
                }
                else if (psize == 76)//76mm
                {
                    lensize = 260;
                    lenline = "----------------------------------------";
                }
                else if (psize == 80)//80mm
                {
                    lensize = 260;
                }


                // Both the device handle and the stream are disposed by their using blocks, even
                // if a write throws.
                using (SafeFileHandle shareMode = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
                {
                    using (FileStream fileStream = new FileStream(shareMode, FileAccess.ReadWrite))
                    {
                        //设置字体
                        int fontsize = int.Parse(printer["fontsize"].ToString());

                        // length is the column width reserved for a dish name. Font size 3 uses
                        // both dh and dw and narrows the column from 24 to 20. Font size 2 sets
                        // only dw, font size 1 sets only dh, and any other value keeps both false.
                        int length = 24;

                        bool dh = false;
                        bool dw = false;
                        bool italic = false;

                        if (fontsize == 3)
                        {
                            dh = true;
                            dw = true;
                            length = 20;
                        }
                        else if (fontsize == 2)
                        {
                            dw = true;
                        }
                        else if (fontsize == 1)
                        {
                            dh = true;
                        }


                        // The title and the table line are always written with both style flags
                        // on, whatever the configured fontsize.
                        OnWriteData(fileStream, "【催菜】\n", true, true, false, 2);




                        // A name that contains Chinese is taken as a full label and only gets a
                        // trailing space. A bare number gets the "号桌" suffix, so "12" becomes
                        // "12号桌 ".
                        string tablename = pcontent["tablename"].ToString();
                        if (HasChinese(tablename))
                        {
                            tablename = tablename + " ";
                        }
                        else
                        {
                            tablename = tablename + "号桌 ";
                        }

                        OnWriteData(fileStream, "   " + tablename, true, true, false, 2);
                        OnWriteData(fileStream, "下单时间     " + pcontent["createdate"].ToString(), false, false, false, 1);
                        OnWriteData(fileStream, "催菜时间     " + pcontent["ctime"].ToString(), false, false, false, 1);

                        OnWriteData(fileStream, "项目                        数量", false, false, false, 1);
                        OnWriteData(fileStream, lenline, false, false, false, 1);

                        // The cast throws if "items" is not a JArray. The exception escapes the
                        // using blocks, and cuiPrint's outer catch requeues the job.
                        JArray subjsons = (JArray)pcontent["items"];
                        if (subjsons.Count > 0)
                        {

                            for (int j = 0; j < subjsons.Count; j++)
                            {

                                String num = subjsons[j]["num"].ToString();
                                String name = subjsons[j]["name"].ToString();

                                string text4name = "";
                                // A name wider than the column is split after length / 2
                                // characters. With length 24, the first 12 characters stay in the
                                // column and the rest go into text4name.
                                if (getStringLength(name) > length)
                                {
                                    int diffl = length / 2;
                                    text4name = name.Substring(diffl, name.Length - diffl);
                                    name = name.Substring(0, diffl);
                                }
                                // Formatting an empty string with alignment -N yields N spaces, so
                                // the name is padded on the right to the column width. For
                                // example, a name measured at 8 gets 16 spaces.
                                var cha1 = length - getStringLength(name);
                                if (cha1 > 0)
                                {
                                    string formatstr = string.Format("{0,-" + cha1 + "}", "");
                                    name = name + formatstr;
                                }

                                //打印数量
                                var cha2 = getStringLength(num);
                                // The quantity is right-aligned in five places: "3" becomes four
                                // spaces and then "3". A quantity measured wider than five is cut
                                // to its first five characters.
                                if (cha2 <= 5)
                                {
                                    string formatstr = string.Format("{0,-" + (5 - cha2) + "}", "");
                                    num = formatstr + num;
                                }
                                else
                                {
                                    num = num.Substring(0, 5);
                                }

                                // Any overflow part of the name follows the quantity in the same
                                // write, and each item row uses the fontsize-derived dh and dw.
                                OnWriteData(fileStream, name + "  " + num + text4name, dh, dw, italic, 1);

                            }

                        }

                        // The closing rule line adds two line feeds, which move the last item past
                        // the cutter before cutPage.
                        OnWriteData(fileStream, lenline + "\n\n", false, false, false, 1);
                        ////切刀
                        cutPage(fileStream);

                        // The pause lets the device output what was written before the stream is
                        // closed.
                        Thread.Sleep(1000);
                        fileStream.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Same hurry-up layout as the USB version, but written through an LPTControls port opened
        /// by name. Here the title, table, time and header lines go out before the font setting is
        /// read.
        /// </summary>
        private void cuiLptPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {
                // Open takes the full printer name, "LPT" included. Close is reached only at the
                // end of the normal path.
                LPTControls lc = new LPTControls();
                lc.Open(printname);
                int psize = int.Parse(printer["psize"].ToString());
                int lensize = psize;
                string lenline = "------------------------------------------------";

                if (psize == 58)//58mm
                {
                    lensize = 190;
                    lenline = "--------------------------------";
                }
                else if (psize == 70)//70mm
                {
                    lensize = 250;
                    lenline = "-----------------------------------------";
                }
                else if (psize == 76)//76mm
                {
                    lensize = 260;
                    lenline = "----------------------------------------";
                }
                else if (psize == 80)//80mm
                {
                    lensize = 260;
                }
                //设置打印文字字体大小

                lc.OnWriteData("【催菜】\n\n", true, true, false, 2);
                // A name with Chinese gets only a trailing space. A plain number gets "号桌" added.
                string tablename = pcontent["tablename"].ToString();
                if (HasChinese(tablename))
                {
                    tablename = tablename + " ";
                }
                else
                {
                    tablename = tablename + "号桌 ";
                }
                lc.OnWriteData("   " + tablename + "\n\n", true, true, false, 2);
                lc.OnWriteData("下单时间     " + pcontent["createdate"].ToString() + "\n", false, false, false, 1);
                lc.OnWriteData("催菜时间     " + pcontent["ctime"].ToString() + "\n", false, false, false, 1);
                lc.OnWriteData("项目                        数量\n", false, false, false, 1);
                lc.OnWriteData(lenline + "\n", false, false, false, 1);

                //设置字体
                int fontsize = int.Parse(printer["fontsize"].ToString());

                // The mapping is the same as for USB: fontsize 3 sets both flags and narrows the
                // name column to 20, 2 sets dw, and 1 sets dh.
                int length = 24;

                bool dh = false;
                bool dw = false;
                bool italic = false;

                if (fontsize == 3)
                {
                    dh = true;
                    dw = true;
                    length = 20;
                }
                else if (fontsize == 2)
                {
                    dw = true;
                }
                else if (fontsize == 1)
                {
                    dh = true;
                }



                // An "items" value that is not a JArray throws here. cuiPrint's outer catch then
                // requeues the job.
                JArray subjsons = (JArray)pcontent["items"];
                if (subjsons.Count > 0)
                {

                    for (int j = 0; j < subjsons.Count; j++)
                    {

                        String num = subjsons[j]["num"].ToString();
                        String name = subjsons[j]["name"].ToString();

                        string text4name = "";
                        // Long names are split at half the column width, and the overflow is
                        // appended after the quantity on the same line.
                        if (getStringLength(name) > length)
                        {
                            int diffl = length / 2;
                            text4name = name.Substring(diffl, name.Length - diffl);
                            name = name.Substring(0, diffl);
                        }
                        var cha1 = length - getStringLength(name);
                        if (cha1 > 0)
                        {
                            string formatstr = string.Format("{0,-" + cha1 + "}", "");
                            name = name + formatstr;
                        }

                        //打印数量
                        var cha2 = getStringLength(num);
                        if (cha2 <= 5)
                        {
                            string formatstr = string.Format("{0,-" + (5 - cha2) + "}", "");
                            num = formatstr + num;
                        }
                        else
                        {
                            num = num.Substring(0, 5);
                        }

                        // Item lines have no explicit "\n", unlike the header lines above.
                        lc.OnWriteData(name + "  " + num + text4name, dh, dw, italic, 1);

                    }

                }
                // The two trailing line feeds move the last line past the cutter before CutPaper.
                lc.OnWriteData(lenline + "\n" + "\n", false, false, false, 1);
                ////切刀 
                lc.CutPaper();

                Thread.Sleep(1000);
                // The pause before Close gives the port time to drain the written data.
                lc.Close();
            }
        }
        /// <summary>
        /// Prints the hurry-up ticket on a network printer through static BeiYangOPOS calls once
        /// cuiPrint has opened the port. Before cutting it checks the printer status again and
        /// throws if that check fails, so cuiPrint's catch requeues the job.
        /// </summary>
        private void cuiPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {

                uint fsize = 2;
                int psize = int.Parse(printer["psize"].ToString());
                int lensize = psize;
                string lenline = "------------------------------------------------";

                // The width mapping matches the queue ticket. Only 58mm uses fsize 1; every other
                // width uses 2, which is the multiplier applied to the title and table-name
                // offsets.
                if (psize == 58)//58mm
                {
                    BeiYangOPOS.POS_SetLineSpacing(30);
                    fsize = 1;
                    lensize = 190;
                    lenline = "--------------------------------";
                }
                else if (psize == 70)//70mm
                {
                    fsize = 2;
                    lensize = 250;
                    lenline = "-----------------------------------------";
                }
                else if (psize == 76)//76mm
                {
                    fsize = 2;
                    lensize = 270;
                    lenline = "---------------------------------------------";
                }
                else if (psize == 80)//80mm
                {
                    fsize = 2;
                    lensize = 286;
                }
                // Line spacing 30 and right spacing 0 are set after the branch, so they apply to
                // every width.
                BeiYangOPOS.POS_SetRightSpacing(0);
                BeiYangOPOS.POS_SetLineSpacing(30);
                //设置打印文字字体大小

                int length = getStringLength("【催菜】");

                // The title is printed at fsize by 2. Its offset scales with fsize: at 58mm, with
                // lensize 190, fsize 1 and a measured length of 8, x = 190 - 48 = 142.
                BeiYangOPOS.POS_S_TextOut("【催菜】", (uint)(lensize - length * 6 * fsize), fsize, 2,
               BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();

                // Non-Chinese table names get the "号桌" suffix, so "7" is printed as "7号桌 ".
                string tablename = pcontent["tablename"].ToString();
                if (HasChinese(tablename))
                {
                    tablename = tablename + " ";
                }
                else
                {
                    tablename = tablename + "号桌 ";
                }
                int tablenameLength = getStringLength(tablename);

                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut(tablename, (uint)(lensize - tablenameLength * 6 * fsize), fsize, 2,
               BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1,
               BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The order date is pushed toward the right edge. Its offset starts from lensize *
                // 2 and takes twelve units per measured character; with lensize 286 and length 19,
                // x = 572 - 228 = 344.
                int createdateLength = getStringLength(pcontent["createdate"].ToString());
                BeiYangOPOS.POS_S_TextOut(pcontent["createdate"].ToString(), (uint)(lensize * 2 - createdateLength * 12), 1, 1,
               BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("催菜时间", 0, 1, 1,
               BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int ctimeLength = getStringLength(pcontent["ctime"].ToString());
                BeiYangOPOS.POS_S_TextOut(pcontent["ctime"].ToString(), (uint)(lensize * 2 - ctimeLength * 12), 1, 1,
               BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut(lenline, 0, 1, 1,
               BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();


                BeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1,
                            BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);


                // The "数量" header is placed from the getpos result with the same doubled scale
                // used for the right-aligned values.
                BeiYangOPOS.POS_S_TextOut("数量", (uint)((lensize - getpos(1, "数量") * 12) * 2), 1, 1,
                          BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut(lenline, 0, 1, 1,
                   BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();

                // The cast throws if "items" is not a JArray. That exception reaches cuiPrint's
                // catch for the network branch.
                JArray subjsons = (JArray)pcontent["items"];
                if (subjsons.Count > 0)
                {

                    for (int j = 0; j < subjsons.Count; j++)
                    {

                        String num = subjsons[j]["num"].ToString();
                        String name = subjsons[j]["name"].ToString();
                        String name2 = "";


                        //设置字体
                        int fontsize = int.Parse(printer["fontsize"].ToString());

                        // fontsize is read again on every item, and it sets dh, dw and the name
                        // cut length. Size 0 gives dh 2, dw fsize and length 10. Size 1 gives 1, 1
                        // and 12. Size 2 gives 2, 1 and 10. Size 3 gives 2, 2 and keeps 10. Any
                        // other value keeps the size-0 defaults.
                        uint dh = 2;
                        uint dw = fsize;
                        length = 10;

                        if (fontsize == 0)
                        {
                            dh = 2;
                            dw = fsize;
                            length = 10;
                        }
                        else if (fontsize == 1)
                        {
                            dh = 1;
                            dw = 1;
                            length = 12;
                        }
                        else if (fontsize == 2)
                        {
                            dh = 2;
                            dw = 1;
                            length = 10;
                        }
                        else if (fontsize == 3)
                        {
                            dh = 2;
                            dw = 2;
                        }

                        // The cut here counts characters with name.Length and not getStringLength.
                        // An 14-character name with length 10 prints 10 characters, then 4 on the
                        // next line.
                        if (name.Length > length)
                        {
                            name2 = name.Substring(length, name.Length - length);
                            name = name.Substring(0, length);
                        }
                        BeiYangOPOS.POS_S_TextOut(name, 0, dh, dw,
                               BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        // The quantity is right-aligned to six characters, so "2" becomes five
                        // spaces followed by "2".
                        num = String.Format("{0,6}", num);
                        int numLength = getStringLength(num);
                        // The quantity offset is lensize * 2 minus twelve units per character,
                        // times dh. With lensize 286, six characters and dh 2, x = 572 - 144 =
                        // 428.
                        BeiYangOPOS.POS_S_TextOut(num, (uint)(lensize * 2 - numLength * 12 * dh), dh, dw,
                           BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                        BeiYangOPOS.POS_FeedLine();

                        // The overflow part of a long name is printed on its own line with the
                        // same dh and dw.
                        if (!name2.Equals(""))
                        {
                            BeiYangOPOS.POS_S_TextOut(name2, 0, dh, dw,
                           BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                        }


                    }

                }

                BeiYangOPOS.POS_S_TextOut(lenline, 0, 1, 1,
               BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();


                ////切刀
                System.Threading.Thread.Sleep(2000);
                // After a two-second wait for the data to be printed, the status is checked again.
                // If it reports false, an exception is thrown, no cut is sent, and cuiPrint
                // requeues the job.
                if (!getNetStatus(printname))
                {
                    throw new Exception("打印机状态错误");
                }

                // The cut is the last command sent, after the final rule line has been fed out.
                BeiYangOPOS.POS_CutPaper(1, 30);
            }
        }
    }
}
