/*
 * Prints two kinds of slips on receipt printers: a single-dish return slip and a queue-number
 * ticket. paiduiPrint is the entry point for queue tickets. Under a lock it looks up the printer's
 * settings by name and picks the transport from that name: network ("ip" prefix), serial ("COM"),
 * USB device id, LPT, or otherwise a Windows PrintDocument. It then hands off to the matching page
 * routine. Each page routine reads the shared pcontent field, so pcontent must be filled before
 * the call, and the routines that check it return without printing when it is null. When a network
 * or serial port will not open, a network printer reports a bad status, or printing throws,
 * pcontent is marked with ptype "10", printer name and shop name and put back on
 * MainForm.printqueue with priority 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using Milalin;
using MilaLin.dao;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using PosPrintService;
using Microsoft.Win32.SafeHandles;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /**
         * 退菜单的打印
         */
        private void qtuiComPrintPage(string printname,Dictionary<string,object> printer)
        {
            // Without content the method returns before touching the printer, so nothing is
            // printed or cut and the caller gets no signal.
            if (pcontent == null)
            {
                return;
            }
            //获取一行的位数 帮我打印机能否打印48个*
            //判断是什么类型的打印机，58，76，80的打印机
            uint width = 2;
            // int.Parse throws if "psize" is missing or not a whole number. A size outside
            // 58/70/76/80 keeps pagex equal to psize, width 2 and the 48-dash line.
            int psize = int.Parse(printer["psize"].ToString());
            int pagex = psize;
            String cutline = "------------------------------------------------";
            // Only the 58 size uses a width multiplier of 1. The other sizes print the dish row at
            // double width.
            if (psize == 58)
            {
                ComBeiYangOPOS.POS_SetLineSpacing(30);
                width = 1;
                pagex = 190;
                cutline = "--------------------------------";
            }
            else if (psize == 70)
            {
                width = 2;
                pagex = 250;
                cutline = "-----------------------------------------";
            }
            else if (psize == 76)
            {
                width = 2;
                pagex = 270;
                cutline = "---------------------------------------------";
            }
            else if (psize == 80)
            {
                width = 2;
                pagex = 286;
            }
            // Spacing is set before any text so every TextOut and FeedLine below uses it.
            ComBeiYangOPOS.POS_SetRightSpacing(0);
            ComBeiYangOPOS.POS_SetLineSpacing(30);

            int titlelwidth = getStringLength("【退】");
            // With L = getStringLength(text), right-aligned text starts at 2*pagex - 12*L, so
            // pagex - 6*L centres a normal-size string. The extra 12*width shifts it left by one
            // double-width unit.
            ComBeiYangOPOS.POS_S_TextOut("【退】", (uint)(pagex - titlelwidth * 6) - 12 * width, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            ComBeiYangOPOS.POS_FeedLine();

            string tablename = pcontent["tablename"].ToString();
            // A table name containing Chinese is printed as given. Any other name, such as a bare
            // number, gets the "号桌" (table number) suffix.
            if (HasChinese(tablename))
            {
                tablename += " ";
            }
            else
            {
                tablename += "号桌 ";
            }
            int titledwidth = getStringLength(tablename);
            ComBeiYangOPOS.POS_FeedLine();
            // The table name is drawn at height 2 and width multiplier `width`, so its centring
            // offset uses 12 per length unit instead of 6.
            ComBeiYangOPOS.POS_S_TextOut(tablename, (uint)(pagex - titledwidth * 12) - 12 * width, width, 2, ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            ComBeiYangOPOS.POS_FeedLine();
            ComBeiYangOPOS.POS_FeedLine();

            ComBeiYangOPOS.POS_S_TextOut("点餐时间", (uint)0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);//点餐时间
            int createdate = getStringLength(pcontent["createdate"].ToString());
            // Right alignment: x = 2*pagex - 12*L. For an 80 size (pagex 286), a date of length 19
            // starts at 572 - 228 = 344.
            ComBeiYangOPOS.POS_S_TextOut(pcontent["createdate"].ToString(), (uint)(pagex * 2 - createdate * 12), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            ComBeiYangOPOS.POS_FeedLine();
            ComBeiYangOPOS.POS_S_TextOut("退菜时间", (uint)0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);//退菜时间
            int tctime = getStringLength(pcontent["tctime"].ToString());
            ComBeiYangOPOS.POS_S_TextOut(pcontent["tctime"].ToString(), (uint)(pagex * 2 - tctime * 12), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

            ComBeiYangOPOS.POS_FeedLine();
            ComBeiYangOPOS.POS_S_TextOut(cutline, (uint)(0), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);//打印间隔线
            ComBeiYangOPOS.POS_FeedLine();
            ComBeiYangOPOS.POS_S_TextOut("项目", (uint)(0), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            // The quantity header sits at (pagex-120)*2 - 24, which is 24 left of where the
            // quantity value is printed. For pagex 286 the header is at 308 and the value at 332.
            ComBeiYangOPOS.POS_S_TextOut("数量", (uint)(((pagex-120)*2)-24), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            // The amount header position is built from getpos(1, "金额") times 12, doubled, minus
            // 24, in the same doubled coordinate space.
            ComBeiYangOPOS.POS_S_TextOut("金额", (uint)(((pagex - getpos(1, "金额") * 12)*2)-24), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            ComBeiYangOPOS.POS_FeedLine();
            ComBeiYangOPOS.POS_S_TextOut(cutline, (uint)(0), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);//打印间隔线
            ComBeiYangOPOS.POS_FeedLine();
            string num = pcontent["num"].ToString();
            string pricetext = pcontent["price"].ToString();
            string name = pcontent["name"].ToString()+"(退)";
            string namerest = "";
            // The quantity is right-padded to three characters, for example "2" becomes "  2", so
            // one- to three-digit counts end at the same column.
            num = string.Format("{0,3}", num);
            // float.Parse throws on a non-numeric price. "F2" always gives two decimals, for
            // example "12.5" becomes "12.50".
            string price = float.Parse(pricetext).ToString("F2");
            // en is half the remaining characters, rounded up, so tn counts two other characters
            // as one unit. For example, zh 6 with length 9 gives en = ceil(1.5) = 2 and tn = 8.
            int zh = GetHanNumFromString(name);
            int en = (int)Math.Ceiling((name.Length - zh) / 2.0);
            int tn = zh + en;
            // When tn exceeds 6 the name is cut at character index 6, not by width. The first six
            // characters go on the dish row and the rest follow on their own line.
            if (tn > 6)
            {
                namerest = name.Substring(6, name.Length - 6);
                name = name.Substring(0, 6);
            }
            ComBeiYangOPOS.POS_S_TextOut(name, 0, width, 2, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);//打印菜名
            ComBeiYangOPOS.POS_S_TextOut(num, (uint)((pagex-120)*2), width, 2, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);//数量
            //金额
            price = "-"+price;
            // The minus sign is added before padding to six characters, so "12.50" becomes
            // "-12.50" and "5.00" becomes " -5.00".
            price = string.Format("{0,6}", price);
            int pricewdith = getStringLength(price);
            // Right alignment here multiplies by `width` because the amount is printed at the
            // enlarged width.
            ComBeiYangOPOS.POS_S_TextOut(price, (uint)(pagex * 2 - pricewdith * 12 * width), width, 2, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);//打印金额
            ComBeiYangOPOS.POS_FeedLine();
            if (!namerest.Equals(""))
            {
                ComBeiYangOPOS.POS_S_TextOut(namerest, 0, width, 2, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);//打印菜名剩余部分
                ComBeiYangOPOS.POS_FeedLine();
            }

            ComBeiYangOPOS.POS_S_TextOut(cutline, (uint)(0), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);//打印间隔线
            ComBeiYangOPOS.POS_FeedLine();

            // 打印备注
            string mark = "备注:" + pcontent["mark"];
            // "备注:" (remark) is three characters long, so the remark line prints only when
            // pcontent["mark"] adds text.
            if (mark.Length > 3)
            {
                ComBeiYangOPOS.POS_S_TextOut(mark, 0, width, 2, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_S_TextOut("\n\n", 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
            }
            Thread.Sleep(1000);
            // The paper is cut only after the one-second pause, as the last printer command of the
            // slip.
            ComBeiYangOPOS.POS_CutPaper(1, 30);
        }

        /**
         * 退菜单的打印
         */
        private void printDocument1_qtuiPrintPage(object sender, PrintPageEventArgs e)
        {
            // This is the page-drawing version of the return slip for a Windows print job. It
            // sizes everything from the page width rather than from psize.
            if (pcontent == null)
            {
                return;
            }
            e.Graphics.Clear(Color.White);
            Graphics g = this.form.CreateGraphics();
            // Three bold SimSun fonts are used: 9pt for labels and times, 16pt for the title,
            // table and remark, and 13pt for the dish row.
            Font drawFont = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
            Font drawFont1 = new Font(new FontFamily("宋体"), 16, FontStyle.Bold);
            Font drawFont2 = new Font(new FontFamily("宋体"), 13, FontStyle.Bold);

            // Every horizontal position below is relative to this width. Vertical positions are
            // fixed offsets from the top: 0, 35, 70, 85, 105, 110, 130, 135.
            int pagex = e.PageBounds.Width;
            // Create pen.
            Pen blackPen = new Pen(Color.Black);
            blackPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            // 格式化到后字符串居中
            StringFormat format = new StringFormat();
            format.LineAlignment = StringAlignment.Center;
            format.Alignment = StringAlignment.Center;

            // The title box spans the full width with the title's measured height, and `format`
            // centres the text both ways inside it.
            RectangleF titlerf = new RectangleF(0, 0, pagex, e.Graphics.MeasureString("【退】", drawFont1).Height);
            e.Graphics.DrawString("【退】", drawFont1, Brushes.Black, titlerf, format);

            string plate = pcontent["tablename"].ToString();
            if (HasChinese(plate))
            {
                plate += " ";
            }
            else
            {
                plate += "号桌 ";
            }
            RectangleF titler = new RectangleF(0, 35, pagex, e.Graphics.MeasureString(plate, drawFont1).Height);
            e.Graphics.DrawString(plate, drawFont1, Brushes.Black, titler, format);
            //打印时间
            e.Graphics.DrawString("点餐时间", drawFont, Brushes.Black, 0, 70);//点餐时间
            e.Graphics.DrawString(pcontent["createdate"].ToString(), drawFont, Brushes.Black, pagex - e.Graphics.MeasureString(pcontent["createdate"].ToString(), drawFont).Width, 70);
            e.Graphics.DrawString("退菜时间", drawFont, Brushes.Black, 0, 85);//退菜时间
            e.Graphics.DrawString(pcontent["tctime"].ToString(), drawFont, Brushes.Black, pagex - e.Graphics.MeasureString(pcontent["tctime"].ToString(), drawFont).Width, 85);

            //打印间隔线
            e.Graphics.DrawLine(blackPen, 0, 105, pagex, 105);
            e.Graphics.DrawString("项目", drawFont, Brushes.Black, 0, 110);
            // The quantity column is the 49 units starting at pagex-89, and the text is centred in
            // it. The amount column is the last 40 units. For pagex 280, quantity spans 191–240
            // and amount 240–280.
            e.Graphics.DrawString("数量", drawFont, Brushes.Black, pagex - 89 + (49 - e.Graphics.MeasureString("数量", drawFont).Width) / 2, 110);
            e.Graphics.DrawString("金额", drawFont, Brushes.Black, pagex - 40 + (40 - e.Graphics.MeasureString("金额", drawFont).Width) / 2, 110);
            e.Graphics.DrawLine(blackPen, 0, 130, pagex, 130);
            //菜品信息
            int curY = 135;

            string num = pcontent["num"].ToString();
            string price = pcontent["price"].ToString();
            string name = pcontent["name"].ToString()+"(退)";
            int zh = GetHanNumFromString(name);
            int en = (int)Math.Ceiling((name.Length - zh) / 2.0);

            double _h = 25.0;//每行的高度
            int nameLength = getStringLength(name);
            // The row holds 12 name characters per line on narrow pages and 16 when the width is
            // over 200.
            double maxPrintCharCount = 12;
            if (pagex > 200)
            {
                maxPrintCharCount = 16;
            }
            if (nameLength > maxPrintCharCount)
            {
                // The row grows by 25 per needed line. For example, nameLength 20 on a wide page
                // gives ceil(20/16) = 2, so the height is 50.
                _h *= Math.Ceiling(nameLength / maxPrintCharCount);
            }

            StringFormat sf_Right = new StringFormat();
            sf_Right.LineAlignment = StringAlignment.Near;
            // LineLimit shows only whole lines that fit the box, which is as high as the row and
            // at least 50.
            sf_Right.FormatFlags = StringFormatFlags.LineLimit;//菜名文字不会超出边界
            Point ps = new Point(0, curY);//打印菜名
            // The name box ends where the quantity column starts, so a long name wraps instead of
            // running into the quantity.
            Rectangle rTxt = new Rectangle(ps, new Size((int)(pagex - 89), Math.Max(50, (int)_h)));
            e.Graphics.DrawString(name, drawFont2, new SolidBrush(Color.Black), rTxt, sf_Right);

            e.Graphics.DrawString(num, drawFont2, Brushes.Black, pagex - 89 + (49 - e.Graphics.MeasureString(num, drawFont2).Width) / 2, curY);
            // The price is drawn as stored, right-aligned to the page edge. It gets no sign or
            // decimal formatting here, unlike the serial path.
            e.Graphics.DrawString(price, drawFont2, Brushes.Black, pagex - e.Graphics.MeasureString(price, drawFont2).Width, curY);
            curY += (int)_h;

            // curY moves past the row plus 2 units, so the dashed separator sits just below the
            // tallest part of the row.
            curY += 2;
            e.Graphics.DrawLine(blackPen, 0, curY, pagex, curY);

            // 打印备注
            string mark = "备注:" + pcontent["mark"];
            if (mark.Length > 3)
            {
                // The remark is passed through AutomaticLine before measuring, so the measured box
                // height matches the text that is drawn.
                mark = AutomaticLine(mark, 8, pagex);
                RectangleF markrf = new RectangleF(0, curY + 5, pagex, e.Graphics.MeasureString(mark, drawFont1).Height);
                // A null StringFormat draws the remark with default left and top alignment inside
                // markrf.
                e.Graphics.DrawString(mark, drawFont1, Brushes.Black, markrf, null);
            }
            g.Dispose();
        }

        /**
        * 排队小票的打印
        */
        public void paiduiPrint(String printname)
        {
            // thisLock serialises ticket prints, since every routine reads and writes the shared
            // pcontent and printDocument1 fields.
            lock (thisLock)
            {
                try
                {
                    Console.WriteLine("档口小票的打印:" + printname);
                    //先判断打印机的型号
                    int ip = printname.IndexOf("ip");
                    int com = printname.IndexOf("COM");
                    int usb = printname.IndexOf("USB\\VID");
                    int lpt = printname.IndexOf("LPT");
                    PrintDao printDao = new PrintDao();
                    Dictionary<string, object> printer = printDao.getPrint(printname);
                    // A printer with no stored settings is skipped silently, with no message and
                    // no requeue.
                    if (printer == null || printer.Count == 0)
                    {
                        return;
                    }
                    if (ip == 0)
                    {
                        BeiYangOPOS printer100 = new BeiYangOPOS();
                        try
                        {
                            // The "ip" prefix is removed before opening the port. The requeue code
                            // adds it back so the retried job takes the same route.
                            printname = printname.Substring(ip + 2);
                            //初始化打印机
                            bool ff = printer100.OpenNetPort(printname);
                            // The network port gets one retry after a one-second wait. If that
                            // also fails, the ticket is requeued and the user is told.
                            if (!ff)
                            {
                                Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                Thread.Sleep(1000);
                                ff = printer100.OpenNetPort(printname);
                                if (!ff)
                                {
                                    Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    pcontent["ptype"] = "10";
                                    pcontent["printname"] = "ip" + printname;
                                    pcontent["shopname"] = shopname;
                                    Pqitem pqi = new Pqitem();
                                    pqi.priority = 1;
                                    pqi.pcontent = pcontent;
                                    // The queue item carries the same pcontent object, marked with
                                    // ptype "10", the printer name and the shop name.
                                    MainForm.printqueue.Enqueue(pqi);

                                    return;
                                }
                            }
                            //检测打印机
                            byte Status = 0;
                            // Each status bit tested below adds its own message to statusStr. Any
                            // message, including the paper-near-end warning, stops printing,
                            // requeues the ticket and shows the combined text.
                            BeiYangOPOS.POS_NETQueryStatus(printname, out Status);

                            StringBuilder statusStr = new StringBuilder();
                            if ((Status & 16) == 16) {
                                statusStr.AppendLine("打印机出错！");

                            }
                            if ((Status & 2) == 2) {
                                statusStr.AppendLine("打印机脱机！");

                            }
                            if ((Status & 4) == 4) {
                                statusStr.AppendLine("上盖打开！");
                            }

                            if ((Status & 32) == 32) {
                                statusStr.AppendLine("切刀出错！");

                            }
                            if ((Status & 64) == 64) {
                                statusStr.AppendLine("纸将尽！");
                            }
                            if ((Status & 128) == 128) {
                                statusStr.AppendLine("缺纸！");
                            }
                            if (statusStr.Length > 0) {
                                string tips = printname + "的打印机处于非正常状态：" + statusStr.ToString() + "。请检测打印机配置。";
                                Console.WriteLine("Error:" + tips);
                                pcontent["ptype"] = "10";
                                pcontent["printname"] = "ip" + printname;
                                pcontent["shopname"] = shopname;
                                Pqitem pqi = new Pqitem();
                                pqi.priority = 1;
                                pqi.pcontent = pcontent;
                                MainForm.printqueue.Enqueue(pqi);
                                form.showmsg(tips);
                                return;
                            }
                            // paiduiPrintPage checks status again after sending the text and
                            // throws on failure, which the catch below turns into a requeue.
                            paiduiPrintPage(printname,printer);
                        }
                        catch (Exception e1)
                        {
                            pcontent["ptype"] = "10";
                            pcontent["printname"] = "ip" + printname;
                            pcontent["shopname"] = shopname;
                            Pqitem pqi = new Pqitem();
                            pqi.priority = 1;
                            pqi.pcontent = pcontent;
                            MainForm.printqueue.Enqueue(pqi);
                            form.showmsg(printname + "排队打印机异常：");
                        }
                        finally
                        {
                            // The network port is closed on every outcome, including the early
                            // returns inside the try.
                            printer100.ClosePrinterPort();
                        }
                        return;
                       
                    }
                    else if(com>=0)
                    {
                        ComBeiYangOPOS printer758 = new ComBeiYangOPOS();
                        try
                        {
                            SerialPort comPort = new SerialPort();
                            // The baud rate comes from the "pbites" setting and int.Parse throws
                            // if it is missing. Data bits are set to 8 and the other serial
                            // settings keep SerialPort's defaults.
                            int baud = int.Parse(printer["pbites"].ToString());
                            comPort.BaudRate = baud;
                            comPort.PortName = printname;
                            comPort.DataBits = 8;
                            bool ff = printer758.OpenComPort(ref comPort);
                            if (!ff)
                            {
                                Console.WriteLine("初始化{0}的打印机参数失败。请检测打印机配置1", printname);
                                // The serial port gets one immediate retry, with no wait, before
                                // the ticket is requeued.
                                ff = printer758.OpenComPort(ref comPort);
                                if (!ff)
                                {
                                    String tips = string.Format("初始化{0}的打印机参数失败。请检测打印机配置2", printname);
                                    Console.WriteLine(tips);

                                    form.showmsg(tips);
                                    pcontent["ptype"] = "10";
                                    pcontent["printname"] = printname;
                                    pcontent["shopname"] = shopname;
                                    Pqitem pqi = new Pqitem();
                                    pqi.priority = 1;
                                    pqi.pcontent = pcontent;
                                    MainForm.printqueue.Enqueue(pqi);

                                    return;
                                }
                            }
                            // The ticket itself is written to the serial printer by
                            // paiduiComPrintPage.
                            paiduiComPrintPage(printname,printer);
                        }
                        catch (Exception e)
                        {
                            pcontent["ptype"] = "10";
                            pcontent["printname"] = printname;
                            pcontent["shopname"] = shopname;
                            Pqitem pqi = new Pqitem();
                            pqi.priority = 1;
                            pqi.pcontent = pcontent;
                            MainForm.printqueue.Enqueue(pqi);

                            form.showmsg(printname + "排队打印机异常：");
                        }
                        finally
                        {
                            // The serial port is closed whether the ticket printed, was requeued
                            // or threw.
                            printer758.ClosePrinterPort();
                        }
                        return;
                    }
                    else if (usb >= 0)
                    {
                        // The USB and LPT routines have no retry or requeue of their own. Their
                        // exceptions reach the outer catch, which requeues the ticket under the
                        // full printer name.
                        paiduiUsbPrintPage(printname, printer);
                        return;
                    }
                    else if (lpt >= 0)
                    {
                        paiduiLptPrintPage(printname, printer);
                        return;
                    }
                    // Any other name is printed through Windows. A fresh PrintDocument is created
                    // each call, and StandardPrintController prints without a progress dialog.
                    printDocument1 = new PrintDocument();
                    StandardPrintController standardPrintController = new StandardPrintController();
                    printDocument1.PrintController = standardPrintController;
                    // A null, empty or "default" name keeps the system's default printer.
                    if (printname != null && !"".Equals(printname) && !"default".Equals(printname))
                    {
                        printDocument1.PrinterSettings.PrinterName = printname;
                    }
                    printDocument1.DocumentName = "test窗口票" + DateTime.Now.TimeOfDay.ToString();
                    // The handlers run in the order they are added: printDocument1_PageUnit first,
                    // then the ticket drawing.
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_paiduiPrintPage);
                    printDocument1.Print();

                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    // This outer catch covers the config lookup, the USB, LPT and Windows paths,
                    // and any failure that escapes the inner network and serial handlers.
                    pcontent["ptype"] = "10";
                    pcontent["printname"] = printname;
                    pcontent["shopname"] = shopname;
                    Pqitem pqi = new Pqitem();
                    pqi.priority = 1;
                    pqi.pcontent = pcontent;
                    MainForm.printqueue.Enqueue(pqi);

                    form.showmsg(printname + "排队打印机异常：");
                }
            }
        }


        /**
         * 队牌的打印
         */
        private void paiduiUsbPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent == null)
            {
                return;
            }
            //获取一行的位数 帮我打印机能否打印48个*
            //判断是什么类型的打印机，58，76，80的打印机
            int psize = int.Parse(printer["psize"].ToString());
            int pagex = psize;
            string cutline = "------------------------------------------------";
            if (psize == 58)
            {
                pagex = 190;
                cutline = "--------------------------------";
            }
            else if (psize == 70)
            {
                pagex = 250;
                cutline = "-----------------------------------------";
            }
            else if (psize == 76)
            {
                pagex = 260;
                cutline = "----------------------------------------";
            }
            else if (psize == 80)
            {
                pagex = 260;
            }


            // Both the device handle and the stream are disposed by the using blocks, even if
            // writing throws.
            using (SafeFileHandle handle = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
            {
                using (FileStream fs = new FileStream(handle, FileAccess.ReadWrite))
                {
                    // The size codes A, B and C map to party ranges (1-2, 3-4 and 5-6 people) and
                    // F maps to 6+. Any other code passes through unchanged, and every value then
                    // gets "用餐" (dining) appended.
                    string tablesize = pcontent["tablesize"].ToString();
                    if (tablesize.Equals("A"))
                    {
                        tablesize = "1-2人";
                    }
                    else if (tablesize.Equals("B"))
                    {
                        tablesize = "3-4人";
                    }
                    else if (tablesize.Equals("C"))
                    {
                        tablesize = "5-6人";
                    }
                    else if (tablesize.Equals("F"))
                    {
                        tablesize = "6人+";
                    }
                    tablesize += "用餐";
                    // The queue number is the raw size code, then the number, then "号". For
                    // example, code "A" with number "12" gives "A12号".
                    string tableName = pcontent["tablesize"] + pcontent["number"].ToString() + "号";
                    string next = "当前等待" + pcontent["cnt"].ToString() + "桌";
                    String create = DateTime.Now.ToString();

                    // Each line ends with its own "\n". Only the number line is written with both
                    // of the first two flags set, and the shop name with the second one.
                    OnWriteData(fs, "取号时间：" + create+"\n",false,false,false,2);
                    OnWriteData(fs, shopname+"\n", false, true, false, 2);
                    OnWriteData(fs, tablesize+"\n", false, false, false, 2);
                    OnWriteData(fs, tableName+"\n", true, true, false, 2);
                    OnWriteData(fs, next, false, false, false, 2);

                    // The last line has no newline before the cut. The stream is closed after a
                    // one-second wait.
                    cutPage(fs);
                    Thread.Sleep(1000);
                    fs.Close();
                }
            }
        }

        /**
         * 队牌的打印
         */
        private void paiduiLptPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent == null)
            {
                return;
            }
            //获取一行的位数 帮我打印机能否打印48个*
            //判断是什么类型的打印机，58，76，80的打印机
            LPTControls lc = new LPTControls();
            // The LPT port is opened before the page size and content are read.
            lc.Open(printname);

            int psize = int.Parse(printer["psize"].ToString());
            int pagex = psize;
            String cutline = "------------------------------------------------";
            if (psize == 58)
            {
                pagex = 190;
                cutline = "--------------------------------";
            }
            else if (psize == 70)
            {
                pagex = 250;
                cutline = "-----------------------------------------";
            }
            else if (psize == 76)
            {
                pagex = 260;
                cutline = "----------------------------------------";
            }
            else if (psize == 80)
            {
                pagex = 260;
            }
            string tablesize = pcontent["tablesize"].ToString();
            if (tablesize.Equals("A"))
            {
                tablesize = "1-2人";
            }
            else if (tablesize.Equals("B"))
            {
                tablesize = "3-4人";
            }
            else if (tablesize.Equals("C"))
            {
                tablesize = "5-6人";
            }
            else if (tablesize.Equals("F"))
            {
                tablesize = "6人+";
            }
            tablesize += "用餐";
            string number = pcontent["tablesize"] + pcontent["number"].ToString() + "号";
            string next = "当前等待" + pcontent["cnt"].ToString() + "桌";
            String create = DateTime.Now.ToString();

            // Each line is followed by three newlines, which spaces the ticket out more than the
            // USB version does.
            lc.OnWriteData("取号时间："+create+"\n\n\n", false, false, false, 2);
            lc.OnWriteData(shopname+"\n\n\n", false, true, false, 2);
            lc.OnWriteData(tablesize+"\n\n\n", false, false, false, 2);
            lc.OnWriteData(number+"\n\n\n", true, true, false, 2);
            lc.OnWriteData(next+"\n\n\n", false, false, false, 2);

            // 切纸
            lc.CutPaper();

            Thread.Sleep(1000);
            lc.Close();
        }

        /// <summary>
        /// This is the network version of the queue ticket. It centres each line by size
        /// multiplier: 6, 12 and 18 per length unit for 1x, 2x and 3x text.
        /// </summary>
        private void paiduiPrintPage(string printname,Dictionary<string,object> printer)
        {
            if (pcontent == null)
            {
                return;
            }
            //获取一行的位数 帮我打印机能否打印48个*
            //判断是什么类型的打印机，58，76，80的打印机
            uint width = 2;
            int psize = int.Parse(printer["psize"].ToString());
            int pagex = psize;
            String cutline = "------------------------------------------------";
            if (psize==58)
            {
                // The sizes map as in the return slip: 58 → 190, 70 → 250, 76 → 270 with 45
                // dashes, and 80 → 286.
                BeiYangOPOS.POS_SetLineSpacing(30);
                width = 1;
                pagex = 190;
                cutline = "--------------------------------";
            }
            else if (psize == 70)
            {
                width = 2;
                pagex = 250;
                cutline = "-----------------------------------------";
            }
            else if (psize == 76)
            {
                width = 2;
                pagex = 270;
                cutline = "---------------------------------------------";
            }
            else if (psize == 80)
            {
                width = 2;
                pagex = 286;
            }
            BeiYangOPOS.POS_SetRightSpacing(0);
            BeiYangOPOS.POS_SetLineSpacing(30);

            string time = "取号时间：" + DateTime.Now.ToString();
            BeiYangOPOS.POS_S_TextOut(time+"\n", (uint)(pagex - getStringLength(time)*6), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

            BeiYangOPOS.POS_FeedLine();
            BeiYangOPOS.POS_FeedLine();

            // The shop name is printed at double width and height, so its centring offset is 12
            // per length unit.
            BeiYangOPOS.POS_S_TextOut(shopname+"\n", (uint)(pagex - getStringLength(shopname)*12), 2, 2, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

            BeiYangOPOS.POS_FeedLine();
            BeiYangOPOS.POS_FeedLine();

            string tablesize = pcontent["tablesize"].ToString();
            if (tablesize.Equals("A"))
            {
                tablesize = "1-2人";
            }
            else if (tablesize.Equals("B"))
            {
                tablesize = "3-4人";
            }
            else if (tablesize.Equals("C"))
            {
                tablesize = "5-6人";
            }
            else if (tablesize.Equals("F"))
            {
                tablesize = "6人+";
            }
            tablesize += "用餐";
            string number = pcontent["tablesize"] + pcontent["number"].ToString() + "号";
            string next = "当前等待" + pcontent["cnt"].ToString() + "桌";
            BeiYangOPOS.POS_S_TextOut(tablesize+"\n\n", (uint)(pagex - getStringLength(tablesize)*6), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
            BeiYangOPOS.POS_FeedLine();
            // The queue number is printed at triple size. For pagex 286 and a length of 5 it
            // starts at 286 - 90 = 196.
            BeiYangOPOS.POS_S_TextOut(number+"\n\n", (uint)(pagex - getStringLength(number)*18), 3, 3, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

            BeiYangOPOS.POS_FeedLine();
            BeiYangOPOS.POS_S_TextOut(next+"\n", (uint)(pagex - getStringLength(next)*6), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
            BeiYangOPOS.POS_FeedLine();

            BeiYangOPOS.POS_S_TextOut("\n\n", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
            BeiYangOPOS.POS_FeedLine();

            Thread.Sleep(2000);
            // Status is checked two seconds after the text is sent. On failure the exception skips
            // the cut, and paiduiPrint's catch requeues the ticket.
            if (!getNetStatus(printname))
            {
                throw new Exception("打印机状态错误");
            }

            BeiYangOPOS.POS_CutPaper(1, 30);
        }
    }
}
