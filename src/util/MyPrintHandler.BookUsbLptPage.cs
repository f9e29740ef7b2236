/*
 * Formats one order ticket from the shared pcontent dictionary in three ways: as text lines
 * written with OnWriteData to a FileStream over a USB device handle, as text sent to a parallel
 * port through LPTControls, and as GDI+ drawing in a PrintPage handler. All three read pcontent
 * and shopname, and each does nothing when pcontent is null, so pcontent must be filled before any
 * of them runs. They share one layout: store name, order type label, order number and times, an
 * item table, a total, an optional remark and a contact block chosen by the order's type.
 * yingyePrint is a separate entry point. Under thisLock it looks up the printer's settings row,
 * then routes by printer name to a network, serial, USB, parallel or Windows spooler path; those
 * paths call the yingye* page methods and print handlers, not the book* methods here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Milalin;
using MilaLin.dao;
using Newtonsoft.Json.Linq;
using System.Drawing.Printing;
using System.Drawing;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Threading;

namespace MilaLin.util
{
    internal partial class MyPrintHandler
    {
        /// <summary>
        /// Builds the ticket as text lines on a USB printer stream. Each call to OnWriteData passes
        /// text, three style flags and a trailing number: 2 for the store name and order type, 1
        /// for every other line.
        /// </summary>
        private void bookUsbPrintPage(string printname, Dictionary<string, object> printer)
        {
            // A null pcontent prints nothing and never opens the device.
            if (pcontent != null)
            {
                // settles and pcontent are two names for the same dictionary, so a read through
                // either gives the same value.
                Dictionary<string, object> settles = pcontent;
                uint typeRead = 2;
                // A missing psize key throws KeyNotFoundException, and a non-numeric value makes
                // int.Parse throw, both before the device is opened.
                int papersize = int.Parse(printer["psize"].ToString());
                int htiao = papersize;
                // The separator width follows the paper size: 32 dashes for 58, 41 for 70 and 40
                // for 76. Size 80, and any size not listed, keeps these 48 dashes.
                string xline = "------------------------------------------------";//48
                if (papersize == 58)
                {
                    typeRead = 1;
                    htiao = 190;
                    xline = "--------------------------------";//32
                }
                else if (papersize == 70)
                {
                    typeRead = 2;
                    htiao = 250;
                    xline = "-----------------------------------------";//41
                }
                else if (papersize == 76)
                {
                    typeRead = 2;
                    htiao = 260;
                    xline = "----------------------------------------";//40
                }
                else if (papersize == 80) { typeRead = 2; htiao = 260; }

                // The nested using blocks dispose the stream first and then the device handle,
                // also when an exception ends the ticket partway through.
                using (SafeFileHandle safeHandleValue = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
                {
                    using (FileStream stream = new FileStream(safeHandleValue, FileAccess.ReadWrite))
                    {
                        //打印门店名称
                        OnWriteData(stream, shopname, false, false, false, 2);
                        // type, otype and noticetype are read with ToString(), so a missing key or
                        // a null value throws here, before the order type label is built.
                        string stype = settles["type"].ToString();
                        string stype1 = "";
                        string otype = settles["otype"].ToString();
                        string noticetype = settles["noticetype"].ToString();
                        // The label is built in three steps: the platform suffix first, then the
                        // reservation or takeaway prefix in front of it, then the refund mark at
                        // the end. For example, otype "eleme", type "0" and noticetype "14" give
                        // 预定订单（饿了么）（退）.
                        if (otype != null && "meituan".Equals(otype))
                        {
                            stype1 += "（美团）";
                        }
                        else if (otype != null && "eleme".Equals(otype))
                        {
                            stype1 += "（饿了么）";
                        }
                        // Only type "0" gets the reservation prefix. Every other value, including
                        // "1" and an empty string, is labelled a takeaway order.
                        if (stype != null && "0".Equals(stype))
                        {
                            stype1 = "预定订单" + stype1;
                        }
                        else
                        {
                            stype1 = "外卖订单" + stype1;
                        }
                        // noticetype "14" is the only value that adds the refund mark.
                        if (noticetype != null && "14".Equals(noticetype))
                        {
                            stype1 += "（退）";
                        }

                        // The order type line below passes true in the first two flag positions.
                        // Those are the positions the item rows use for bold and double size, so
                        // the label prints bold and enlarged.
                        bool hasCn = HasChinese(stype1);
                        //打印订单类型
                        OnWriteData(stream, (stype1 == null ? "" : stype1), true, true, false, 2);
                        string orderno = settles["orderno"].ToString();
                        // Order numbers longer than 14 characters get 7 spaces after the label
                        // instead of 10, which keeps a longer number closer to the same right
                        // edge.
                        if (orderno.Length > 14)
                        {
                            OnWriteData(stream, "订单编号       " + settles["orderno"].ToString(), false, false, false, 1);
                        }
                        else
                        {
                            OnWriteData(stream, "订单编号          " + settles["orderno"].ToString(), false, false, false, 1);
                        }

                        OnWriteData(stream, "点餐时间     " + settles["addtime"].ToString(), false, false, false, 1);
                        // A meal time shorter than 3 characters gets 20 spaces after its label,
                        // and a longer one gets 19.
                        if (settles["jctime"].ToString().Length < 3)
                            OnWriteData(stream, "用餐时间                    " + settles["jctime"].ToString(), false, false, false, 1);
                        else
                            OnWriteData(stream, "用餐时间                   " + settles["jctime"].ToString(), false, false, false, 1);
                        OnWriteData(stream, xline, false, false, false, 1);
                        // The column titles line up with the item rows below: the name column is
                        // 18 wide, followed by a quantity field and a price field.
                        OnWriteData(stream, "项目              数量      金额", false, false, false, 1);
                        OnWriteData(stream, xline, false, false, false, 1);

                        // items must hold a JArray. Any other object makes the cast throw, and a
                        // missing key throws KeyNotFoundException.
                        JArray json = (JArray)pcontent["items"];
                        //当商品列表不为空时
                        if (json.Count > 0)
                        {
                            // fontsize is read only when there is at least one item. A value of 3
                            // makes the rows bold and double size, and 2 makes them double size
                            // only. A value of 1, 0 or any other number leaves plain rows. The
                            // name column stays 18 in every case.
                            int fontsize = int.Parse(printer["fontsize"].ToString());
                            //默认字符行数
                            int defaultlen = 18;
                            bool bold = false;//加粗
                            bool isTwoTimes = false;//变大
                            bool showFlag = false;//是否下划线
                            if (fontsize != 0)
                            {
                                if (fontsize == 3)
                                {
                                    isTwoTimes = true;
                                    bold = true;
                                    defaultlen = 18;
                                }
                                else if (fontsize == 2)
                                {
                                    isTwoTimes = true;
                                }
                                else if (fontsize == 1)
                                {
                                }
                            }

                            // Each row is built as: the name padded to width 18, the quantity in 5
                            // characters, three spaces, the price right-aligned in 6 characters,
                            // and then any cut-off remainder of the name.
                            for (int i = 0; i < json.Count; i++)
                            {
                                string num = json[i]["num"].ToString();
                                string ytprice = json[i]["price"].ToString();//原价格
                                //判断菜品中是否手工录入重量
                                //自助餐需要打印重量的重量
                                if (json[i]["weight"] != null)
                                {
                                    // A positive weight replaces the count with the weight as
                                    // float prints it, so "0.50" becomes "0.5". Zero or a negative
                                    // weight keeps num. A weight that is not a number makes
                                    // float.Parse throw.
                                    string weight = json[i]["weight"].ToString();
                                    float fweight = float.Parse(weight);
                                    if (fweight > 0)
                                    {
                                        num = fweight + "";
                                    }
                                }

                                string productname = json[i]["name"].ToString();
                                string two = "";
                                string changeline = "";
                                //计算字符总数
                                int snum = getStringLength(productname);
                                // A name wider than defaultlen, as measured by getStringLength, is
                                // cut at defaultlen / 2 = 9 characters. The remainder (changeline) is
                                // printed on the same line after the price, not on its own line.
                                // For example, a 12-character name keeps 9 characters in the
                                // column and 3 after the price.
                                if (snum > defaultlen)
                                {
                                    // The cut position is counted in characters, while the test
                                    // before it uses getStringLength. The part kept is always the
                                    // first 9 characters, whatever width getStringLength gives it.
                                    int idx = defaultlen / 2;
                                    changeline = productname.Substring(idx, productname.Length - idx);
                                    productname = productname.Substring(0, idx);
                                }
                                //用空格补齐
                                int blanklen = defaultlen - getStringLength(productname);
                                // Padding is the difference between 18 and the name's width.
                                // Formatting "" with {0,-n} yields n spaces, so a width of 14 gets
                                // 4 spaces. A name whose width is already 18 or more gets no
                                // padding.
                                if (blanklen > 0)
                                {
                                    string strblank = string.Format("{0,-" + blanklen + "}", "");
                                    productname += strblank;
                                }
                                // A non-empty unit is appended directly to the quantity text, so
                                // "2" and "kg" become "2kg".
                                if (json[i]["unit"] != null && !"".Equals(json[i]["unit"].ToString()))
                                {
                                    num += json[i]["unit"];
                                }

                                int numlength = getStringLength(num);
                                // A quantity of width 5 or less is left-padded to 5, so "2kg" gets
                                // 2 leading spaces. A wider one is cut to its first 5 characters,
                                // which can drop the end of the unit.
                                if (numlength <= 5)
                                {
                                    string blest = string.Format("{0,-" + (5 - numlength) + "}", "");
                                    num = blest + num;
                                }
                                else
                                {
                                    num = num.Substring(0, Math.Min(5, num.Length));
                                }

                                //以两位小数打印
                                string numtemp = float.Parse(ytprice).ToString("F2");
                                // The price is parsed with float.Parse under the current culture,
                                // formatted with two decimals and right-aligned in 6. For example,
                                // "12.5" becomes "12.50" and then " 12.50". A longer price, such
                                // as "1234.50", is not cut.
                                numtemp = string.Format("{0,6}", numtemp);
                                // In this USB version the last row and the other rows are written
                                // the same way. The parallel-port version adds a blank line
                                // between rows.
                                if (i == json.Count - 1)
                                    OnWriteData(stream, productname + num + "   " + numtemp + changeline, bold, isTwoTimes, showFlag, 1);
                                else
                                    OnWriteData(stream, productname + num + "   " + numtemp + changeline, bold, isTwoTimes, showFlag, 1);
                            }
                        }

                        // The separator is printed even when there are no items, so an empty order
                        // shows two separators with nothing between them.
                        OnWriteData(stream, xline, false, false, false, 1);
                        //总金额
                        string zamount = string.Format("{0,7}", settles["amount"].ToString() + "元");
                        // The total uses amount plus 元, right-aligned in 7. For example, "88"
                        // gives "88元", which is 3 characters, so 4 leading spaces are added.
                        OnWriteData(stream, "总金额                  " + zamount, false, false, false, 1);

                        OnWriteData(stream, xline, false, false, false, 1);

                        // Concatenating a null remark gives just the 3-character prefix, so Length
                        // > 3 prints the remark line only when there is remark text. A missing
                        // comm key still throws.
                        string comm = "备注:" + settles["comm"];
                        if (comm.Length > 3)
                            OnWriteData(stream, comm, true, true, false, 1);
                        // Only type "1" prints the address, followed by contact name with sex and
                        // then phone. Every other type prints contact name with sex, phone and the
                        // number of diners. So a type that is labelled takeaway but is not "1"
                        // gets the diner count and no address.
                        if ("1".Equals(settles["type"].ToString()))
                        {
                            string address = settles["address"] + "";
                            OnWriteData(stream, address, true, true, false, 1);
                            string linkman = settles["linkman"] + "  " + settles["sex"];
                            OnWriteData(stream, linkman, true, true, false, 1);
                            string linktel = settles["linktel"] + "";
                            OnWriteData(stream, linktel, true, true, false, 1);
                        }
                        else
                        {
                            string linkman = settles["linkman"] + "  " + settles["sex"];
                            OnWriteData(stream, linkman, true, true, false, 1);
                            string linktel = settles["linktel"] + "";
                            OnWriteData(stream, linktel, true, true, false, 1);
                            string usepeoples = "用餐人数:" + settles["usepeoples"] + "人";
                            OnWriteData(stream, usepeoples, true, true, false, 1);
                        }

                        // After the cut command the stream is kept open for one more second and
                        // then closed. The using blocks then dispose it again along with the
                        // device handle.
                        cutPage(stream);
                        Thread.Sleep(1000);
                        stream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Parallel-port version of the same ticket. Line breaks are written explicitly, and the
        /// port is closed in finally, also when an exception ends the ticket.
        /// </summary>
        private void bookLptPrintPage(string printname, Dictionary<string, object> printer)
        {
            // A null pcontent skips opening the parallel port entirely.
            if (pcontent != null)
            {
                // Open is called before the try, so if Open throws, the Close in finally is never
                // reached.
                LPTControls controls = new LPTControls();
                controls.Open(printname);
                try
                {
                    Dictionary<string, object> settles = pcontent;
                    uint typeRead = 2;
                    int papersize = int.Parse(printer["psize"].ToString());
                    int htiao = papersize;
                    string xline = "------------------------------------------------";//48
                    // blank holds 16 spaces only for paper size 80. It is inserted between each
                    // header label and its value, and inside the column title row, so the fields
                    // sit further right on wide paper. All other sizes leave it empty.
                    string blank = "";
                    if (papersize == 58)
                    {
                        typeRead = 1;
                        htiao = 190;
                        xline = "--------------------------------";//32
                    }
                    else if (papersize == 70)
                    {
                        typeRead = 2;
                        htiao = 250;
                        xline = "-----------------------------------------";//41
                    }
                    else if (papersize == 76)
                    {
                        typeRead = 2;
                        htiao = 260;
                        xline = "----------------------------------------";//40
                    }
                    else if (papersize == 80)
                    {
                        blank = "                ";
                        typeRead = 2;
                        htiao = 260;
                    }

                    //打印门店名称
                    controls.OnWriteData(shopname + "\n\n", false, false, false, 2);
                    // The store name line above ends with two line breaks. In this method every
                    // line carries its own "\n", and the order type is indented by 6 spaces.
                    string stype = settles["type"].ToString();
                    string stype1 = "";
                    string otype = settles["otype"].ToString();
                    string noticetype = settles["noticetype"].ToString();
                    if (otype != null && "meituan".Equals(otype))
                    {
                        stype1 += "（美团）";
                    }
                    else if (otype != null && "eleme".Equals(otype))
                    {
                        stype1 += "（饿了么）";
                    }
                    if (stype != null && "0".Equals(stype))
                    {
                        stype1 = "预定订单" + stype1;
                    }
                    else
                    {
                        stype1 = "外卖订单" + stype1;
                    }

                    if (noticetype != null && "14".Equals(noticetype))
                    {
                        stype1 += "（退）";
                    }

                    //打印订单类型
                    controls.OnWriteData("      " + stype1 + "\n\n", true, true, false, 2);
                    string orderno = settles["orderno"].ToString();
                    // The padding rules for order number and meal time match the USB version, with
                    // blank added after each label.
                    if (orderno.Length > 14)
                    {
                        controls.OnWriteData("订单编号       " + blank + settles["orderno"].ToString() + "\n", false, false, false, 1);
                    }
                    else
                    {
                        controls.OnWriteData("订单编号          " + blank + settles["orderno"].ToString() + "\n", false, false, false, 1);
                    }

                    controls.OnWriteData("点餐时间     " + blank + settles["addtime"].ToString() + "\n", false, false, false, 1);
                    if (settles["jctime"].ToString().Length < 3)
                        controls.OnWriteData("用餐时间                    " + blank + settles["jctime"].ToString() + "\n", false, false, false, 1);
                    else
                        controls.OnWriteData("用餐时间                   " + blank + settles["jctime"].ToString() + "\n", false, false, false, 1);
                    controls.OnWriteData(xline + "\n", false, false, false, 1);
                    // blank widens the name part of the title row in the same way as the header
                    // lines. The item rows themselves still use a fixed name column of 18.
                    controls.OnWriteData("项目              " + blank + "数量      金额\n", false, false, false, 1);
                    controls.OnWriteData(xline + "\n", false, false, false, 1);

                    // The cast and the fontsize rules are the same as in the USB version. An empty
                    // item list skips the fontsize lookup.
                    JArray json = (JArray)pcontent["items"];
                    //当商品列表不为空时
                    if (json.Count > 0)
                    {
                        int fontsize = int.Parse(printer["fontsize"].ToString());
                        //默认字符行数
                        int defaultlen = 18;
                        bool bold = false;//加粗
                        bool isTwoTimes = false;//变大
                        bool showFlag = false;//是否下划线
                        if (fontsize != 0)
                        {
                            if (fontsize == 3)
                            {
                                isTwoTimes = true;
                                bold = true;
                                defaultlen = 18;
                            }
                            else if (fontsize == 2)
                            {
                                isTwoTimes = true;
                            }
                            else if (fontsize == 1)
                            {
                            }
                        }
                        for (int i = 0; i < json.Count; i++)
                        {
                            string num = json[i]["num"].ToString();
                            string ytprice = json[i]["price"].ToString();//原价格
                            //判断菜品中是否手工录入重量
                            //自助餐需要打印重量的重量
                            if (json[i]["weight"] != null)
                            {
                                // A positive weight replaces the count, exactly as in the USB
                                // version.
                                string weight = json[i]["weight"].ToString();
                                float fweight = float.Parse(weight);
                                if (fweight > 0)
                                {
                                    num = fweight + "";
                                }
                            }

                            string productname = json[i]["name"].ToString();
                            string two = "";
                            string changeline = "";
                            //计算字符总数
                            int snum = getStringLength(productname);
                            // Names are cut and padded exactly as in the USB version: a name wider
                            // than 18 keeps 9 characters, and the rest goes after the price.
                            if (snum > defaultlen)
                            {
                                int idx = defaultlen / 2;
                                changeline = productname.Substring(idx, productname.Length - idx);
                                productname = productname.Substring(0, idx);
                            }
                            //用空格补齐
                            int blanklen = defaultlen - getStringLength(productname);
                            if (blanklen > 0)
                            {
                                string strblank = string.Format("{0,-" + blanklen + "}", "");
                                productname += strblank;
                            }
                            if (json[i]["unit"] != null && !"".Equals(json[i]["unit"].ToString()))
                            {
                                num += json[i]["unit"];
                            }

                            // The quantity field is padded or cut to 5 characters, as in the USB
                            // version.
                            int numlength = getStringLength(num);
                            if (numlength <= 5)
                            {
                                string blest = string.Format("{0,-" + (5 - numlength) + "}", "");
                                num = blest + num;
                            }
                            else
                            {
                                num = num.Substring(0, Math.Min(5, num.Length));
                            }

                            //以两位小数打印
                            string numtemp = float.Parse(ytprice).ToString("F2");
                            // The price is written with two decimals and right-aligned in 6
                            // characters.
                            numtemp = string.Format("{0,6}", numtemp);
                            // The last row ends with one line break and the other rows end with
                            // two. This leaves a blank line between items but not before the
                            // closing separator.
                            if (i == json.Count - 1)
                            {//最后一行
                                controls.OnWriteData(productname + num + "   " + numtemp + changeline + "\n", bold, isTwoTimes, showFlag, 1);
                            }
                            else
                            {
                                controls.OnWriteData(productname + num + "   " + numtemp + changeline + "\n\n", bold, isTwoTimes, showFlag, 1);
                            }
                        }
                    }

                    controls.OnWriteData(xline + "\n", false, false, false, 1);
                    //总金额
                    string zamount = string.Format("{0,7}", settles["amount"].ToString() + "元");
                    // The total is amount plus 元, right-aligned in 7, with one line break after
                    // it.
                    controls.OnWriteData("总金额                  " + zamount + "\n", false, false, false, 1);

                    controls.OnWriteData(xline + "\n", false, false, false, 1);

                    // The remark is printed only when it has text after the 3-character prefix,
                    // and it is followed by a blank line.
                    string comm = "备注:" + settles["comm"];
                    if (comm.Length > 3)
                        controls.OnWriteData(comm + "\n\n", true, true, false, 1);
                    // For type "1" each contact string ends with its own line breaks. In the other
                    // branch the three strings carry no "\n", so they are sent one after another
                    // with nothing between them.
                    if ("1".Equals(settles["type"].ToString()))
                    {
                        string address = settles["address"] + "\n";
                        controls.OnWriteData(address, true, true, false, 1);
                        string linkman = settles["linkman"] + "  " + settles["sex"] + "\n";
                        controls.OnWriteData(linkman, true, true, false, 1);
                        string linktel = settles["linktel"] + "\n\n";
                        controls.OnWriteData(linktel, true, true, false, 1);
                    }
                    else
                    {
                        string linkman = settles["linkman"] + "  " + settles["sex"];
                        controls.OnWriteData(linkman, true, true, false, 1);
                        string linktel = settles["linktel"] + "";
                        controls.OnWriteData(linktel, true, true, false, 1);
                        string usepeoples = "用餐人数:" + settles["usepeoples"] + "人";
                        controls.OnWriteData(usepeoples, true, true, false, 1);
                    }

                    // The cut command is followed by a one-second pause while the port is still
                    // open. The finally block then closes the port.
                    controls.CutPaper();
                    Thread.Sleep(1000);
                }
                finally
                {
                    controls.Close();
                }
            }
        }

        /// <summary>
        /// A PrintPage handler that draws the ticket with GDI+. The header sits at fixed y
        /// positions (0, 35, 70, 85 and lines at 105 and 130), and item rows start at 135 and move
        /// down by a computed height for each row.
        /// </summary>
        private void printDocument1_bookPrintPage(object sender, PrintPageEventArgs e)
        {
            if (pcontent != null)
            {
                // The settings row is looked up by the printer name currently set on
                // printDocument1. When no row is found, the page ends with nothing drawn.
                String printername = printDocument1.PrinterSettings.PrinterName;
                PrintDao pdao = new PrintDao();
                Dictionary<string, object> printer = pdao.getPrint(printername);

                if (printer == null || printer.Count == 0)
                {
                    return;
                }

                // These are the item font and the base row height for fontsize 2 and any value not
                // listed: 12-point bold and 20 units per line.
                Font textFont = new Font(new FontFamily("宋体"), 12, FontStyle.Bold);//设置样式
                double lineHeight = 20;
              
                if (printer != null)
                {
                    // fontsize 3 switches to a 15-point font with 25 units per line, and 1
                    // switches to 9-point with 15 units per line. Each switch disposes the
                    // previous font before replacing it.
                    int fontsize = int.Parse(printer["fontsize"].ToString());
                    if (fontsize != 0)
                    {
                        if (fontsize == 3)
                        {
                            textFont.Dispose();
                            textFont = new Font(new FontFamily("宋体"), 15, FontStyle.Bold);
                            lineHeight = 25;
                        }
                        else if (fontsize == 2)
                        {
                            lineHeight = 20;
                        }
                        else if (fontsize == 1)
                        {
                            textFont.Dispose();
                            textFont = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                            lineHeight = 15;
                        }
                    }
                }


                // The header, contact and remark text come from pcontent, while the item rows use
                // textFont and lineHeight chosen above.
                Dictionary<string, object> settles = pcontent;

                // The page is cleared to white before drawing starts.
                e.Graphics.Clear(Color.White);//清除画布
                Graphics cg = form.CreateGraphics();
                // font (9-point) is used for the header labels and the total. orderfont (16-point)
                // is used for the order type, the remark and the contact block.
                Font font = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                Font orderfont = new Font(new FontFamily("宋体"), 16, FontStyle.Bold);
                //打在纸张的宽度上
                int websize = e.PageBounds.Width;
                // The dashed pen draws the separator lines.
                Pen p1 = new Pen(Color.Black);
                p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                //设置居中
                StringFormat stringFormat = new StringFormat();
                // This centered format is used only for the store name and order type. Both are
                // placed in rectangles as wide as the page.
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Alignment = StringAlignment.Center;

                //打印门店名称
                RectangleF strNamerectangle = new RectangleF(0, 0, websize, e.Graphics.MeasureString(shopname, font).Height);
                e.Graphics.DrawString(shopname, font, Brushes.Black, strNamerectangle, stringFormat);

                //打印订单类型
                string stype = settles["type"].ToString();
                // The order type label follows the same three steps as the text versions: platform
                // suffix, then reservation or takeaway prefix, then refund mark.
                string stype1 = "";
                string otype = settles["otype"].ToString();
                string noticetype = settles["noticetype"].ToString();
                if (otype != null && "meituan".Equals(otype))
                {
                    stype1 += "（美团）";
                }
                else if (otype != null && "eleme".Equals(otype))
                {
                    stype1 += "（饿了么）";
                }
                if (stype != null && "0".Equals(stype))
                {
                    stype1 = "预定订单" + stype1;
                }
                else
                {
                    stype1 = "外卖订单" + stype1;
                }
                if (noticetype != null && "14".Equals(noticetype))
                {
                    stype1 += "（退）";
                }

                RectangleF strTyperectangle = new RectangleF(0, 35, websize, e.Graphics.MeasureString(stype1, orderfont).Height);
                e.Graphics.DrawString(stype1, orderfont, Brushes.Black, strTyperectangle, stringFormat);

                //订单编号
                e.Graphics.DrawString("订单编号", font, Brushes.Black, 0, 70);
                // Each value is right-aligned by placing it at the page width minus its measured
                // width, so it ends at the right edge of the page.
                e.Graphics.DrawString(settles["orderno"].ToString(), font, Brushes.Black, websize - e.Graphics.MeasureString(settles["orderno"].ToString(), font).Width, 70);

                //打印点餐时间
                e.Graphics.DrawString("点餐时间", font, Brushes.Black, 0, 85);
                e.Graphics.DrawString(settles["addtime"].ToString(), font, Brushes.Black, websize - e.Graphics.MeasureString(settles["addtime"].ToString(), font).Width, 85);

                e.Graphics.DrawLine(p1, 0, 105, websize, 105);

                //打印三个属性项名称
                e.Graphics.DrawString("项目", font, Brushes.Black, 0, 110);
                // The quantity column spans from websize - 89 to websize - 40 (49 units wide), and
                // the amount column takes the last 40 units. For example, with websize 280 and a
                // title 20 units wide, the quantity title starts at 191 + (49 - 20) / 2 = 205.5.
                e.Graphics.DrawString("数量", font, Brushes.Black, websize - 89 + (49 - e.Graphics.MeasureString("数量", font).Width) / 2, 110);
                e.Graphics.DrawString("金额", font, Brushes.Black, websize - 40 + (40 - e.Graphics.MeasureString("金额", font).Width) / 2, 110);

                e.Graphics.DrawLine(p1, 0, 130, websize, 130);

                //打印商品
                int m = 135;
                // items must hold a JArray, as in the text versions.
                JArray json = (JArray)pcontent["items"];
                //当商品列表不为空时
                if (json.Count > 0)
                {
                    //动态打印商品信息
                    for (int i = 0; i < json.Count; i++)
                    {
                        // A positive weight replaces the count, and a non-empty unit is appended,
                        // as in the text versions.
                        string num = json[i]["num"].ToString();
                        string ytprice = json[i]["price"].ToString();//原价格
                        //判断菜品中是否手工录入重量
                        //自助餐需要打印重量的重量
                        if (json[i]["weight"] != null)
                        {
                            string weight = json[i]["weight"].ToString();
                            float fweight = float.Parse(weight);
                            if (fweight > 0)
                            {
                                num = fweight + "";
                            }
                        }

                        string productname = json[i]["name"].ToString();
                        if (json[i]["unit"] != null && !"".Equals(json[i]["unit"].ToString()))
                        {
                            num += json[i]["unit"];
                        }

                        // The row height is counted from the name's character count, not from its
                        // measured width.
                        double lineheight = lineHeight;
                        // Row height assumes 7 characters per line. For example, a 15-character
                        // name gives ceil(15/7) = 3 lines, or 60 units at 20 per line. The name
                        // rectangle is that tall, and at least 50, so the lines that m advances
                        // past are drawn.
                        if (productname.Length > 7)
                        {
                            //需要打印的行数
                            lineheight = lineheight * Math.Ceiling((double)productname.Length / 7);
                        }

                        StringFormat sf = new StringFormat();
                        sf.LineAlignment = StringAlignment.Near;
                        sf.FormatFlags = StringFormatFlags.LineLimit;
                        Point pnum = new Point(0, m);
                        // The name rectangle is websize - 89 wide, so wrapped name text stops
                        // before the quantity column. LineLimit keeps a partly fitting last line
                        // from being drawn.
                        Rectangle rtname = new Rectangle(pnum, new Size(websize - 89, Math.Max(50, (int)lineheight)));
                        e.Graphics.DrawString(productname, textFont, Brushes.Black, rtname, sf);
                        sf.Dispose();

                        // The quantity is centered in the 49-unit column. The price is
                        // right-aligned at the page edge and drawn as the raw string, without the
                        // two-decimal formatting the text versions use.
                        e.Graphics.DrawString(num, textFont, Brushes.Black, websize - 89 + (49 - e.Graphics.MeasureString(num, textFont).Width) / 2, m);
                        e.Graphics.DrawString(ytprice, textFont, Brushes.Black, websize - e.Graphics.MeasureString(ytprice, textFont).Width, m);

                        m = m + (int)lineheight;
                    }
                }

                m = m + 5;
                e.Graphics.DrawLine(p1, 0, m, websize, m);
                m = m + 5;
                //打印总金额
                e.Graphics.DrawString("总金额", font, Brushes.Black, 0, m);
                // This version prints realamount, while the text versions print amount.
                e.Graphics.DrawString(settles["realamount"].ToString(), font, Brushes.Black, websize - e.Graphics.MeasureString(settles["realamount"].ToString(), font).Width, m);

                //打印备注
                m += 20;
                e.Graphics.DrawLine(p1, 0, m, websize, m);
                m = m + 5;
                // The remark is drawn only when it has text after the 3-character prefix.
                string comm = "备注:" + settles["comm"];
                if (comm.Length > 3)
                {
                    //自动换行
                    comm = AutomaticLine(comm, 8, websize);

                    // The height allows 25 units for each 7 characters of the wrapped string,
                    // counting any characters that AutomaticLine added. For example, 20 characters
                    // give ceil(20 / 7) = 3, so 75 units.
                    double lineheight = 25;
                    if (comm.Length > 7)
                    {
                        //需要打印的行数
                        lineheight = lineheight * Math.Ceiling((double)comm.Length / 7);
                    }

                    // The remark rectangle is as wide as the page. Text that goes past its height
                    // is clipped, and m moves past it plus 5.
                    RectangleF rtcomm = new RectangleF(0, m, websize, (int)lineheight);
                    e.Graphics.DrawString(comm, orderfont, Brushes.Black, rtcomm, null);
                    m = m + (int)lineheight + 5;
                }

                // The contact block is drawn at m as one multi-line string in orderfont. Only type
                // "1" includes the address, and this version draws no diner count.
                if ("1".Equals(settles["type"].ToString()))
                {
                    //订单地址
                    string smsg = settles["address"] + "\n" + settles["linkman"] + "  " + settles["sex"] + "\n" + settles["linktel"] + "\n\n";
                    e.Graphics.DrawString(smsg, orderfont, Brushes.Black, 0, m);
                }
                else
                {
                    string smsg = settles["linkman"] + "  " + settles["sex"] + "\n" + settles["linktel"] + "\n\n";
                    e.Graphics.DrawString(smsg, orderfont, Brushes.Black, 0, m);
                }
                // The Graphics from the form and the fonts, pen and format created in this call
                // are released here, at the end of a page that completed normally.
                cg.Dispose();
                textFont.Dispose();
                font.Dispose();
                orderfont.Dispose();
                p1.Dispose();
                stringFormat.Dispose();
            }
        }

        /// <summary>
        /// Sends a ticket to the printer named by printname, routing on substrings checked in this
        /// order: "ip" (network), "COM" (serial), "USB\VID" (USB), "LPT" (parallel), then anything
        /// else goes to a Windows printer. The match is case-sensitive, and only a name starting
        /// with "ip" is treated as a network printer. thisLock allows only one print job at a time
        /// per instance, and any exception ends in a "打印失败" message rather than propagating.
        /// </summary>
        public void yingyePrint(string printname)
        {
            // Holding thisLock for the whole call makes a second call on the same instance wait
            // until the first one has finished sending and pausing.
            lock (thisLock)
            {
                try
                {
                    Console.WriteLine("档口小票的打印:" + printname);
                    // All four positions are computed before any routing. The checks below then
                    // use them in a fixed order, so a name that contains both "COM" and "LPT" goes
                    // to the serial path.
                    int ipindx = printname.IndexOf("ip");
                    int comindx = printname.IndexOf("COM");
                    int usbindx = printname.IndexOf("USB\\VID");
                    int lptindx = printname.IndexOf("LPT");
                    PrintDao pdao = new PrintDao();
                    // A missing settings row returns quietly, with no message shown on the form.
                    Dictionary<string, object> printer = pdao.getPrint(printname);

                    if (printer == null || printer.Count == 0)
                    {
                        return;
                    }
                    // The network path is taken only when "ip" is at position 0. A name such as
                    // "ipX" opens port "X", and that shortened name is also what later messages
                    // and yingyePrintPage receive.
                    if (ipindx == 0)
                    {//IP打印机
                        PosPrintService.BeiYangOPOS beiYangOPOS = new PosPrintService.BeiYangOPOS();
                        try
                        {
                            //IP
                            printname = printname.Substring(ipindx + 2);
                            bool bOk = beiYangOPOS.OpenNetPort(printname);
                            if (!bOk)
                            {
                                Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");

                                // Opening is tried once more, after a one-second wait.
                                Thread.Sleep(1000);
                                bOk = beiYangOPOS.OpenNetPort(printname);
                                if (!bOk)
                                {
                                    Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    return;
                                }
                            }

                            // The return code of the status query is not checked here. Only the
                            // bits in status decide whether printing goes ahead.
                            byte status = 0;
                            // Status bits: 16 error, 2 offline, 4 cover open, 32 cutter fault, 64
                            // paper near end, 128 paper out. Any of them, including paper near
                            // end, cancels the job. The message is shown on the form, and the
                            // port is still closed in finally.
                            int code = PosPrintService.BeiYangOPOS.POS_NETQueryStatus(printname, out status);
                            // Each status bit that is set adds its own line, so several faults are
                            // reported together in one message.
                            StringBuilder stringBuilder = new StringBuilder();
                            if ((status & 16) == 16)
                            {  //打印机出错
                                stringBuilder.AppendLine("打印机出错！");
                            }
                            if ((status & 2) == 2)
                            {   //打印机脱机
                                stringBuilder.AppendLine("打印机脱机！");
                            }
                            if ((status & 4) == 4)
                            {   //上盖打开
                                stringBuilder.AppendLine("上盖打开！");
                            }
                            if ((status & 32) == 32)
                            {   //切刀出错
                                stringBuilder.AppendLine("切刀出错！");
                            }
                            if ((status & 64) == 64)
                            {   //纸将尽
                                stringBuilder.AppendLine("纸将尽！");
                            }
                            if ((status & 128) == 128)
                            {   //缺纸
                                stringBuilder.AppendLine("缺纸！");
                            }
                            if (stringBuilder.Length > 0)
                            {
                                Console.WriteLine("Error: {0}", string.Format("{0}的打印机处于非正常状态：{1}。请检测打印机配置。", printname, stringBuilder.ToString()));
                                form.showmsg(string.Format("{0}的打印机处于非正常状态：{1}。请检测打印机配置。", printname, stringBuilder.ToString()));
                                return;
                            }
                            // The page is printed only after the port has opened and every status
                            // bit checked above is clear.
                            yingyePrintPage(printname, printer);
                        }
                        catch
                        {
                            // A failure inside the network path is shown on the form here. The
                            // finally block still closes the port, and it also runs after the
                            // early returns above.
                            form.showmsg(printname + "：打印失败");
                        }
                        finally
                        {
                            beiYangOPOS.ClosePrinterPort();
                        }
                    }
                    else if (comindx >= 0)
                    {
                        // The serial path matches "COM" anywhere in the name, and the full name is
                        // used as the port name.
                        PosPrintService.ComBeiYangOPOS comBeiYangOPOS = new PosPrintService.ComBeiYangOPOS();
                        try
                        {
                            System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort();
                            // The baud rate comes from pbites. A missing or non-numeric value
                            // throws, and that ends in the failure message. Data bits are set to
                            // 8, and every other serial setting keeps its SerialPort default.
                            int baudRate = int.Parse(printer["pbites"].ToString());
                            serialPort.BaudRate = baudRate;
                            serialPort.PortName = printname;
                            serialPort.DataBits = 8;

                            bool bOk = comBeiYangOPOS.OpenComPort(ref serialPort);
                            if (!bOk)
                            {
                                string messages = string.Format("初始化{0}的打印机参数失败。请检测打印机配置", printname);
                                Console.WriteLine(messages);
                                form.showmsg(messages);
                                return;
                            }
                            // yingyeComPrintPage receives only the printer name and settings row,
                            // not the serialPort opened above.
                            yingyeComPrintPage(printname, printer);
                        }
                        catch
                        {
                            form.showmsg(printname + "：打印失败");
                        }
                        finally
                        {
                            // The serial port is closed even when opening failed or printing
                            // threw.
                            comBeiYangOPOS.ClosePrinterPort();
                        }
                    }
                    else if (usbindx >= 0)
                    {
                        // The USB and parallel-port paths have no catch of their own. Their
                        // exceptions reach the outer catch and become the failure message.
                        yingyeUsbPrintPage(printname, printer);
                    }
                    else if (lptindx >= 0)
                    {
                        yingyeLptPrintPage(printname, printer);
                    }
                    else
                    {
                        Console.WriteLine("划单小票的打印:" + printname);
                        // A new PrintDocument replaces the field each time.
                        // printDocument1_bookPrintPage reads its printer name from this field, so
                        // it sees whichever document was created last.
                        printDocument1 = new PrintDocument();
                        // StandardPrintController prints without showing the printing progress
                        // dialog.
                        PrintController controller = new StandardPrintController();
                        printDocument1.PrintController = controller;
                        // A null, empty or "default" name leaves the system's default printer
                        // selected.
                        if (printname != null && !"".Equals(printname) && !"default".Equals(printname))
                        {
                            //设置打印机名称
                            printDocument1.PrinterSettings.PrinterName = printname;
                        }

                        printDocument1.DocumentName = "test";
                        // The two handlers run in the order they are subscribed:
                        // printDocument1_PageUnit first, then printDocument1_yingyePrintPage on
                        // the same page.
                        printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                        printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_yingyePrintPage);
                        // After Print, the one-second pause still runs while thisLock is held, so
                        // the next job waits for it too.
                        printDocument1.Print();
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                catch
                {
                    // Any exception not caught earlier, including one from the settings lookup or
                    // the USB and parallel paths, is turned into the failure message instead of
                    // leaving the method.
                    form.showmsg(printname + "：打印失败");
                }
            }
        }
    }
}
