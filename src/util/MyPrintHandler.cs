/*
 * Prints one stall receipt job to a printer chosen by name, and puts the job back on the shared
 * print queue when the printer cannot be reached or reports a fault. windowPrint runs under a
 * per-instance lock and looks up the printer's settings through PrintDao. It then sends the work
 * to the network, serial, USB or LPT page routine, or to the Windows spooler through a
 * PrintDocument. On each failure path it marks pcontent with ptype "1", the printer name and
 * shopname, wraps it in a priority 1 Pqitem and enqueues it on MainForm.printqueue, and most of
 * those paths also show a message on the form. The helper methods measure text by counting digits
 * and Chinese characters, with Chinese counted double.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using System.Data;
using System.Threading;
using MilaLin.dao;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {

        /// <summary>
        /// Created anew on each spooler print; it is only set when a job falls through to the
        /// default branch of windowPrint.
        /// </summary>
        private PrintDocument printDocument1;

        /// <summary>
        /// Used only to show error messages through showmsg when a print fails.
        /// </summary>
        private Milalin.MainForm form;

        /// <summary>
        /// Set by the caller before windowPrint; copied into pcontent whenever a failed job is
        /// requeued.
        /// </summary>
        public String shopname;

        /// <summary>
        /// Serializes windowPrint calls on the same instance; separate instances do not block each
        /// other.
        /// </summary>
        private Object thisLock = new Object();

        /// <summary>
        /// The job being printed. On failure it is changed in place and enqueued again, so the
        /// queued item shares this same dictionary.
        /// </summary>
        private Dictionary<String, Object> pcontent = null;

        public MyPrintHandler(Dictionary<String, Object> pcontent, Milalin.MainForm form)
        {
            this.pcontent = pcontent;
            this.form = form;
        }

        #region GetOptFromString

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, so full-width digits count as well as
        /// 0-9.
        /// </summary>
        public static int NumberOfDigits(string theString)
        {   
            int numObj = 0; //要为一个临时的变量赋初值   
            for (int i = 0; i < theString.Length; i++)
            {
                if (char.IsDigit(theString[i]))
                    numObj++;  //为变量赋值  
            }
            return numObj;
        }

        public static int GetHanNumFromString(string str)
        {
            int count = 0;
            // Tested against one character at a time, so it counts the characters in
            // U+4E00–U+9FA5. The {0,} allows an empty match, but a single character is never
            // empty.
            Regex regex = new Regex(@"^[\u4E00-\u9FA5]{0,}$");
            for (int i = 0; i < str.Length; i++)
            {
                if (regex.IsMatch(str[i].ToString()))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Adds 2 per Chinese character and 1 per other character. It returns the index of the
        /// first character that takes the total past length, or -1 if the whole string fits.
        /// Example: "ab中文" with length 4 gives 1, 2, 4, then 6 at index 3, so it returns 3.
        /// </summary>
        public static int GetLongString(string str, int length)
        {
            int count = 0;
            Regex regex = new Regex(@"^[\u4E00-\u9FA5]{0,}$");
            for (int i = 0; i < str.Length; i++)
            {
                count += (regex.IsMatch(str[i].ToString()) ? 2 : 1);
                if (count > length)
                    return i;
            }
            return -1;
        }

        public int getStringLength(String str)
        {
            if (str.Equals(String.Empty))
                return 0;
            int strlen = 0;
            // ASCIIEncoding writes '?' (63) for every character it cannot encode, so each
            // non-ASCII character becomes one byte of 63.
            ASCIIEncoding strData = new System.Text.ASCIIEncoding();

            //将字符串转换成ACSII码   
            byte[] strBytes = strData.GetBytes(str);
            for (int i = 0; i <= strBytes.Length - 1; i++)
            {
                if (strBytes[i] == 63)  //中文都将编码成”ASCII(63)”   
                    strlen++;
                // Each byte adds 1, and a 63 byte has already added 1, so "a中" gives bytes 97 and
                // 63 for a length of 1 + 2 = 3. A real '?' in the text is counted as 2 as well.
                strlen++;
            }
            return strlen;
        }

        /// <summary>
        /// Counts only the bytes that came out as 63, meaning the non-ASCII characters plus any
        /// literal '?'.
        /// </summary>
        public int getHStringLength(String str)
        {
            if (str.Equals(String.Empty))
                return 0;
            int strlen = 0;
            ASCIIEncoding strData = new System.Text.ASCIIEncoding();

            //将字符串转换成ACSII码   
            byte[] strBytes = strData.GetBytes(str);
            for (int i = 0; i <= strBytes.Length - 1; i++)
            {
                if (strBytes[i] == 63)  //中文都将编码成”ASCII(63)”   
                    strlen++;
            }
            return strlen;
        }

        public int getpos(int style, String str)
        {
            // Digits are counted at half width, rounded up. For "A12345": length 6, 5 digits, so
            // pos = 6 - 5 + ceil(2.5) = 4.
            int pos = NumberOfDigits(str);
            pos = str.Length - pos + (int)Math.Ceiling((double)pos / 2);
            int nPos = 0;

            // Style 0 returns half the width (2 in the example above) and style 1 returns the full
            // width; any other style returns 0.
            if (style == 0)
            {
                nPos = pos / 2;
            }
            else if (style == 1)
            {
                nPos = pos;
            }

            return nPos;
        }

        public Boolean HasChinese(String str)
        {
            // True if at least one character falls in the range; an empty string gives false.
            return Regex.IsMatch(str, @"[\u4e00-\u9fa5]");
        }

        #endregion


        /// <summary>
        /// Runs before each page handler: sets the page to 1/100 inch, the unit the handlers draw
        /// in. Mono draws a printer page in points, and clips text laid out in a rectangle away
        /// in its Display unit.
        /// </summary>
        private void printDocument1_PageUnit(object sender, PrintPageEventArgs e)
        {
            // A point is 1/72 inch, and scaling by 0.72 makes one drawing unit 0.72/72 = 1/100
            // inch.
            e.Graphics.PageUnit = System.Drawing.GraphicsUnit.Point;
            e.Graphics.ScaleTransform(0.72f, 0.72f);
        }

        /// <summary>
        /// 窗口打印模式
        /// </summary>
        public void windowPrint(String printname)
        {
            // Held for the whole job, including the one-second wait after a spooler print.
            lock (thisLock)
            {
                try
                {
                    // Dispatch is case-sensitive, checked in this order: a name starting with "ip"
                    // is a network printer, the others go by substring.
                    int ipPos = printname.IndexOf("ip");
                    // A name that contains "ip" anywhere but at the start is not a network printer
                    // and goes on to these substring checks.
                    int comPos = printname.IndexOf("COM");
                    int usbPos = printname.IndexOf(@"USB\VID");
                    int lptPos = printname.IndexOf("LPT");

                    PrintDao printDao = new PrintDao();
                    // Returns the stall's printer settings; the serial branch reads its baud rate
                    // from "pbites" here.
                    Dictionary<String, Object> stallPrint = printDao.getPrint(printname);

                    //打印机没有增加
                    if (stallPrint == null || stallPrint.Count == 0)
                    {
                        // An unknown printer returns without a message and without requeueing the
                        // job.
                        return;
                    }

                    Console.WriteLine(DateTime.Now.ToString() + "：档口小票的打印:" + printname);

                    if (ipPos == 0)
                    {
                        //网口的
                        PosPrintService.BeiYangOPOS posPrint = new PosPrintService.BeiYangOPOS();
                        try
                        {
                            // ipPos is 0 here, so this drops the "ip" prefix and passes the rest
                            // to OpenNetPort.
                            printname = printname.Substring(ipPos + 2);

                            if (!posPrint.OpenNetPort(printname))
                            {
                                Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");

                                form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");

                                if (pcontent != null)
                                {
                                    pcontent["ptype"] = "1";
                                    //这个时候要转化，原因要面表排序按电脑名
                                    pcontent["printname"] = "ip" + printname;
                                    pcontent["shopname"] = shopname;

                                    Pqitem pqitem = new Pqitem();
                                    pqitem.priority = 1;
                                    pqitem.pcontent = pcontent;
                                    Milalin.MainForm.printqueue.Enqueue(pqitem);
                                }

                                return;
                            }

                            byte bys = 0;

                            // The return value of the query is not checked; bys keeps the status
                            // bits read from the printer.
                            PosPrintService.BeiYangOPOS.POS_NETQueryStatus(printname, out bys);

                            StringBuilder sb = new StringBuilder();
                            // Each set bit adds its own line, so several faults can be reported
                            // together. The bits are 0x10 error, 0x02 offline, 0x04 cover open,
                            // 0x20 cutter error, 0x40 paper nearly out and 0x80 out of paper.
                            if ((bys & 0x10) == 0x10)
                            {
                                sb.AppendLine("打印机出错！");
                            }
                            if ((bys & 0x02) == 0x02)
                            {
                                sb.AppendLine("打印机脱机！");
                            }
                            if ((bys & 0x04) == 0x04)
                            {
                                sb.AppendLine("上盖打开！");
                            }
                            if ((bys & 0x20) == 0x20)
                            {
                                sb.AppendLine("切刀出错！");
                            }
                            if ((bys & 0x40) == 0x40)
                            {
                                sb.AppendLine("纸将尽！");
                            }
                            if ((bys & 0x80) == 0x80)
                            {
                                sb.AppendLine("缺纸！");
                            }

                            // Any set bit, even a low-paper warning, stops the print and requeues
                            // the job.
                            if (sb.Length > 0)
                            {
                                String msg = printname + "的打印机处于非正常状态：" + sb.ToString() + "。请检测打印机配置。";
                                Console.WriteLine("Error: " + msg);

                                if (pcontent != null)
                                {
                                    pcontent["ptype"] = "1";
                                    //这个时候要转化，原因要面表排序按电脑名
                                    pcontent["printname"] = "ip" + printname;
                                    pcontent["shopname"] = shopname;

                                    Pqitem pqitem = new Pqitem();
                                    pqitem.priority = 1;
                                    pqitem.pcontent = pcontent;
                                    Milalin.MainForm.printqueue.Enqueue(pqitem);
                                }

                                form.showmsg(msg);

                                return;
                            }

                            windowPrintPage(printname, stallPrint);

                        }
                        catch (Exception ex)
                        {
                            // Only this exact exception message adds the "补" mark in "extra";
                            // every other exception requeues the job without it.
                            if (ex.Message.Equals("打印机状态错误"))
                            {
                                pcontent["extra"] = "补";
                            }

                            pcontent["ptype"] = "1";
                            //这个时候要转化，原因要面表排序按电脑名
                            pcontent["printname"] = "ip" + printname;
                            pcontent["shopname"] = shopname;

                            Pqitem pqitem = new Pqitem();
                            pqitem.priority = 1;
                            pqitem.pcontent = pcontent;
                            Milalin.MainForm.printqueue.Enqueue(pqitem);

                            form.showmsg(printname + "打印机异常：" + ex.Message);
                            Console.WriteLine(printname + "打印机异常：" + ex.Message);
                        }
                        finally
                        {
                            // Runs on every way out of the network branch, including the early
                            // returns, so the port is always closed.
                            posPrint.ClosePrinterPort();
                        }
                    }
                    else if (comPos >= 0)
                    {
                        PosPrintService.ComBeiYangOPOS posPrint = new PosPrintService.ComBeiYangOPOS();
                        //小票打印机的串口打印方式
                        try
                        {
                            System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort();
                            // int.Parse throws if "pbites" is not a number; the catch below then
                            // requeues the job.
                            int baudRate = int.Parse(stallPrint["pbites"].ToString());
                            serialPort.BaudRate = baudRate;
                            // The whole printer name, for example "COM3", is used as the port
                            // name, with no prefix removed.
                            serialPort.PortName = printname;
                            serialPort.DataBits = 8;

                            if (!posPrint.OpenComPort(ref serialPort))
                            {
                                String msg = String.Format("初始化{0}的打印机参数失败。请检测打印机配置2", printname);
                                Console.WriteLine(msg);

                                form.showmsg(msg);

                                if (pcontent != null)
                                {
                                    pcontent["ptype"] = "1";
                                    // Unlike the network branch, the name was not changed, so it
                                    // is stored as given.
                                    pcontent["printname"] = printname;
                                    pcontent["shopname"] = shopname;

                                    Pqitem pqitem = new Pqitem();
                                    pqitem.priority = 1;
                                    pqitem.pcontent = pcontent;
                                    Milalin.MainForm.printqueue.Enqueue(pqitem);
                                }

                                return;
                            }

                            //串口小票机的打印
                            windowComPrintPage(printname, stallPrint);

                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Equals("打印机状态错误"))
                            {
                                pcontent["extra"] = "补";
                            }

                            pcontent["ptype"] = "1";
                            pcontent["printname"] = printname;
                            pcontent["shopname"] = shopname;

                            Pqitem pqitem = new Pqitem();
                            pqitem.priority = 1;
                            pqitem.pcontent = pcontent;
                            Milalin.MainForm.printqueue.Enqueue(pqitem);

                            form.showmsg(printname + "打印机异常：" + ex.Message);
                        }
                        finally
                        {
                            posPrint.ClosePrinterPort();
                        }
                    }
                    else if (usbPos >= 0)
                    {
                        //USB口的
                        windowUsbPrintPage(printname, stallPrint);
                    }
                    else if (lptPos >= 0)
                    {

                        windowLptPrintPage(printname, stallPrint);

                    }
                    else
                    {
                        printDocument1 = new PrintDocument();
                        // StandardPrintController prints without the progress dialog that
                        // PrintDocument shows by default in Windows Forms.
                        PrintController printController = new StandardPrintController();
                        printDocument1.PrintController = printController;
                        // An empty name or "default" keeps the system default printer.
                        if (printname != null && !"".Equals(printname) && !"default".Equals(printname))
                            printDocument1.PrinterSettings.PrinterName = printname;
                        // The time of day makes the spool job names differ from one another.
                        printDocument1.DocumentName = "test窗口票" + DateTime.Now.TimeOfDay.ToString();
                        // Handlers run in the order they were added, so the unit and scale are set
                        // before the page is drawn.
                        printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                        printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_windowPrintPage);
                        printDocument1.Print();

                        // The lock stays held for another second after Print returns, so the next
                        // windowPrint on this instance waits that long.
                        Thread.Sleep(1000);

                    }
                }
                catch (Exception ex)
                {
                    // Catches failures in the settings lookup, USB, LPT and spooler paths; the
                    // network and serial branches handle their own errors and do not reach this.
                    pcontent["ptype"] = "1";
                    pcontent["printname"] = printname;
                    pcontent["shopname"] = shopname;

                    Pqitem pqitem = new Pqitem();
                    pqitem.priority = 1;
                    pqitem.pcontent = pcontent;
                    Milalin.MainForm.printqueue.Enqueue(pqitem);

                    form.showmsg(printname + "打印机异常：" + ex.Message);
                }
            }
        }
    }
}
