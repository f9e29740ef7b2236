/*
 * Prints an order ticket to one printer chosen by name, using the shared pcontent order data;
 * testlpt separately writes fixed test lines to a parallel-port device. huadanPrint holds thisLock
 * and looks the printer record up through PrintDao. It skips the printer when no record is found
 * or when isprintxiadan is "1", then routes by name: an "ip" prefix goes to the network driver
 * with a status check before huadanPrintPage, COM names open a serial port for huadanComPrintPage,
 * USB\VID and LPT names go to their own page methods, and any other name prints through a Windows
 * PrintDocument. On a failed open, a bad status or an exception, pcontent is tagged with ptype
 * "2", the printer name and shopname, and it is enqueued at priority 2 on MainForm.printqueue.
 * huadanPrintPage places every text at an absolute horizontal offset derived from the record's
 * psize, and it cuts the paper only after a final status check passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Net.Sockets;
using System.IO.Ports;

using Milalin.util;
using System.Threading;
using log4net;
using PosPrintService;
using System.Management;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;
using MilaLin;
using MilaLin.dao;
namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// 北洋（BEIYANG）品牌， 型号为BY-58IIIG9 的测试
        /// </summary>
        public void testlpt(string printname)
        {
            string msg = "正在打印...";
            try
            {
                // The device named by printname is opened here, and every write below goes through
                // this one LPTControls instance until Close.
                LPTControls lp = new LPTControls();
                lp.Open(printname);
                

                StringBuilder sb1 = new StringBuilder("菜单 【455】\n");
                sb1.Append("-----------------------------------------\n");
                sb1.Append("厨房:123 送单人:44\n");
                sb1.Append("桌台:1 @ 菜类：5454\n");
                sb1.Append("-----------------------------------------\n");

                // Each OnWriteData call passes its own flags and number, so the heading, the
                // separators and the body lines go out with different settings even though they
                // share one method.
                lp.OnWriteData("菜单 【455】\n", true, true, false, 2);
                lp.OnWriteData("- - - - - - - - - - - - - - - -\n", false, false, false, 0);
                lp.OnWriteData("So You Want？\n", false, false, false, 2);
                lp.OnWriteData("- - - - - - - - - - - - - - - -\n", true, false, false, 0);

                lp.OnWriteData("厨房:123\n", true, true, false, 1);
                lp.OnWriteData("我找到了哈哈哈\n", false, false, false, 3);
                lp.OnWriteData("ok test\n", false, false, false, 2);
                lp.CutPaper();
               
                // Close runs only after CutPaper and a one-second wait, so the port stays open
                // while the cut command is sent.
                System.Threading.Thread.Sleep(1000);
                lp.Close();
            }
            catch (Exception e)
            {
                // Any exception from Open, the writes or Close ends up here; it is printed and
                // shown through form.showmsg and not rethrown, so the caller sees no error.
                msg = "打印出错...";
                string str = "打印出错:" + e.Message;
                Console.WriteLine(str);
                form.showmsg(str);
            }
        
        }
        public void WriteLog(string str)
        {
            // The text is always logged at Error level, whatever it contains.
            LogHelper.Log.Error(str);
        }
        public void huadanPrint(string printname)
        {

            // The whole dispatch runs inside lock(thisLock), so calls sharing that lock object
            // wait for each other instead of using pcontent, printDocument1 and the driver ports
            // at the same time.
            lock (thisLock)
            {
                try
                {
                    Console.WriteLine("档口小票的打印:"+printname);
                    // The branch order is ip, COM, USB\VID, LPT, then an ordinary Windows printer.
                    // IndexOf is case-sensitive. Only a name that starts with a lowercase "ip"
                    // takes the network path; COM, USB\VID and LPT match anywhere in the name.
                    int indexip = printname.IndexOf("ip");
                    int indexcom = printname.IndexOf("COM");
                    int indexusb = printname.IndexOf("USB\\VID");
                    int indexlpt = printname.IndexOf("LPT");
                    PrintDao printdao = new PrintDao();
                    Dictionary<string, object> printer = printdao.getPrint(printname);
                    // The lookup uses the full name, including any "ip" prefix; a null or empty
                    // record ends the call quietly, without showing a message and without queuing
                    // a retry.
                    if (printer==null||printer.Count== 0)
                    {
                        return;
                    }
                    // A record without an isprintxiadan key makes the indexer throw
                    // KeyNotFoundException, and the outer catch turns that into a queued retry.
                    if (printer["isprintxiadan"].ToString().Equals("1"))
                    {
                       return;
                    }
                    if (indexip == 0)
                    {
                        PosPrintService.BeiYangOPOS printInstance = new PosPrintService.BeiYangOPOS();
                        try
                        {
                            // The two-character "ip" prefix is removed so the driver gets the bare
                            // address, e.g. "ipX" becomes "X"; every queued entry in this branch
                            // puts "ip" back on, so the retried name routes here again.
                            printname = printname.Substring(indexip + 2);
                            bool result = printInstance.OpenNetPort(printname);
                            // OpenNetPort is tried twice. Only a second failure shows a message
                            // and queues the job, and that return still runs the finally, which
                            // closes the port.
                            if (!result)
                            {
                                Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                result = printInstance.OpenNetPort(printname);
                                if (!result)
                                {
                                    Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    pcontent["ptype"] = "2";
                                    pcontent["printname"] = "ip"+printname;
                                    pcontent["shopname"] = shopname;
                                    Pqitem item2 = new Pqitem();
                                    item2.priority = 2;
                                    item2.pcontent = pcontent;
                                    Milalin.MainForm.printqueue.Enqueue(item2);
                                    return;
                                }
                            }
                            byte b;
                            // Each bit tested below adds its own line to pstatus, so several
                            // conditions can be reported together; for example, b = 0x12 sets 0x10
                            // and 0x02 and yields both the error line and the offline line. Bits
                            // 0x01 and 0x08 are not tested.
                            BeiYangOPOS.POS_NETQueryStatus(printname, out b);
                            StringBuilder pstatus = new StringBuilder();
                            if ((b & 0x10) == 0x10)
                            {
                                pstatus.AppendLine("打印机出错！");
                            }
                            if ((b & 0x02) == 0x02)
                            {
                                pstatus.AppendLine("打印机脱机！");
                            }
                            if ((b & 0x04) == 0x04)
                            {
                                pstatus.AppendLine("上盖打开！");
                            }
                            if ((b & 0x20) == 0x20)
                            {
                                pstatus.AppendLine("切刀出错！");
                            }
                            if ((b & 0x40) == 0x40)
                            {
                                // "Paper near end" also stops printing and queues the job, the
                                // same as the hard faults. The return code is not checked;
                                // only the status byte b is read.
                                pstatus.AppendLine("纸将尽！");
                            }
                            if ((b & 0x80) == 0x80)
                            {
                                pstatus.AppendLine("缺纸！");
                            }
                            // Any reported condition stops the job before printing and queues it;
                            // this message goes only to the console, not to form.showmsg.
                            if (pstatus.Length > 0)
                            {
                                Console.WriteLine("Error: {0}", string.Format(printname + "的打印机处于非正常状态：" + pstatus.ToString() + "。请检测打印机配置。", printname, pstatus.ToString()));
                                pcontent["ptype"] = "2";
                                pcontent["printname"] = "ip" + printname;
                                pcontent["shopname"] = shopname;
                                Pqitem item2 = new Pqitem();
                                item2.priority = 2;
                                item2.pcontent = pcontent;
                                Milalin.MainForm.printqueue.Enqueue(item2);
                                return;
                            }

           
                            // Page output uses static BeiYangOPOS calls once OpenNetPort has
                            // succeeded on the instance; printname no longer has its prefix at
                            // this point.
                            huadanPrintPage(printname, printer);
                        
                        }
                        catch (Exception exc)
                        {
                            // This catch handles exceptions from opening, from the status query
                            // and from page layout, including the status exception thrown at the
                            // end of huadanPrintPage. The job is queued here and not rethrown, so
                            // the outer catch does not queue it a second time.
                            pcontent["ptype"] = "2";
                            pcontent["printname"] = "ip"+printname;
                            pcontent["shopname"] = shopname;
                            Pqitem item2 = new Pqitem();
                            item2.priority = 2;
                            item2.pcontent = pcontent;
                            Milalin.MainForm.printqueue.Enqueue(item2);
                            System.Console.Write(printname + "：" + "划单小票的打印失败" + exc);
                            form.showmsg(printname + "划单小票机异常：");
                            
                        }
                        finally
                        {
                            // This runs on every exit from the try, including the early returns
                            // after a failed open or a bad status.
                            printInstance.ClosePrinterPort();
                            
                        }
                    }
                    //com的打印
                    else if (indexcom >= 0)
                    {
                        // COM names are used directly as the serial PortName. The baud rate comes
                        // from the record's pbites field, and int.Parse throws for a missing or
                        // non-numeric value, which the catch below turns into a queued retry;
                        // parity and stop bits keep the SerialPort defaults.
                        PosPrintService.ComBeiYangOPOS printInstance = new PosPrintService.ComBeiYangOPOS();
                        try
                        {
                            SerialPort serialPort = new SerialPort();
                            int pbites = int.Parse(printer["pbites"].ToString());
                            serialPort.BaudRate = pbites;
                            serialPort.PortName = printname;
                            serialPort.DataBits = 8;

                            // Only one open attempt is made here. The queued entry keeps the plain
                            // name, which matches "COM" again and comes back to this branch.
                            bool result = printInstance.OpenComPort(ref serialPort);
                            if (!result)
                            {
                                string errormsg = string.Format("初始化{0}的打印机参数失败。请检测打印机配置", printname);
                                Console.WriteLine(errormsg);
                                form.showmsg(errormsg);
                                pcontent["ptype"] = "2";
                                pcontent["printname"] = printname;
                                pcontent["shopname"] = shopname;
                                Pqitem item2 = new Pqitem();
                                item2.priority = 2;
                                item2.pcontent = pcontent;
                                Milalin.MainForm.printqueue.Enqueue(item2);
                                return;
                            }
                  
                            huadanComPrintPage(printname, printer);
                        }
                        catch (Exception exc)
                        {
                            pcontent["ptype"] = "2";
                            pcontent["printname"] = printname;
                            pcontent["shopname"] = shopname;
                            Pqitem item2 = new Pqitem();
                            item2.priority = 2;
                            item2.pcontent = pcontent;
                            Milalin.MainForm.printqueue.Enqueue(item2);
                            Console.Write("划单小票的打印失败" + exc);
                            form.showmsg(printname + "划单小票机异常：");
                            
                        }
                        finally
                        {
                            printInstance.ClosePrinterPort();
                           
                        }
                    }
                    //usb的打印
                    else if (indexusb >= 0)
                    {
                        // The USB and LPT page methods handle their own ports; anything they throw
                        // reaches the outer catch, which queues the job under the original name.
                        huadanUsbPrintPage(printname,printer);
                    }
                    else if (indexlpt >= 0)
                    {
                        huadanLptPrintPage(printname, printer);
                    }
                    else
                    {
                        Console.WriteLine("划单小票的打印:"+printname);
                        // A new PrintDocument is made on each call, so the two PrintPage handlers
                        // attached below are not added on top of an earlier document's handlers.
                        printDocument1 = new System.Drawing.Printing.PrintDocument();
                        // StandardPrintController prints without the progress dialog that the
                        // default print controller shows.
                        System.Drawing.Printing.PrintController printController = new System.Drawing.Printing.StandardPrintController();
                        this.printDocument1.PrintController = printController;

                        // A null, empty or "default" name leaves PrinterSettings on the system
                        // default printer.
                        if (printname == null || "".Equals(printname) || "default".Equals(printname))
                        {
                        }
                        else
                        {
                            this.printDocument1.PrinterSettings.PrinterName = printname;
                        }
                        this.printDocument1.DocumentName = "test划单" + DateTime.Now.TimeOfDay.ToString();

                        // Handlers run in the order they are added for each page:
                        // printDocument1_PageUnit first, then printDocument1_huadanPrintPage.
                        this.printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                        this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(printDocument1_huadanPrintPage);

                        this.printDocument1.Print();
                        // Print() raises PrintPage before it returns, and the one-second sleep
                        // follows while the lock is still held.
                        System.Threading.Thread.Sleep(1000);
                    }


                }
                catch (Exception ex)
                {
                    //将其加入失败队列
                    pcontent["ptype"] = "2";
                    // This catch handles failures outside the inner network and COM handlers, such
                    // as the record lookup or a USB, LPT or Windows print error; printname still
                    // holds the original name here, so the queued entry carries the name that was
                    // passed in.
                    pcontent["printname"] = printname;
                    pcontent["shopname"] = shopname;
                    Pqitem item2 = new Pqitem();
                    item2.priority = 2;
                    item2.pcontent = pcontent;
                    Milalin.MainForm.printqueue.Enqueue(item2);
                    System.Console.Write("划单小票的打印失败" + ex);
                    form.showmsg(printname+"划单小票机异常：");
                    
                }
            }
        }
        /*
         * 划单小票的打印
         */
        private void huadanPrintPage(string printname, Dictionary<string, object> printer)
        {
         
            // Nothing is printed when pcontent is null. Otherwise the order header is read from
            // pcontent["main"] and the item rows from pcontent["items"].
            if (pcontent != null)
            {
                //订单信息
                JObject o1 = (JObject)pcontent["main"];
                // psize picks the layout. sheight acts as the line's midpoint: centred text starts
                // at sheight minus part of its width, and right-aligned text starts at sheight*2
                // minus its width. fw scales the heading, and bu is the separator. Any size other
                // than 58, 70, 76 or 80 keeps fw 2, the 48-dash rule and sheight equal to psize
                // itself.
                uint fw = 2;
                int pagesize= int.Parse(printer["psize"].ToString());
                int sheight=pagesize;
                string bu = "------------------------------------------------";
                if (pagesize == 58)
                {
                    BeiYangOPOS.POS_SetLineSpacing(30);
                    fw = 1;
                    sheight = 190;
                    bu = "-------------------------------";
                }
                else if (pagesize == 70)
                {
                    fw = 2;
                    sheight = 250;
                    bu = "-----------------------------------------";
                }
                else if (pagesize == 76)
                {
                    fw = 2;
                    sheight = 270;
                    bu = "---------------------------------------------";
                }
                else if (pagesize == 80)
                {
                    fw = 2;
                    sheight = 286;
                }
                
                

                BeiYangOPOS.POS_SetLineSpacing(30);
                // The shop name starts at (sheight - width*6) - 12*fw; e.g. psize 58 with a
                // getStringLength value of 8 gives (190 - 48) - 12 = 130.
                int strheight = getStringLength(shopname);
                BeiYangOPOS.POS_S_TextOut(shopname, (uint)(sheight-strheight*6)-12*fw, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                string tablename = ((JValue)o1["tablename"]).ToString();
                bool ischinese = HasChinese(tablename);
                string serial = ((JValue)o1["serialno"]).ToString();
                // serialno is padded to at least three digits and left-aligned in four columns: 7
                // becomes "007 " and 1234 stays "1234". A non-numeric value keeps its raw text and
                // only logs the message.
                try
                {
                    int serialnum = System.Convert.ToInt32(serial);
                    serial = String.Format("{0,-4:D3}", serialnum);
                }
                catch (Exception e)
                {
                    Console.WriteLine("结款小票的打印:" + e.Message);
                }
                // When HasChinese is true the serial is simply appended. Otherwise the 号桌 suffix
                // is inserted, e.g. "12" with serial 7 becomes "12号桌 007 ".
                if (ischinese)
                {

                    tablename = tablename + " " + serial;
                }
                else
                {
                    tablename = tablename + "号桌 " + serial;
                }


                int strwid = getStringLength(tablename);
                BeiYangOPOS.POS_FeedLine();
                // The table line is drawn at width fw and height 2, so its offset subtracts
                // strwid*12 rather than the shop name's strwid*6.
                BeiYangOPOS.POS_S_TextOut(tablename, (uint)(sheight-strwid*12)-12*fw, fw, 2, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("订单编号", (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // Labels start at 0 and values are right-aligned at sheight*2 - width*12; for
                // psize 80 and a width of 10 the order number starts at 572 - 120 = 452.
                strwid = getStringLength(((JValue)o1["orderno"]).ToString());
                BeiYangOPOS.POS_S_TextOut(((JValue)o1["orderno"]).ToString(), (uint)(sheight*2-strwid *12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("点餐时间", (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                strwid = getStringLength(((JValue)o1["addtime"]).ToString());
                BeiYangOPOS.POS_S_TextOut(((JValue)o1["addtime"]).ToString(), (uint)(sheight * 2 - strwid * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("用餐时间", (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                strwid = getStringLength(((JValue)o1["sctime"]).ToString());
                BeiYangOPOS.POS_S_TextOut(((JValue)o1["sctime"]).ToString(), (uint)(sheight * 2 - strwid * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

               
          
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut(bu, (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The payment line and its extra separator appear only when payway exists and is
                // non-empty. The JObject indexer returns null for a missing key, and the cast
                // passes that null through.
                if (((JValue)o1["payway"]) != null && !"".Equals(((JValue)o1["payway"]).ToString()))
                {

                    string paytype = ((JValue)o1["payway"]).ToString();
                    BeiYangOPOS.POS_FeedLine();
                    int strwid2 = getStringLength(paytype);
                    BeiYangOPOS.POS_S_TextOut(paytype + "买单\n", (uint)(sheight - strwid2*12)-12*fw, fw, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_S_TextOut(bu, (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("项目", (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The quantity header sits 24 units left of the item quantities at
                // (sheight-120)*2; for psize 80 that is 308 against 332.
                BeiYangOPOS.POS_S_TextOut("数量", (uint)((sheight-120) * 2-24), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_S_TextOut("金额", (uint)((sheight - getpos(1, "金额")*12)*2-24), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut(bu, (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();

                JArray beans = (JArray)pcontent["items"];
                // fontsize sets the item text scale and the name limit hanzinum. 0 or any unlisted
                // value keeps width 2, height fw and a limit of 6. 1 gives 1x1 and 12, 2 gives
                // width 2, height 1 and 10, and 3 gives 2x2 and 6.
                int fontsize = int.Parse(printer["fontsize"].ToString());
                uint wi = 2;
                uint he=fw;
                int hanzinum=6;
                if (fontsize == 0)
                {

                }
                else if (fontsize == 1)
                {
                    wi = 1;
                    he = 1;
                    hanzinum = 12;
                }
                else if (fontsize == 2)
                {
                    wi = 2;
                    he = 1;
                    hanzinum = 10;
                }
                else if (fontsize == 3)
                {
                    wi = 2;
                    he = 2;
                }
              
                if (beans.Count > 0)
                {
                    for (int i = 0, len = beans.Count; i < len; i++)
                    {
                         string cnum = ((JValue)beans[i]["num"]).ToString();
                        //菜品单价
                        string cprice = ((JValue)beans[i]["price"]).ToString();
                            // A positive weight replaces num as the quantity, so weight "0.5"
                            // prints 0.5. A zero or negative weight keeps num, and a non-numeric
                            // weight throws.
                            if(beans[i]["weight"]!=null)
                            {
                            

                            string weight = ((JValue)beans[i]["weight"]).ToString();
                            float tempweight = float.Parse(weight);
                            if (tempweight > 0)
                            {
                                cnum = tempweight + "";
                            }

                            }

                        string cname = ((JValue)beans[i]["name"]).ToString();
                        //备注
                        string czuofa = ((JValue)beans[i]["zuofa"]).ToString();
                        //菜品折扣价
                        string adisprice = "0";
                        // agioprice defaults to "0" when the key is absent, so a row without it
                        // can still match only a price of "0".
                        if (beans[i]["agioprice"] != null)
                            adisprice=((JValue)beans[i]["agioprice"]).ToString();

                            // A row whose isexception is missing or "1" gets the (退) tag.
                            // Otherwise a zero price gives (赠), and a discount price textually
                            // equal to the unit price gives (折).
                            if (beans[i]["isexception"]!=null && !((JValue)beans[i]["isexception"]).ToString().Equals("1"))
                            {
                                float fprice = float.Parse(cprice);
                                if (fprice == 0)
                                {
                                    cname = "(赠)" + cname;
                                }
                                else
                                {
                                    if (adisprice.Equals(cprice))
                                    {
                                        cname = "(折)" + cname;
                                    }
                                }
                               
                            }
                            else
                            {
                                cname = "(退)" + cname;
                            }
                       

                            // Rows with istaocan "0" are skipped entirely, after their tags are
                            // worked out, so nothing is printed for them.
                            if (beans[i]["istaocan"] != null)
                            {
                                string istaocant = ((JValue)beans[i]["istaocan"]).ToString();
                                if (istaocant.Equals("0"))
                                {
                                    continue;
                                }

                            }
                            if (beans[i]["guigename"] != null && !((JValue)beans[i]["guigename"]).ToString().Equals(""))
                            {
                                cname = cname + "(" + ((JValue)beans[i]["guigename"]).ToString() + ")";

                            }
                            string cname1 = "";
                            // weinum counts each Han character, as GetHanNumFromString reports
                            // them, as one unit and every two other characters as one unit,
                            // rounded up; e.g. 5 Han plus 3 Latin gives 5 + 2 = 7. Above hanzinum
                            // the name is split after hanzinum characters, not units, and the rest
                            // prints on its own line after the row.
                            int namehanzinum = GetHanNumFromString(cname);
                            int yinwennum = (int)(Math.Ceiling((cname.Length - namehanzinum) / 2.0));
                            int weinum = namehanzinum + yinwennum;

                            if (weinum > hanzinum)
                            {
                                cname1 = cname.Substring(hanzinum, cname.Length - hanzinum);
                                cname = cname.Substring(0, hanzinum);
                            }
                            // The unit text is appended straight onto the quantity, e.g. 2 and "份"
                            // become "2份".
                            if (beans[i]["unit"] != null && !"".Equals(((JValue)beans[i]["unit"]).ToString()))
                            {
                                cnum = cnum + beans[i]["unit"];
                            }
                            BeiYangOPOS.POS_S_TextOut(cname, (uint)0, wi, he, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_S_TextOut(cnum, (uint)((sheight-120) * 2), wi, he, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            // The price is shown with two decimals and right-padded to six
                            // characters, so "8.5" becomes "  8.50". With wi 2 and a width of 6 at
                            // psize 80 it starts at 572 - 144 = 428. Both isexception branches
                            // below produce the same output.
                            string cprice2 = float.Parse(cprice).ToString("F2");

                            if (beans[i]["isexception"] != null && !((JValue)beans[i]["isexception"]).ToString().Equals("1"))
                            {
                                cprice2 = String.Format("{0,6}" , cprice2);
                                int len3 = getStringLength(cprice2);
                                BeiYangOPOS.POS_S_TextOut(cprice2, (uint)(sheight * 2 - len3 * 12 * wi), wi, he, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            }
                            else
                            {
                                cprice2 = String.Format("{0,6}", cprice2);
                                int len3 = getStringLength(cprice2);
                                BeiYangOPOS.POS_S_TextOut(cprice2, (uint)(sheight * 2 - len3 * 12 * wi), wi, he, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            }


                            BeiYangOPOS.POS_FeedLine();
                            // The continuation of a split name and any zuofa note, indented in
                            // angle brackets, each take their own line under the row.
                            if (!cname1.Equals(""))
                            {
                                BeiYangOPOS.POS_S_TextOut(cname1, (uint)0, wi, he, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                BeiYangOPOS.POS_FeedLine();
                            }
                            if (czuofa!=null && !czuofa.Equals(""))
                            {
                                BeiYangOPOS.POS_S_TextOut("    <" + czuofa + ">", (uint)(0), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                BeiYangOPOS.POS_FeedLine();
                            }
                       

                    }
                }
                BeiYangOPOS.POS_S_TextOut(bu, (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("总金额", (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The total is right-aligned with the 元 suffix included in its measured width.
                int strwid3 = getStringLength(((JValue)o1["amount"]).ToString()+"元");
                BeiYangOPOS.POS_S_TextOut(((JValue)o1["amount"]).ToString()+"元", (uint)(sheight*2 - strwid3*12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                BeiYangOPOS.POS_FeedLine();
                // exceptionamount and youhui must be present and numeric. A missing or unparsable
                // value throws, which ends the page before the cut, and huadanPrint catches it and
                // queues the job.
                float examount = float.Parse(((JValue)o1["exceptionamount"]).ToString());
                if (examount > 0)
                {
                    BeiYangOPOS.POS_S_TextOut("异常金额", (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    // This value uses a different offset, (sheight - getpos*12)*2 + 12, from the
                    // other right-aligned totals.
                    BeiYangOPOS.POS_S_TextOut(((JValue)o1["exceptionamount"]).ToString()+"元", (uint)((sheight - getpos(1, ((JValue)o1["exceptionamount"]).ToString()+"元") * 12)*2+12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);


                    BeiYangOPOS.POS_FeedLine();
                }

                float youhui = float.Parse(((JValue)o1["youhui"]).ToString());
                if (youhui > 0)
                {

                    BeiYangOPOS.POS_S_TextOut("优惠", (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_S_TextOut(((JValue)o1["youhui"]).ToString()+"元", (uint)((sheight - getpos(1, ((JValue)o1["youhui"]).ToString()+"元") * 12)*2+12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();

                }
                // The net-received line appears only when there is an exception amount or a
                // discount; it is the amount minus both, rounded to two places, e.g. 100 - 10 -
                // 5.5 gives 84.5元.
                if ( (youhui + examount) > 0)
                {
                    BeiYangOPOS.POS_S_TextOut(bu, (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                    BeiYangOPOS.POS_FeedLine();
                    BeiYangOPOS.POS_S_TextOut("实收", (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    float amount = float.Parse(((JValue)o1["amount"]).ToString());
                    string shishou = Math.Round(amount - examount-youhui, 2) + "元";
                    BeiYangOPOS.POS_S_TextOut(shishou, (uint)((sheight - getpos(1, shishou) * 12)*2), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();


                }

                BeiYangOPOS.POS_S_TextOut(bu, (uint)0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                // A JToken that is null concatenates as empty text, so the 3-character prefix
                // alone has length 3, and the remark prints only when remark or customremark adds
                // something.
                string remark = "备注:" + o1["remark"] + o1["customremark"];
                if (remark.Length > 3)
                BeiYangOPOS.POS_S_TextOut(remark, (uint)(0), fw, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                if (pcontent.Keys.Contains("comm"))
                {
                    BeiYangOPOS.POS_FeedLine();
                    // The comm value is cast to string, so a non-string value throws
                    // InvalidCastException and the job is queued by the caller.
                    string comm = "\n" + (string)pcontent["comm"];

                    BeiYangOPOS.POS_S_TextOut(comm, (uint)(0), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                }
                BeiYangOPOS.POS_S_TextOut("\n\n", (uint)(0), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // After two blank lines and a two-second wait, getNetStatus is checked. If it
                // returns false, the thrown exception skips the cut, and the network branch of
                // huadanPrint queues the job.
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
