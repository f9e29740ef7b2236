/*
 * Turns the order held in the shared pcontent field into a printed receipt, either as text or as
 * drawn graphics. huadanLptPrintPage writes the order as space-aligned text lines through an
 * LPTControls port opened on the given printer name. printDocument1_huadanPrintPage draws a
 * reduced form of the same order with GDI+ as a PrintPage handler, and finds its printer through
 * printDocument1. jiedanPrint runs under thisLock and picks a transport from the printer name:
 * network, serial, USB, parallel or the Windows spooler. It skips printing when the stored printer
 * settings say so, and on failure it stamps pcontent and puts it back on MainForm.printqueue for
 * another try. Both page methods expect pcontent to hold a "main" object and an "items" array.
 */
using Milalin;
using MilaLin.dao;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /**
         * 
         * Lpt针式打印机
         */
        private void huadanLptPrintPage(string printname, Dictionary<String, Object> printer)
        {
            // Nothing is printed and no port is opened when pcontent is null.
            if (pcontent != null)
            {
                // The port stays open for every write below and is closed only after the paper
                // cut.
                LPTControls ser = new LPTControls();
                ser.Open(printname);
                //单号
                JObject mainjson = (JObject)pcontent["main"];
                uint fsize = 2;//4*24
                // psize comes from the printer's settings and selects the dash rule leftt and the
                // extra gap jianx used in the two-column lines. Sizes other than 58, 70, 76 and 80
                // keep the default rule and no gap.
                int psize = int.Parse(printer["psize"].ToString());
                int width = psize;
                string leftt = "------------------------------------------------";
                string jianx = "";
                if (psize == 58)
                {
                    fsize = 1;
                    width = 190;
                    leftt = "--------------------------------";
                }
                else if (psize == 70)
                {
                    fsize = 2;
                    width = 250;
                    leftt = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    fsize = 2;
                    width = 260;
                    leftt = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    // Only psize 80 fills jianx, which pushes every value column, and the quantity
                    // column of item rows, further right. This case keeps the default rule.
                    jianx = "                ";
                    fsize = 2;
                    width = 260;
                }

                //打印店名
                ser.OnWriteData(shopname + "\n\n", false, false, false, 2);
                //打印桌号
                String tablename = mainjson["tablename"].ToString();
                // HasChinese decides the table label: a name containing Chinese text is printed as
                // is, otherwise "号桌" is appended. For example, "12" with serial 7 becomes "12号桌
                // 007 ".
                Boolean haschin = HasChinese(tablename);
                String serialno = mainjson["serialno"].ToString();
                //再清洗一遍数据
                try
                {
                    // D3 pads to three digits and the -4 alignment left-justifies the result in
                    // four columns, so 7 gives "007 " and 1234 gives "1234". A serial that doesn't
                    // convert to int throws here and is printed as received, because the catch
                    // only logs.
                    int serialnum = Convert.ToInt32(serialno);
                    serialno = String.Format("{0,-4:D3}", serialnum);
                }
                catch (Exception exmain)
                {
                    Console.WriteLine("结款小票的打印:" + exmain.Message);
                }
                if (haschin)
                {
                    tablename = tablename + " " + serialno;
                }
                else
                {
                    tablename = tablename + "号桌 " + serialno;
                }
                ser.OnWriteData(tablename + "\n\n", true, true, false, 2);
                //俩个换行
                // 打印出小票表体的信息
                string orderno = mainjson["orderno"].ToString();
                // The padding before the order number depends on its length so that the values end
                // near the same column: numbers longer than 14 characters get fewer leading
                // spaces.
                if (orderno.Length > 14)
                {
                    ser.OnWriteData("订单编号       " + jianx + mainjson["orderno"] + "\n", false, false, false, 1);
                }
                else
                {
                    ser.OnWriteData("订单编号          " + jianx + mainjson["orderno"] + "\n", false, false, false, 1);
                }
                ser.OnWriteData("点餐时间             " + jianx + mainjson["addtime"] + "\n", false, false, false, 1);
                // A dining time shorter than 3 characters gets more leading spaces than a longer
                // one, for the same alignment reason.
                if (mainjson["sctime"].ToString().Length < 3)
                    ser.OnWriteData("用餐时间                    " + jianx + mainjson["sctime"] + "\n", false, false, false, 1);
                else
                    ser.OnWriteData("用餐时间                " + jianx + mainjson["sctime"] + "\n", false, false, false, 1);

                // The payment line, with a rule above it, appears only when payway exists and
                // isn't empty; "买单" is appended to its text.
                if (mainjson["payway"] != null && !"".Equals(mainjson["payway"].ToString()))
                {
                    String pw = mainjson["payway"].ToString();
                    ser.OnWriteData(leftt + "\n", false, false, false, 1);
                    ser.OnWriteData(pw + "买单\n", false, false, false, 2);
                }
                ser.OnWriteData(leftt + "\n", false, false, false, 1);
                // Item rows below follow these columns: the name is padded to 18 units, the
                // quantity to 5, then five spaces and a price right-aligned in 6 characters.
                ser.OnWriteData("项目              " + jianx + "数量      金额\n", false, false, false, 1);
                ser.OnWriteData(leftt + "\n", false, false, false, 1);

                JArray items = (JArray)pcontent["items"];
                if (items.Count > 0)
                {
                    // The printer's fontsize setting maps to the first two flags passed with every
                    // item row. A value of 3 sets both, 2 sets only isfontsize_big, and 1 sets
                    // only isfontsize_double; 0 or any other value leaves both off. The third flag
                    // always stays false, and fsizenum is 18 in every case.
                    int fontsize = int.Parse(printer["fontsize"].ToString());
                    int fsizenum = 18;
                    Boolean isfontsize_double = false;
                    Boolean isfontsize_big = false;
                    Boolean isfontsize_sysitle = false;
                    if (fontsize != 0)
                    {
                        if (fontsize == 3)
                        {
                            isfontsize_big = true;
                            isfontsize_double = true;
                            fsizenum = 18;
                        }
                        else if (fontsize == 2)
                        {
                            isfontsize_big = true;
                        }
                        else if (fontsize == 1)
                        {
                            isfontsize_double = true;
                        }
                    }

                    for (int i1 = 0; i1 < items.Count; i1++)
                    {
                        // A positive weight replaces the count, so a weighed item with weight
                        // "0.5" shows 0.5 instead of num. float.Parse throws on weight text that
                        // isn't a number.
                        string num = items[i1]["num"].ToString();
                        string iprice = items[i1]["price"].ToString();
                        if (items[i1]["weight"] != null)
                        {
                            string weight = items[i1]["weight"].ToString();
                            float wei = float.Parse(weight);
                            if (wei > 0)
                            {
                                num = wei + "";
                            }
                        }
                        
                        string itemname = items[i1]["name"].ToString();
                        string zuofa = items[i1]["zuofa"].ToString();
                        // agio defaults to "0" when agioprice is absent. Because the discount
                        // check compares text, an item is tagged only when the agioprice text
                        // equals the price text exactly, so "10" and "10.00" don't match.
                        string agio = "0";
                        if (items[i1]["agioprice"] != null)
                            agio = items[i1]["agioprice"].ToString();
                        String kuohaomain = "";
                        // Tagging works as follows. When isexception is present and not "1", a
                        // zero price marks the item "(赠)"; otherwise a matching agio marks it
                        // "(折)". When isexception is "1" or missing, the item is marked "(退)". The
                        // tag is added before the name is measured, so it counts toward the
                        // 18-unit column.
                        if (items[i1]["isexception"] != null && !items[i1]["isexception"].ToString().Equals("1"))
                        {
                            float ipriceo = float.Parse(iprice);
                            if (ipriceo == 0)
                            {
                                itemname = "(赠)" + itemname;
                                kuohaomain = " ";
                            }
                            else
                            {
                                if (agio.Equals(iprice))
                                {
                                    itemname = "(折)" + itemname;
                                    kuohaomain = " ";
                                }
                            }
                        }
                        else
                        {
                            itemname = "(退)" + itemname;
                            kuohaomain = " ";
                        }
                        // Items with istaocan "0" are dropped after tagging. The last-row check
                        // below still compares against the array's last index, so if the final
                        // array item is dropped, the last printed row ends with a blank line.
                        if (items[i1]["istaocan"] != null)
                        {
                            string istaocan = items[i1]["istaocan"].ToString();
                            if (istaocan.Equals("0"))
                            {
                                continue;
                            }
                        }
                        if (items[i1]["guigename"] != null && !items[i1]["guigename"].ToString().Equals(""))
                        {
                            itemname += "(" + items[i1]["guigename"].ToString() + ")";
                        }
                        String jianx2 = "";
                        //取出字符串的长度
                        int itemlength = getStringLength(itemname);
                        if (itemlength > fsizenum)
                        {
                            int kj = fsizenum / 2;
                            //截取法
                            jianx2 = itemname.Substring(kj, itemname.Length - kj);
                            itemname = itemname.Substring(0, kj);
                        }
                        //填充字符
                        int zifult = fsizenum - getStringLength(itemname);
                        if (zifult > 0)
                        {
                            string zi = String.Format("{0,-" + zifult + "}", "");
                            itemname += zi;
                        }
                        if (items[i1]["unit"] != null && !"".Equals(items[i1]["unit"].ToString()))
                        {
                            num += items[i1]["unit"];
                        }
                        // The quantity, with its unit, is padded to 5 units or cut to at most its
                        // first 5 characters, so the price column stays aligned.
                        int lenum = getStringLength(num);
                        if (lenum <= 5)
                        {
                            string nu = String.Format("{0,-" + (5 - lenum) + "}", "");
                            num += nu;
                        }
                        else
                        {
                            num = num.Substring(0, Math.Min(5, num.Length));
                        }
                        // The price gets two decimals and is then right-aligned in six characters,
                        // so "12.5" becomes " 12.50"; a longer price simply widens the row. Both
                        // isexception branches print the same row format.
                        string ipricef = float.Parse(iprice).ToString("F2");
                        if (items[i1]["isexception"] != null && !items[i1]["isexception"].ToString().Equals("1"))
                        {
                            ipricef = String.Format("{0,6}", ipricef);
                            // Rows are separated by a blank line; only the array's last item ends
                            // with a single newline.
                            if (i1 == items.Count - 1)
                                ser.OnWriteData(itemname + jianx + num + "     " + ipricef + jianx2 + "\n", isfontsize_double, isfontsize_big, isfontsize_sysitle, 1);
                            else
                                ser.OnWriteData(itemname + jianx + num + "     " + ipricef + jianx2 + "\n\n", isfontsize_double, isfontsize_big, isfontsize_sysitle, 1);
                        }
                        else
                        {
                            ipricef = String.Format("{0,6}", ipricef);
                            if (i1 == items.Count - 1)
                                ser.OnWriteData(itemname + jianx + num + "     " + ipricef + jianx2 + "\n", isfontsize_double, isfontsize_big, isfontsize_sysitle, 1);
                            else
                                ser.OnWriteData(itemname + jianx + num + "     " + ipricef + jianx2 + "\n\n", isfontsize_double, isfontsize_big, isfontsize_sysitle, 1);
                        }
                        // A non-empty cooking note goes on its own indented line, in angle
                        // brackets, after the item row.
                        if (zuofa != null && !"".Equals(zuofa))
                        {
                            ser.OnWriteData("    <" + zuofa + ">\n\n", false, false, false, 1);
                        }
                    }
                }
                ser.OnWriteData(leftt + "\n", false, false, false, 1);
                // The amount text plus "元" is right-aligned in 7 characters, so "58" becomes "
                // 58元".
                string jine = String.Format("{0,7}", mainjson["amount"].ToString() + "元");
                ser.OnWriteData("总金额                  " + jianx + jine + "\n", false, false, false, 1);
                // exceptionamount and youhui must both parse as floats; each gets its own line
                // only when it is positive.
                float examount = float.Parse(mainjson["exceptionamount"].ToString());
                if (examount > 0)
                {
                    string exjine = mainjson["exceptionamount"].ToString();
                    exjine = String.Format("{0,7}", exjine + "元");
                    ser.OnWriteData("\n-异常金额               " + jianx + exjine + "\n", false, false, false, 1);
                }
                float youhui = float.Parse(mainjson["youhui"].ToString());
                if (youhui > 0)
                {
                    string yhjine = String.Format("{0,7}", youhui + "元");
                    ser.OnWriteData("\n优惠                    " + jianx + yhjine + "\n", false, false, false, 1);
                }
                // The net line appears only when at least one deduction is positive. It is amount
                // minus exceptionamount minus youhui, rounded to two places to drop float noise.
                // For example, amount 100, exceptionamount 10 and youhui 5.5 give "84.5元", padded
                // to "  84.5元".
                if ((youhui + examount) > 0)
                {
                    ser.OnWriteData(leftt + "\n", false, false, false, 1);
                    float total = float.Parse(mainjson["amount"].ToString());
                    string exjine = Math.Round((double)(total - examount - youhui), 2) + "元";
                    exjine = String.Format("{0,7}", exjine);
                    ser.OnWriteData("实收                    " + jianx + exjine + "\n", false, false, false, 1);
                }
                ser.OnWriteData(leftt + "\n", false, false, false, 1);
                // "备注:" is three characters long, so a length above 3 means remark or customremark
                // added text; a missing field adds nothing to the concatenation.
                string rem = "备注:" + mainjson["remark"] + mainjson["customremark"];
                if (rem.Length > 3)
                    ser.OnWriteData(rem + "\n\n", true, true, false, 1);
                // comm, when the key exists, is printed as trailing free text before the cut.
                if (pcontent.Keys.Contains("comm"))
                {
                    String comm2 = (string)pcontent["comm"] + "\n\n";
                    ser.OnWriteData(comm2, false, false, false, 1);
                }
                // After the cut, the thread waits one second before the port is closed.
                ser.CutPaper();
                System.Threading.Thread.Sleep(1000);
                ser.Close();
            }
        }

        /// <summary>
        /// This PrintPage handler draws the order in page units rather than text columns. It takes
        /// the printer name from printDocument1 and the printer's settings from PrintDao.getPrint.
        /// Unlike the text version it draws no gift or return tags, no deduction or net lines, and
        /// it applies only the discount tag.
        /// </summary>
        private void printDocument1_huadanPrintPage(object sender, PrintPageEventArgs e)
        {
            if (pcontent != null)
            {
                string printname = this.printDocument1.PrinterSettings.PrinterName;//打印机名字
                PrintDao dao1 = new PrintDao();
                Dictionary<String, Object> printer = dao1.getPrint(printname);
                // Without stored settings for this printer, the handler returns before drawing, so
                // the page stays blank.
                if (printer == null || printer.Count == 0)
                {
                    return;
                }
                // Item rows use myFont and row height hei, both set by the fontsize setting. A
                // value of 3 gives 15 pt with 25-unit rows, and 1 gives 9 pt with 15-unit rows. A
                // value of 2, 0 or anything else keeps 12 pt with 20-unit rows. A replaced font is
                // disposed before its successor is created.
                Font myFont = new Font(new FontFamily("宋体"), 12, FontStyle.Bold);
                double hei = 20;
                if (printer != null)
                {
                    int fontsize = int.Parse(printer["fontsize"].ToString());
                    if (fontsize != 0)
                    {
                        if (fontsize == 3)
                        {
                            myFont.Dispose();
                            myFont = new Font(new FontFamily("宋体"), 15, FontStyle.Bold);
                            hei = 25;
                        }
                        else if (fontsize == 2)
                        {
                            hei = 20;
                        }
                        else if (fontsize == 1)
                        {
                            myFont.Dispose();
                            myFont = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                            hei = 15;
                        }
                    }
                }
                //单号
                JObject mainjson = (JObject)pcontent["main"];
                //将纸张背景设为白色
                e.Graphics.Clear(Color.White);
                //页面设计
                Graphics g = this.form.CreateGraphics();
                // stringFont2 is used for labels and headers; stringFont3 is used for the table
                // name and the remark.
                Font stringFont2 = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                Font stringFont3 = new Font(new FontFamily("宋体"), 16, FontStyle.Bold);
                // Every x position is derived from the page width: labels sit at 0, and values are
                // right-aligned at pagew minus their measured width.
                int pagew = e.PageBounds.Width;
                Pen pen = new Pen(Color.Black);
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                //打印店名
                StringFormat sf1 = new StringFormat();
                sf1.LineAlignment = StringAlignment.Center;
                sf1.Alignment = StringAlignment.Center;
                RectangleF rect2 = new RectangleF(0, 0, pagew, e.Graphics.MeasureString(shopname, stringFont2).Height);
                e.Graphics.DrawString(shopname, stringFont2, Brushes.Black, rect2, sf1);
                //打印桌号
                String tablename = mainjson["tablename"].ToString();
                Boolean haschin = HasChinese(tablename);
                // The serial number and table label are built the same way as in the text version,
                // then centered at y 35.
                String serialno = mainjson["serialno"].ToString();
                //再清洗一遍数据
                try
                {
                    int serialnum = Convert.ToInt32(serialno);
                    serialno = String.Format("{0,-4:D3}", serialnum);
                }
                catch (Exception exmain)
                {
                    Console.WriteLine("结款小票的打印:" + exmain.Message);
                }
                if (haschin)
                {
                    tablename = tablename + " " + serialno;
                }
                else
                {
                    tablename = tablename + "号桌 " + serialno;
                }
                RectangleF rect3 = new RectangleF(0, 35, pagew, e.Graphics.MeasureString(tablename, stringFont3).Height);
                e.Graphics.DrawString(tablename, stringFont3, Brushes.Black, rect3, sf1);
                //打印出小票表体的信息
                e.Graphics.DrawString("订单编号", stringFont2, Brushes.Black, 0, 70);
                e.Graphics.DrawString(mainjson["orderno"].ToString(), stringFont2, Brushes.Black, pagew - e.Graphics.MeasureString(mainjson["orderno"].ToString(), stringFont2).Width, 70);
                e.Graphics.DrawString("点餐时间", stringFont2, Brushes.Black, 0, 85);
                e.Graphics.DrawString(mainjson["addtime"].ToString(), stringFont2, Brushes.Black, pagew - e.Graphics.MeasureString(mainjson["addtime"].ToString(), stringFont2).Width, 85);

                // heightLine is the running y cursor. Each section adds fixed steps, 5 before text
                // and 20 after a line of text, and the dashed rules span the full width at the
                // cursor.
                int heightLine = 105;

                e.Graphics.DrawLine(pen, 0, heightLine, pagew, heightLine);
                if (mainjson["payway"] != null && !"".Equals(mainjson["payway"].ToString()))
                {
                    heightLine = heightLine + 5;
                    String pw = mainjson["payway"].ToString();
                    sf1.LineAlignment = StringAlignment.Center;
                    sf1.Alignment = StringAlignment.Center;
                    pw = pw + "买单";
                    RectangleF payw = new RectangleF(0, heightLine, pagew, e.Graphics.MeasureString(pw, stringFont2).Height);
                    e.Graphics.DrawString(pw, stringFont2, Brushes.Black, payw, sf1);

                    heightLine = heightLine + 20;
                    e.Graphics.DrawLine(pen, 0, heightLine, pagew, heightLine);
                }
                heightLine = heightLine + 5;
                e.Graphics.DrawString("项目", stringFont2, Brushes.Black, 0, heightLine);
                // The quantity is centered in the 49-unit band from pagew-89 to pagew-40, and the
                // amount in the last 40 units. For example, pagew 280 puts the quantity band at
                // 191–240 and leaves a name box 191 wide.
                e.Graphics.DrawString("数量", stringFont2, Brushes.Black, pagew-89+(49-e.Graphics.MeasureString("数量", stringFont2).Width)/2f, heightLine);
                e.Graphics.DrawString("金额", stringFont2, Brushes.Black, pagew - 40 + (40 - e.Graphics.MeasureString("金额", stringFont2).Width)/2f, heightLine);

                heightLine = heightLine + 20;
                e.Graphics.DrawLine(pen, 0, heightLine, pagew, heightLine);

                heightLine = heightLine + 5;

                JArray items = (JArray)pcontent["items"];
                if (items.Count > 0)
                {
                    for (int i1 = 0; i1 < items.Count; i1++)
                    {
                        string num = items[i1]["num"].ToString();
                        string iprice = items[i1]["price"].ToString();
                        if (items[i1]["weight"] != null)
                        {
                            string weight = items[i1]["weight"].ToString();
                            float wei = float.Parse(weight);
                            if (wei > 0)
                            {
                                num = wei + "";
                            }
                        }
                        
                        string itemname = items[i1]["name"].ToString();
                        string zuofa = items[i1]["zuofa"].ToString();
                        string agio = "0";
                        if (items[i1]["agioprice"] != null)
                            agio = items[i1]["agioprice"].ToString();
                        // Only the discount tag is applied here, using the same text comparison as
                        // the text version.
                        if (agio.Equals(iprice))
                        {
                            itemname = "(折)" + itemname;
                        }
                        if (items[i1]["istaocan"] != null)
                        {
                            string istaocan = items[i1]["istaocan"].ToString();
                            if (istaocan.Equals("0"))
                            {
                                continue;
                            }
                        }
                        if (items[i1]["guigename"] != null && !items[i1]["guigename"].ToString().Equals(""))
                        {
                            itemname += "(" + items[i1]["guigename"].ToString() + ")";
                        }
                        if (items[i1]["unit"] != null && !"".Equals(items[i1]["unit"].ToString()))
                        {
                            num += items[i1]["unit"];
                        }


                        int hcharnum = GetHanNumFromString(itemname);
                        int jg = (int)Math.Ceiling((itemname.Length - hcharnum) / 2d);
                        // Row height grows with the name length. ss is the assumed number of units
                        // per line: 12, or 16 when the page is wider than 200. The height is hen =
                        // hei × ceil(itemlength / ss); for example, hei 20, pagew 280 and a name
                        // measuring 20 give ceil(1.25) = 2, so hen is 40.
                        int itemlength = getStringLength(itemname);

                        double ss = 12;
                        if (pagew > 200)
                        {
                            ss = 16;
                        }
                        double hen = hei;
                        if (itemlength > ss)
                        {
                            hen = hei * Math.Ceiling((double)itemlength / ss);
                        }

                        StringFormat sf2 = new StringFormat();
                        sf2.LineAlignment = StringAlignment.Near;
                        sf2.FormatFlags = StringFormatFlags.LineLimit;
                        Point pName = new Point(0, heightLine);
                        // The name box is as high as the row, and at least 50 pixels; LineLimit
                        // draws only lines that fit completely.
                        Rectangle name = new Rectangle(pName, new Size(pagew - 89, Math.Max(50, (int)hen)));
                        e.Graphics.DrawString(itemname, myFont, Brushes.Black, name, sf2);
                        sf2.Dispose();
                        // The quantity uses the same centering as its header. The price is drawn
                        // as received, right-aligned at the page edge and not formatted to two
                        // decimals.
                        e.Graphics.DrawString(num, myFont, Brushes.Black, pagew-89+(49-e.Graphics.MeasureString(num, myFont).Width)/2f, heightLine);
                        e.Graphics.DrawString(iprice, myFont, Brushes.Black, pagew - e.Graphics.MeasureString(iprice, myFont).Width, heightLine);
                        // The cursor advances by hen, not by the 50-unit minimum height of the
                        // name box.
                        heightLine = heightLine + (int)hen;
                        if (zuofa != null && !"".Equals(zuofa))
                        {
                            zuofa = "    <" + zuofa + ">\n\n";
                            // The note is rewrapped by AutomaticLine and drawn in a box as tall as
                            // its measured text. The cursor moves only 20, however many lines the
                            // note takes.
                            zuofa = AutomaticLine(zuofa, 8, pagew);
                            RectangleF payw = new RectangleF(0, heightLine, pagew, e.Graphics.MeasureString(zuofa, stringFont2).Height);
                            e.Graphics.DrawString(zuofa, stringFont2, Brushes.Black, payw, null);
                            heightLine = heightLine + 20;
                        }
                    }
                }
                heightLine = heightLine + 5;
                e.Graphics.DrawLine(pen, 0, heightLine, pagew, heightLine);
                heightLine = heightLine + 5;
                e.Graphics.DrawString("总金额", stringFont2, Brushes.Black, 0, heightLine);
                e.Graphics.DrawString(mainjson["amount"].ToString(), stringFont2, Brushes.Black, pagew - e.Graphics.MeasureString(mainjson["amount"].ToString(), stringFont2).Width, heightLine);
                heightLine = heightLine + 20;
                e.Graphics.DrawLine(pen, 0, heightLine, pagew, heightLine);
                heightLine = heightLine + 5;
                String rem = "备注:" + mainjson["remark"] + mainjson["customremark"];
                // herem starts at 25 and grows by 25 for every 7 characters of the wrapped remark;
                // a 20-character remark gives ceil(20/7) = 3, so 75. The remark is drawn at the
                // cursor, but the cursor moves past it only when comm follows.
                double herem = 25;
                if (rem.Length > 3)
                {
                    rem = AutomaticLine(rem, 8, pagew);
                    if (rem.Length > 7)
                    {
                        herem = herem * Math.Ceiling(rem.Length / 7d);
                    }
                    RectangleF rem1 = new RectangleF(0f, (float)heightLine, (float)pagew, (float)((int)herem));
                    e.Graphics.DrawString(rem, stringFont3, Brushes.Black, rem1, null);
                }
                if (pcontent.Keys.Contains("comm"))
                {
                    String comm2 = (string)pcontent["comm"] + "\n\n";
                    // herem is still 25 when no remark was drawn, so comm starts at least 30 below
                    // the cursor.
                    heightLine = heightLine + (int)herem + 5;
                    comm2 = AutomaticLine(comm2, 8, pagew);
                    RectangleF remm = new RectangleF(0, heightLine, pagew, e.Graphics.MeasureString(comm2, stringFont2).Height);
                    e.Graphics.DrawString(comm2, stringFont2, Brushes.Black, remm, null);
                }
                // The GDI objects created in this handler are released here; sf2 is disposed per
                // row inside the loop.
                g.Dispose();
                myFont.Dispose();
                stringFont2.Dispose();
                stringFont3.Dispose();
                pen.Dispose();
                sf1.Dispose();
            }
        }
        /// <summary>
        /// Prints pcontent on the named printer, with the name deciding the transport. An "ip" at
        /// the start means network; otherwise "COM", "USB\VID" or "LPT" anywhere in the name,
        /// tested in that order, selects serial, USB or parallel. Any other name goes to the
        /// Windows spooler. Failures put the job back on the queue instead of throwing to the
        /// caller.
        /// </summary>
        public void jiedanPrint(string printname)
        {
            // thisLock serializes every job through this method, including its one-second waits. A
            // second caller blocks until the current job has printed or been requeued.
            lock (thisLock)
            {
                try
                {
                    Console.WriteLine("档口小票的打印:" + printname);
                    //网口打印机
                    int indexip = printname.IndexOf("ip");
                    //串口打印
                    int indexcom = printname.IndexOf("COM");
                    //USB打印机
                    int indexusb = printname.IndexOf("USB\\VID");

                    int indexlpt = printname.IndexOf("LPT");
                    PrintDao dao1 = new PrintDao();
                    Dictionary<String, Object> printer = dao1.getPrint(printname);
                    // Printers without stored settings are skipped silently, and nothing is
                    // requeued.
                    if (printer == null || printer.Count == 0)
                    {
                        return;
                    }
                    // Two settings can suppress the ticket. Content carrying a "zizhu" key is
                    // skipped when the printer's ismaidanprint is "1". Content carrying an
                    // "isprintjiedan" key is skipped when the printer's isprintjiedan is "1". Only
                    // the presence of each key is checked, not its value.
                    if (pcontent.Keys.Contains("zizhu"))
                    {
                        if (printer["ismaidanprint"].ToString().Equals("1"))
                        {
                            return;
                        }
                    }
                    if (pcontent.Keys.Contains("isprintjiedan") && printer["isprintjiedan"].ToString().Equals("1"))
                    {
                        return;
                    }
                    //网口打印机
                    if (indexip == 0)
                    {
                        PosPrintService.BeiYangOPOS ser = new PosPrintService.BeiYangOPOS();
                        try
                        {
                            // The two-character "ip" prefix is dropped, and the rest is passed to
                            // OpenNetPort and the status query. Requeued content gets the prefix
                            // back so that it routes to this branch again.
                            printname = printname.Substring(indexip + 2);
                            // Opening the port is tried twice. Only the second failure shows a
                            // message and requeues the content at priority 1 with ptype "3".
                            if (!ser.OpenNetPort(printname))
                            {
                                Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                if (!ser.OpenNetPort(printname))
                                {
                                    Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    // The retry fields are written onto pcontent itself before it
                                    // is placed in the queue item.
                                    pcontent["ptype"] = "3";
                                    pcontent["printname"] = "ip" + printname;
                                    pcontent["shopname"] = shopname;
                                    //进入队列 重新打印
                                    Pqitem pitem = new Pqitem();
                                    pitem.priority = 1;
                                    pitem.pcontent = pcontent;
                                    MainForm.printqueue.Enqueue(pitem);
                                    return;
                                }
                            }
                            Byte error = 0;
                            // error is a status bit mask. Any of bits 0x10, 0x02, 0x04, 0x20, 0x40
                            // or 0x80 requeues the job without printing; their messages read
                            // printer error, offline, cover open, cutter error, paper nearly out
                            // and out of paper. Even low paper therefore blocks the print. Bits
                            // 0x01 and 0x08 are not checked.
                            PosPrintService.BeiYangOPOS.POS_NETQueryStatus(printname, out error);
                            StringBuilder sb1 = new StringBuilder();
                            if ((error & 0x10) == 0x10)
                            {
                                sb1.AppendLine("打印机出错！");
                            }
                            if ((error & 0x2) == 0x2)
                            {
                                sb1.AppendLine("打印机脱机！");
                            }
                            if ((error & 0x4) == 0x4)
                            {
                                sb1.AppendLine("上盖打开！");
                            }
                            if ((error & 0x20) == 0x20)
                            {
                                sb1.AppendLine("切刀出错！");
                            }
                            if ((error & 0x40) == 0x40)
                            {
                                sb1.AppendLine("纸将尽！");
                            }
                            if ((error & 0x80) == 0x80)
                            {
                                sb1.AppendLine("缺纸！");
                            }
                            if (sb1.Length > 0)
                            {
                                Console.WriteLine("Error: " + String.Format("{0}的打印机处于非正常状态：{1}。请检测打印机配置。", printname, sb1.ToString()));
                                pcontent["ptype"] = "3";
                                pcontent["printname"] = "ip" + printname;
                                pcontent["shopname"] = shopname;
                                //进入队列 重新打印
                                Pqitem pitem1 = new Pqitem();
                                pitem1.priority = 1;
                                pitem1.pcontent = pcontent;
                                MainForm.printqueue.Enqueue(pitem1);
                                return;
                            }
                            // The page method runs only after a clean status. The finally below
                            // closes the port after it runs, after the early returns inside the
                            // try, and after any exception.
                            jiedanPrintPage(printname, printer);
                        }
                        catch (Exception ex1)
                        {
                            // Any exception while opening, querying or printing requeues the
                            // content under the re-prefixed name and shows a message.
                            pcontent["ptype"] = "3";
                            pcontent["printname"] = "ip" + printname;
                            pcontent["shopname"] = shopname;
                            //进入队列 重新打印
                            Pqitem pitem1 = new Pqitem();
                            pitem1.priority = 1;
                            pitem1.pcontent = pcontent;
                            MainForm.printqueue.Enqueue(pitem1);
                            //记录日志
                            Console.Write(ex1.ToString());
                            form.showmsg(printname + "结单票打印机异常：");
                        }
                        finally
                        {
                            //结束的状态码重置
                            ser.ClosePrinterPort();
                        }
                        return;
                    }
                    else if (indexcom >= 0)
                    {
                        PosPrintService.ComBeiYangOPOS com = new PosPrintService.ComBeiYangOPOS();
                        try
                        {
                            // The serial port takes its baud rate from the pbites setting and its
                            // port name from the printer name, with 8 data bits, and is passed to
                            // OpenComPort by ref. A non-numeric pbites throws into the catch
                            // below, which requeues the content.
                            SerialPort sp = new SerialPort();
                            int pbites = int.Parse(printer["pbites"].ToString());
                            sp.BaudRate = pbites;
                            sp.PortName = printname;
                            sp.DataBits = 8;
                            if (!com.OpenComPort(ref sp))
                            {
                                //提示初始化状态
                                String errormsg = string.Format("初始化{0}的打印机参数失败。请检测打印机配置", printname);
                                Console.WriteLine(errormsg);
                                form.showmsg(errormsg);
                                pcontent["ptype"] = "3";
                                // Serial retries keep the plain name, because the COM check
                                // matches anywhere in it.
                                pcontent["printname"] = printname;
                                pcontent["shopname"] = shopname;
                                //进入队列 重新打印
                                Pqitem pitem1 = new Pqitem();
                                pitem1.priority = 1;
                                pitem1.pcontent = pcontent;
                                MainForm.printqueue.Enqueue(pitem1);
                                return;
                            }
                            jiedanComPrintPage(printname, printer);
                        }
                        catch (Exception ex1)
                        {
                            pcontent["ptype"] = "3";
                            pcontent["printname"] = printname;
                            pcontent["shopname"] = shopname;
                            //进入队列 重新打印
                            Pqitem pitem1 = new Pqitem();
                            pitem1.priority = 1;
                            pitem1.pcontent = pcontent;
                            MainForm.printqueue.Enqueue(pitem1);
                            //记录日志
                            Console.Write(ex1.ToString());
                            form.showmsg(printname + "结单票打印机异常：");
                        }
                        finally
                        {
                            //结束的状态码重置
                            com.ClosePrinterPort();
                        }
                        return;
                    }
                    else if (indexusb >= 0)
                    {
                        // The USB and parallel calls have no local try, so their exceptions reach
                        // the outer catch, which requeues the content.
                        jiedanUsbPrintPage(printname, printer);
                        return;
                    }
                    else if (indexlpt >= 0)
                    {
                        jiedanLptPrintPage(printname, printer);
                        return;
                    }
                    Console.WriteLine("划单小票的打印:" + printname);
                    // The fallback builds a fresh PrintDocument for each call, so handlers never
                    // pile up across jobs. The system default printer stays selected when the name
                    // is null, empty or "default".
                    printDocument1 = new System.Drawing.Printing.PrintDocument();
                    PrintController pc = new StandardPrintController();
                    printDocument1.PrintController = pc;//隐藏打印时弹出的窗口 
                    //如果非默认打印机，则指定打印机
                    if ((printname != null) && (!"".Equals(printname)) && !"default".Equals(printname))
                    {
                        printDocument1.PrinterSettings.PrinterName = printname;
                    }

                    printDocument1.DocumentName = "test";
                    // Handlers run in the order they were added, so printDocument1_PageUnit runs
                    // before printDocument1_jiedanPrintPage on each page.
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                    printDocument1.PrintPage += new PrintPageEventHandler(this.printDocument1_jiedanPrintPage);
                    printDocument1.Print();
                    // The one-second wait happens while thisLock is still held.
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // Errors from the settings lookup, the suppression checks, the USB or parallel
                    // calls and the spooler path land here. The content is requeued under the name
                    // as received.
                    pcontent["ptype"] = "3";
                    pcontent["printname"] = printname;
                    pcontent["shopname"] = shopname;
                    //进入队列 重新打印
                    Pqitem pitem = new Pqitem();
                    pitem.priority = 1;
                    pitem.pcontent = pcontent;
                    MainForm.printqueue.Enqueue(pitem);
                    //记录日志
                    Console.Write(ex.ToString());
                    form.showmsg(printname + "结单票打印机异常：");
                }
            }
        }
    }
}
