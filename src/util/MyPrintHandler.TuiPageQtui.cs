/*
 * Prints a refund (退菜) slip for the single dish held in the shared pcontent dictionary, on the
 * printer that printname names. qtuiPrint takes thisLock, reads that printer's settings through
 * PrintDao, and picks a path from the name. An "ip" prefix goes to qtuiPrintPage over a network
 * port, a "COM" name to qtuiComPrintPage over a serial port, "USB\VID" to qtuiUsbPrintPage, "LPT"
 * to qtuiLptPrintPage, and any other name to a Windows PrintDocument. The raw paths lay the slip
 * out as text sized from the printer's psize, while printDocument1_tuiPrintPage draws a version of
 * it with GDI+ in page pixels. When a port cannot be opened, the printer reports a fault, or an
 * exception is caught, pcontent is marked ptype "6", stamped with the printer and shop names, and
 * enqueued on MainForm.printqueue at priority 1, and form shows a message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using MilaLin;
using MilaLin.dao;
using Milalin;
using PosPrintService;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.IO;

namespace MilaLin.util
{
      partial class MyPrintHandler
     {
        #region qtui窗口票定制
        /// <summary>
        /// GDI+ PrintPage handler that draws the slip top to bottom at fixed y offsets: title at 0,
        /// table at 35, times at 70 and 85, headers at 110 and the dish from 135. It right-aligns
        /// values against the page width and draws nothing when pcontent is null.
        /// </summary>
        private void printDocument1_tuiPrintPage(object sender, PrintPageEventArgs e)
        {
            if (pcontent != null)
            {
                e.Graphics.Clear(Color.White);
                Graphics g = form.CreateGraphics();
                // Three bold 宋体 sizes are used: 9pt for labels and times, 16pt for the title,
                // table and remark, and 13pt for the dish row. All three are disposed at the end
                // of the page.
                Font ft = new Font(new FontFamily("宋体"), 9.0f, FontStyle.Bold);
                Font tt = new Font(new FontFamily("宋体"), 16.0f, FontStyle.Bold);
                Font ct = new Font(new FontFamily("宋体"), 13.0f, FontStyle.Bold);
              
                // w is the full width from PageBounds, so right-aligned text, the quantity column
                // and the separators are measured from the paper edge rather than from the
                // margins.
                int w = e.PageBounds.Width;

                Pen pen = new Pen(Color.Black);
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

                StringFormat sf2 = new StringFormat();
                sf2.LineAlignment = StringAlignment.Center;
                sf2.Alignment= StringAlignment.Center;
                // The rectangle spans the full width and is as tall as the measured title, so
                // sf2's centring on both axes puts 【退】 in the middle of the top line.
                RectangleF rf2 = new RectangleF(0, 0, w, e.Graphics.MeasureString("【退】", tt).Height);
                e.Graphics.DrawString("【退】", tt, Brushes.Black, rf2,sf2);

                string tablename = pcontent["tablename"].ToString();
                // Names containing Chinese get only a trailing space. Other names are taken as
                // table numbers and get the 号桌 suffix, so "12" prints as "12号桌 ".
                if (HasChinese(tablename))
                {
                    tablename = tablename + " ";
                }
                else
                {
                    tablename = tablename + "号桌 ";
                }
                
                 // The table line starts at y 35, under the title, and is centred with the same
                 // format.
                 RectangleF rf = new RectangleF(0, 35, w, e.Graphics.MeasureString(tablename, tt).Height);
                 e.Graphics.DrawString(tablename, tt, Brushes.Black, rf, sf2);

                //下单时间
                e.Graphics.DrawString("点餐时间", ft, Brushes.Black, 0, 70);
                // Right-aligns the order time: x is the page width minus the measured string
                // width, so the text ends at the right edge. The refund time below uses the same
                // rule.
                e.Graphics.DrawString(pcontent["createdate"].ToString(), ft, Brushes.Black, w - e.Graphics.MeasureString(pcontent["createdate"].ToString(), ft).Width, 70);
                //退菜时间
                e.Graphics.DrawString("退菜时间", ft, Brushes.Black, 0, 85);
                e.Graphics.DrawString(pcontent["tctime"].ToString(), ft, Brushes.Black, w - e.Graphics.MeasureString(pcontent["tctime"].ToString(), ft).Width, 85);
                //虚线
                e.Graphics.DrawLine(pen, 0, 105, w, 105);

                //头部
                e.Graphics.DrawString("项目", ft, Brushes.Black, 0, 110);
                // Centres 数量 in the last 40 pixels. With a measured width of 16, x is w - 40 + 12
                // = w - 28. The dish quantity is placed with the same formula.
                e.Graphics.DrawString("数量", ft, Brushes.Black, w - 40 + (40 - e.Graphics.MeasureString("数量", ft).Width) / 2, 110);
                e.Graphics.DrawLine(pen, 0, 130, w, 130);

                //菜品
                int ypos = 135;
                string counts = pcontent["num"].ToString();//x
                string price = pcontent["price"].ToString();
                string name = pcontent["name"].ToString() + "(退)";

                StringFormat stringFormat = new StringFormat();
                stringFormat.LineAlignment = StringAlignment.Near;
                stringFormat.FormatFlags = StringFormatFlags.LineLimit;

                // Row height grows by 25 for every started block of 12 length units in the name. A
                // name measuring 30 gives 25 × ceil(2.5) = 75, while 12 or less stays at 25.
                Double hightsize = 25;
                int namelength = getStringLength(name);
                if (namelength > 12)
                {
                    hightsize = hightsize * Math.Ceiling(((double)namelength / 12));

                }
                Point startPoint = new Point(0, ypos);
                // The box is w - 40 wide, leaving the last 40 pixels for the quantity column.
                // LineLimit lays out only whole lines that fit its height: the row's, at least 50.
                Rectangle activeRectangle = new Rectangle(startPoint, new Size(w - 40, Math.Max(50, (int)hightsize)));
                e.Graphics.DrawString(name, ct, new SolidBrush(Color.Black), activeRectangle, stringFormat);
                e.Graphics.DrawString(counts, ct, Brushes.Black, w - 40 + (40 - e.Graphics.MeasureString(counts, ct).Width) / 2, ypos);
                // The next y comes from hightsize, not from the 50-pixel minimum box, so a
                // one-block name moves ypos by 25 + 2 before the dashed separator is drawn.
                ypos = ypos + (int)hightsize;
                ypos = ypos + 2;
                e.Graphics.DrawLine(pen, 0, ypos, w, ypos);
                //备注
                string mark = "备注:" + pcontent["mark"];
                // 备注: is three characters long, so the remark prints only when pcontent["mark"]
                // adds text. A null mark concatenates as empty and is skipped.
                if (mark.Length > 3)
                {
                    mark = AutomaticLine(mark, 8, w);
                    // The box starts 5 pixels under the last separator and takes the height
                    // MeasureString gives for the text returned by AutomaticLine at 16pt, so all
                    // of its lines fit.
                    RectangleF rfa = new RectangleF(0, ypos + 5, w, e.Graphics.MeasureString(mark, tt).Height);
                    e.Graphics.DrawString(mark, tt, Brushes.Black, rfa);

                }
                g.Dispose(); ft.Dispose(); tt.Dispose(); ct.Dispose(); pen.Dispose();
            }
            
        }
        #endregion
        /// <summary>
        /// Entry point for the refund slip: printname selects both the settings row and the
        /// transport. Failures inside the outer try either return early or land in the catch at the
        /// end, which queues the slip on MainForm.printqueue.
        /// </summary>
        public void qtuiPrint( string printname)
        {
            // thisLock serialises printing. pcontent and printDocument1 are fields, and the whole
            // route, including the one-second waits, runs while the lock is held.
            lock (thisLock)
            {
                try
                {
                    Console.WriteLine("档口小票的打印:" + printname);
                    
                    //修改为网络打印
                    int indexIp = printname.IndexOf("ip");
                    //Com口打印
                    int indexCom = printname.IndexOf("COM");
                    //usb口打印
                    int indexUsb = printname.IndexOf("USB\\VID");
                    //并口打印
                    int indexLpt = printname.IndexOf("LPT");

                    PrintDao dao = new PrintDao();
                    // getPrint supplies the settings; psize, pbites and isprintexcep are read from
                    // them later. A missing key makes the indexer throw KeyNotFoundException,
                    // which the outer catch handles by queueing.
                    Dictionary<string, object> printer = dao.getPrint(printname);
                    
                    // With no settings row, the method returns without printing, queueing or
                    // showing a message.
                    if (printer == null || printer.Count == 0)
                    {
                        //表示打印机选择错误了
                        return;
                    }

                    // An isprintexcep value of "0" also returns silently. Any other value, or
                    // null, lets printing go on.
                    if (printer["isprintexcep"] != null && "0".Equals(printer["isprintexcep"].ToString()))
                    {
                        //表示打印机选择错误了
                        return;
                    }

                    // Only a name that starts with "ip" takes the network route, while COM,
                    // USB\VID and LPT match anywhere in the name. The checks run in that order, so
                    // a name containing both COM and LPT goes the serial way.
                    if (indexIp == 0)
                    {
                        //网络打印
                        BeiYangOPOS PosPrinter = new BeiYangOPOS();
                        try
                        {
                            // indexIp is 0 here, so this drops the two-character prefix and leaves
                            // the address to open. Whenever the slip is queued, the prefix is put
                            // back as "ip" + printname so the queued copy routes the same way.
                            printname = printname.Substring(indexIp + 2);
                            bool bCreate = PosPrinter.OpenNetPort(printname);

                            // A failed open is retried once after a one-second pause. Only a
                            // second failure shows the message, queues the slip and returns; the
                            // finally block still closes the port.
                            if (!bCreate)
                            {
                                Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                //尝试第二次连接
                                Thread.Sleep(1000);
                                bCreate = PosPrinter.OpenNetPort(printname);
                                if (!bCreate)
                                {
                                    Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    // The queued item holds the same pcontent dictionary, now
                                    // marked ptype "6" and carrying the name with its "ip" prefix
                                    // restored.
                                    pcontent["ptype"] = "6";
                                    pcontent["printname"] = "ip" + printname;
                                    pcontent["shopname"] = this.shopname;
                                    Pqitem item = new Pqitem();
                                    item.priority = 1;
                                    item.pcontent = pcontent;
                                    //加入打印小票队列
                                    MainForm.printqueue.Enqueue(item);
                                    return;
                                }

                            }
                            byte status = 0;
                            // The status byte is tested bit by bit, and each set flag adds its own
                            // line to result. Printing goes on only when none of the tested bits
                            // is set.
                            BeiYangOPOS.POS_NETQueryStatus(printname, out status);
                            StringBuilder result = new StringBuilder();
                            if ((status & 0x10) == 0x10) result.AppendLine("打印机出错！"); //打印机错误  
                            if ((status & 0x02) == 0x02) result.AppendLine("打印机脱机！"); //打印机脱机
                            if ((status & 0x04) == 0x04) result.AppendLine("上盖打开！"); //上盖被打开  
                            if ((status & 0x20) == 0x20) result.AppendLine("切刀出错！"); //切刀错误  
                            if ((status & 0x40) == 0x40) result.AppendLine("纸将尽！"); //纸快用完 
                            if ((status & 0x80) == 0x80) result.AppendLine("缺纸！"); //缺纸  
                            if (result.Length > 0)
                            {
                                string msg = printname + "的打印机处于非正常状态：" + result.ToString() + "。请检测打印机配置。";
                                Console.WriteLine("Error {0}", msg);

                                // Same fallback as a failed open: the slip is queued with the
                                // ip-prefixed name, and printing stops before any slip text is
                                // sent.
                                pcontent["ptype"] = "6";
                                pcontent["printname"] = "ip" + printname;
                                pcontent["shopname"] = this.shopname;
                                Pqitem item = new Pqitem();
                                item.priority = 1;
                                item.pcontent = pcontent;
                                //加入打印小票队列
                                MainForm.printqueue.Enqueue(item);

                                form.showmsg(msg);
                                return;
                            }
      
                            // The port stays open through qtuiPrintPage. Its status check can
                            // throw, and that exception lands in the catch below.
                            qtuiPrintPage(printname, printer);

                        }
                        catch (Exception exc)
                        {
                            // Exceptions in the network path are queued here, so they never reach
                            // the outer catch and the slip is not queued a second time.
                            pcontent["ptype"] = "6";
                            pcontent["printname"] = "ip" + printname;
                            pcontent["shopname"] = this.shopname;
                            Pqitem item = new Pqitem();
                            item.priority = 1;
                            item.pcontent = pcontent;
                            //加入打印小票队列
                            MainForm.printqueue.Enqueue(item);

                            Console.Write(exc.ToString());
                            form.showmsg(printname + "退菜打印机异常：" + "");
                        }
                        finally
                        {
                            // Runs after success, an early return or an exception alike, so every
                            // exit from this branch closes the network port.
                            PosPrinter.ClosePrinterPort();
                        }

                        return;
                    }
                    if (indexCom >= 0)
                    {
                        ComBeiYangOPOS PosPrinter = new ComBeiYangOPOS();
                        try
                        {
                            System.IO.Ports.SerialPort sp = new System.IO.Ports.SerialPort();
                            // pbites from the settings is the baud rate. A non-numeric value makes
                            // int.Parse throw, and the catch below queues the slip. Data bits are
                            // fixed at 8, and the port name is printname as given.
                            int pbites = int.Parse(printer["pbites"].ToString());
                            sp.BaudRate = pbites;
                            sp.PortName = printname;
                            sp.DataBits = 8;
                            // A failed open is retried once straight away, without the pause the
                            // network path uses. A second failure queues the slip under printname
                            // unchanged.
                            bool bCreate = PosPrinter.OpenComPort(ref sp);
                            if (!bCreate)
                            {
                                Console.WriteLine("初始化{0}的打印机参数失败。请检测打印机配置1", printname);
                                //尝试第二次连接
                                bCreate = PosPrinter.OpenComPort(ref sp);
                                if (!bCreate)
                                {
                                    string msg = string.Format("初始化{0}的打印机参数失败。请检测打印机配置2", printname);
                                    Console.WriteLine(msg);
                                    form.showmsg(msg);

                                    pcontent["ptype"] = "6";
                                    pcontent["printname"] = printname;
                                    pcontent["shopname"] = this.shopname;
                                    Pqitem item = new Pqitem();
                                    item.priority = 1;
                                    item.pcontent = pcontent;
                                    //加入打印小票队列
                                    MainForm.printqueue.Enqueue(item);

                                    return;
                                }
                            }
                            qtuiComPrintPage(printname, printer);

                        }
                        catch (Exception exc)
                        {
                            pcontent["ptype"] = "6";
                            pcontent["printname"] = printname;
                            pcontent["shopname"] = this.shopname;
                            Pqitem item = new Pqitem();
                            item.priority = 1;
                            item.pcontent = pcontent;
                            //加入打印小票队列
                            MainForm.printqueue.Enqueue(item);

                            Console.Write(exc.ToString());
                            form.showmsg(printname + "退菜打印机异常：" + "");
                        }
                        finally
                        {
                            // Closes the serial port on every exit from this branch.
                            PosPrinter.ClosePrinterPort();
                        }

                        return;
                    }
                    if (indexUsb >= 0)
                    {
                        // The USB and LPT methods open their own ports. An exception from them is
                        // caught by the outer catch, which queues the slip.
                        qtuiUsbPrintPage(printname, printer);
                        return;
                    }
                    if (indexLpt >= 0)
                    {
                        qtuiLptPrintPage(printname, printer);
                        return;
                    }
            

                    // Fallback for any other name: a Windows print job through a new
                    // PrintDocument. StandardPrintController prints without showing a progress
                    // dialog.
                    printDocument1 = new PrintDocument();
                    PrintController pc = new StandardPrintController();
                    printDocument1.PrintController = pc;
                    // A null, empty or "default" name leaves PrinterSettings on the system default
                    // printer.
                    if (printname != null && !"".Equals(printname) && !"default".Equals(printname))
                    {
                        printDocument1.PrinterSettings.PrinterName = printname;
                    }

                    printDocument1.DocumentName = "test窗口票" + DateTime.Now.TimeOfDay.ToString();
                    // Both handlers run for each page in the order they were added, PageUnit
                    // first.
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_qtuiPrintPage);
                    printDocument1.Print();
            
                    // The one-second pause runs before the lock is released, which spaces this job
                    // from the next call that takes the lock.
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception exc)
                {
                    // Outer fallback: the slip is queued under printname as it stands at this
                    // point.
                    pcontent["ptype"] = "6";
                    pcontent["printname"] = printname;
                    pcontent["shopname"] = this.shopname;
                    Pqitem item = new Pqitem();
                    item.priority = 1;
                    item.pcontent = pcontent;
                    //加入打印小票队列
                    MainForm.printqueue.Enqueue(item);

                    Console.Write(exc.ToString());
                    form.showmsg(printname + "退菜打印机异常：" + "");
                }
            }
        }
        /// <summary>
        /// Writes the slip as text lines to a USB printer opened by device id. Columns are built
        /// with space padding rather than coordinates, so alignment depends on getStringLength
        /// matching the printed width.
        /// </summary>
        private void qtuiUsbPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {
                int psize = int.Parse(printer["psize"].ToString());
                int pp = psize;
                string line = "------------------------------------------------";
                // psize chooses the dashed separator: 58, 70 and 76 each have their own length,
                // and 80 or any other size keeps the default.
                if (psize == 58)
                {
                    pp = 190;
                    line = "--------------------------------";
                }
                else if (psize == 70)
                {
                    pp = 250;
                    line = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    pp = 260;
                    line = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    pp = 260;
                }
                // The using blocks dispose the handle and the stream even when a write throws. The
                // exception then reaches qtuiPrint's outer catch.
                using (SafeFileHandle handle = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
                {
                    using (FileStream fs = new FileStream(handle, FileAccess.ReadWrite))
                    {
                        OnWriteData(fs, "【退菜】\n", true, true, false, 2);

                        string tablename = pcontent["tablename"].ToString();
                        if (HasChinese(tablename))
                        {
                            tablename = tablename + " ";
                        }
                        else
                        {
                            tablename = tablename + "号桌 ";
                        }

                        OnWriteData(fs, "   " + tablename, true, true, false, 2);
                        //下单时间
                        OnWriteData(fs, "下单时间     " + pcontent["createdate"].ToString(), false, false, false, 1);
                        OnWriteData(fs, "退菜时间     " + pcontent["tctime"].ToString(), false, false, false, 1);
                        OnWriteData(fs, "项目              数量      金额", false, false, false, 1);
                        //虚线
                        OnWriteData(fs, line, false, false, false, 1);

                        //菜品
                        string counts = pcontent["num"].ToString();//x
                        string price = pcontent["price"].ToString();
                        string name = pcontent["name"].ToString() + "(退)";
                        string othername = "";

                        int namelength = getStringLength(name);
                        // A name longer than 18 length units keeps its first 9 characters in the
                        // item column. The rest is appended after the price on the same write.
                        if (namelength > 18)
                        {
                            othername = name.Substring(9, name.Length - 9);
                            name = name.Substring(0, 9);
                        }

                        // Pads the name to 18 length units so the count column starts at a fixed
                        // place. A name measuring 10 gets 8 spaces from the {0,-8} format of an
                        // empty string; a name at 18 or more gets no padding.
                        int leftPadLength = 18 - getStringLength(name);
                        if (leftPadLength > 0)
                        {
                            string spaceLeft = String.Format("{0,-" + leftPadLength + "}", "");
                            name += spaceLeft;
                        }

                        // Right-aligns the quantity in three columns, so "2" becomes "  2". Longer
                        // counts are written unchanged.
                        if (counts.Length < 3)
                        {
                            counts = String.Format("{0,3}", counts);
                        }

                        // The price is right-aligned in six columns, so "38" becomes "    38", and
                        // longer values are not cut.
                        price = String.Format("{0,6}", price);
                        OnWriteData(fs, name + counts + "     " + price + othername, false, true, false, 1);

                        //虚线
                        OnWriteData(fs, line, false, false, false, 1);

                        //备注
                        string mark = "备注:" + pcontent["mark"];
                        // Same rule as above: the remark line is written only when the mark adds
                        // text after 备注:.
                        if (mark.Length > 3)
                            OnWriteData(fs, mark, true, true, false, 1);

                        // The stream is closed only after the cut command and a one-second wait.
                        cutPage(fs); //切页命令 


                        System.Threading.Thread.Sleep(1000);
                        fs.Close();
                    }
                }
               
            }
        }

        /// <summary>
        /// Same text layout as the USB path, sent through LPTControls. Each write carries its own
        /// newlines, and extra blank lines follow the title, the table name and the remark.
        /// </summary>
        private void qtuiLptPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {
                LPTControls lpt = new LPTControls();
                lpt.Open(printname);
                Dictionary<string, object> print = pcontent;
                int psize = int.Parse(printer["psize"].ToString());
                int pp = psize;
                string line = "------------------------------------------------";
                if (psize == 58)
                {
                    pp = 190;
                    line = "--------------------------------";
                }
                else if (psize == 70)
                {
                    pp = 250;
                    line = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    pp = 260;
                    line = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    pp = 260;
                }
                lpt.OnWriteData( "【退菜】\n\n", true, true, false, 2);

                string tablename = pcontent["tablename"].ToString();
                if (HasChinese(tablename))
                {
                    tablename = tablename + " ";
                }
                else
                {
                    tablename = tablename + "号桌 ";
                }

                lpt.OnWriteData( "   " + tablename + "\n\n", true, true, false, 2);
                //下单时间
                lpt.OnWriteData("下单时间     " + pcontent["createdate"].ToString() + "\n", false, false, false, 1);
                lpt.OnWriteData( "退菜时间     " + pcontent["tctime"].ToString() + "\n", false, false, false, 1);
                lpt.OnWriteData("项目              数量      金额\n", false, false, false, 1);
                //虚线
                lpt.OnWriteData( line + "\n", false, false, false, 1);

                //菜品
                string counts = pcontent["num"].ToString();//x
                string price = pcontent["price"].ToString();
                string name = pcontent["name"].ToString() +"(退)";
                string othername = "";

                int namelength = getStringLength(name);
                // Same 18-unit split and padding as the USB path. Here the item row ends with two
                // newlines.
                if (namelength > 18)
                {
                    othername = name.Substring(9, name.Length - 9);
                    name = name.Substring(0, 9);
                }

                int leftPadLength = 18 - getStringLength(name);
                if (leftPadLength > 0)
                {
                    string spaceLeft = String.Format("{0,-" + leftPadLength + "}", "");
                    name += spaceLeft;
                }

                if (counts.Length < 3)
                {
                    counts = String.Format("{0,3}", counts);
                }

                price = String.Format("{0,6}", price);
                lpt.OnWriteData( name + counts + "     " + price + othername + "\n\n", false, true, false, 1);

                //虚线
                lpt.OnWriteData(line + "\n", false, false, false, 1);

                //备注
                string mark = "备注:" + pcontent["mark"];
                if (mark.Length > 3)
                    lpt.OnWriteData(  mark + "\n\n\n\n", true, true, false, 1);

                
                // The paper is cut, then there is a one-second wait before the port is closed.
                lpt.CutPaper();
                System.Threading.Thread.Sleep(1000);
                lpt.Close();
           
            }
        }
        /// <summary>
        /// Sends the slip through BeiYangOPOS text-out calls to the network port qtuiPrint has
        /// already opened. Each POS_S_TextOut places text at a horizontal position with two scale
        /// arguments, and POS_FeedLine ends the line.
        /// </summary>
        private void qtuiPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {
                // size is the scale passed to most dish and table text: 1 for psize 58 and 2 for
                // every other psize.
                uint size = 2;//1X 2X 3X

                // pp is the base for the x positions: 190, 250, 270 or 286 for psize 58, 70, 76 or
                // 80, and the raw psize otherwise. Right-aligned text uses pp × 2 as its right
                // edge.
                int psize = int.Parse(printer["psize"].ToString());
                int pp = psize;
                string line = "------------------------------------------------";
                if (psize == 58)
                {
                    BeiYangOPOS.POS_SetLineSpacing(30);
                    size = 1;
                  
                    pp = 190;
                    line = "--------------------------------";
                }
                else if (psize == 70)
                {
                    size = 2;
                    pp = 250;
                    line = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    size = 2;
                    pp = 270;
                    line = "---------------------------------------------";
                }
                else if (psize == 80)
                {
                  
                    size = 2;
                    pp = 286;

                }
                BeiYangOPOS.POS_SetRightSpacing(0);//设置右边线距,+1相当于向右平移0.125毫米
                BeiYangOPOS.POS_SetLineSpacing(30);//设置默认行间距,行间距为(30/2.83)毫米

                int rtlen = getStringLength("【退】");
                // Places 【退】 at pp - rtlen × 6 - 12 × size. At psize 80 (pp 286, size 2) with a
                // measured length of 4, that is 286 - 24 - 24 = 238.
                BeiYangOPOS.POS_S_TextOut("【退】", (uint)(pp - rtlen * 6 - 12 * size), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                BeiYangOPOS.POS_FeedLine();
                string tablename = pcontent["tablename"].ToString();
                if (HasChinese(tablename))
                {
                    tablename = tablename + " ";
                }
                else
                {
                    tablename = tablename + "号桌 ";
                }
                int tablelen = getStringLength(tablename);
                BeiYangOPOS.POS_FeedLine();
                // The table name is printed with last scale 2 and shifted left by 12 per length
                // unit. At pp 286 and size 2, a name measuring 7 starts at 286 - 84 - 24 = 178.
                BeiYangOPOS.POS_S_TextOut(tablename, (uint)(pp - tablelen * 12 - 12 * size), size, 2, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_FeedLine();

                BeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                int createdatelen = getStringLength(pcontent["createdate"].ToString());
                // Right-aligned against pp × 2 at 12 per length unit. At pp 286, a value measuring
                // 19 starts at 572 - 228 = 344. The refund time below uses the same rule.
                BeiYangOPOS.POS_S_TextOut(pcontent["createdate"].ToString(), (uint)(pp * 2 - createdatelen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("退菜时间", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int tctimelen = getStringLength(pcontent["tctime"].ToString());
                BeiYangOPOS.POS_S_TextOut(pcontent["tctime"].ToString(), (uint)(pp * 2 - tctimelen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                //虚线
                BeiYangOPOS.POS_S_TextOut(line, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();


                BeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                // 数量 starts at (pp - 120) × 2 - 24, which is 24 left of where the dish quantity is
                // printed. 金额 takes getpos's result in place of the fixed 120.
                BeiYangOPOS.POS_S_TextOut("数量", (uint)((pp - 120) * 2 - 24), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_S_TextOut("金额", (uint)((pp - getpos(1, "金额") * 12) * 2 - 24), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                //虚线
                BeiYangOPOS.POS_S_TextOut(line, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();

                //菜品
                    string counts = pcontent["num"].ToString();//x
                    string price = pcontent["price"].ToString();
                    string name = pcontent["name"].ToString() + "(退)";
                    string othername = "";

                    counts = String.Format("{0,3}", counts);
                    // float.Parse throws on a price that is not a number, and qtuiPrint's network
                    // catch then queues the slip. A valid "12.5" becomes "12.50".
                    string newprice = float.Parse(price).ToString("F2");
                    // Width estimate: characters counted by GetHanNumFromString weigh 1 and the
                    // rest weigh half, rounded up. If it counts the six Han characters in
                    // 红烧牛肉面(退), the width is 6 + ceil(2/2) = 7, which exceeds 6.
                    int hannum = GetHanNumFromString(name);//汉字数量
                    int othernum = name.Length - hannum;
                    int otherwidth = (int)Math.Ceiling((double)othernum / 2);//英文占的位置/2
                    int namewidth = hannum + otherwidth;
                    // The split is by character count, taking the first 6 characters whatever
                    // their width. In the example above the row shows 红烧牛肉面( and 退) moves to a
                    // line of its own.
                    if (namewidth > 6)
                    {
                        othername = name.Substring(6, name.Length - 6);
                        name = name.Substring(0, 6);
                    }

                    BeiYangOPOS.POS_S_TextOut(name, 0, size, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);



                    BeiYangOPOS.POS_S_TextOut(counts, (uint)((pp - 120) * 2), size, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    
                    // The amount is shown as negative and padded to six characters: "12.50"
                    // becomes "-12.50" and "5.00" becomes " -5.00". It is then right-aligned to pp
                    // × 2 at 12 × size per length unit.
                    newprice = "-" + newprice;
                    newprice = String.Format("{0,6}", newprice);
                    int newlength =getStringLength(newprice);

                    BeiYangOPOS.POS_S_TextOut(newprice, (uint)(pp * 2 - newlength * 12 * size), size, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                    // The overflow part of the name prints on its own line only when the name was
                    // split.
                    if (!othername.Equals(""))
                    {
                        BeiYangOPOS.POS_S_TextOut(othername, 0, size, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        BeiYangOPOS.POS_FeedLine();
                    }
                //虚线
                BeiYangOPOS.POS_S_TextOut(line, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();

                string mark = "备注:" + pcontent["mark"];
                if (mark.Length > 3)
                {
                    BeiYangOPOS.POS_S_TextOut(mark, 0, size, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_S_TextOut("\n\n", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                }

                // Waits two seconds after the text is sent, then checks the port with
                // getNetStatus. A bad status throws before the cut, so the paper is not cut and
                // qtuiPrint's catch queues the slip.
                System.Threading.Thread.Sleep(2000);
                if (!getNetStatus(printname))
                {
                    throw new Exception("打印机状态错误");
                }

                BeiYangOPOS.POS_CutPaper(1, 30);

            }
        }
     }

}
