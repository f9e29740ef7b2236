/*
 * Draws an order receipt through System.Drawing printing and sends print jobs to receipt printers
 * over network, serial, USB, parallel or Windows-driver paths. The page handler reads the shared
 * pcontent JSON and this printer's PrintDao configuration, then draws from top to bottom while a
 * running y offset (topheigh) moves down after each row. AutomaticLine and RealCutPos wrap note
 * text by a width count in which double-byte characters count as two. OnWriteData, WriteData and
 * cutPage build ESC/POS command strings and write them to a raw FileStream. bookPrint holds
 * thisLock, picks a transport from the printer name, and on failure puts pcontent back on
 * MainForm.printqueue so it can be tried again.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using Milalin;
using Newtonsoft.Json.Linq;
using System.IO.Ports;
using System.Text;
using PosPrintService;
using System.Threading;

using MilaLin.dao;
using log4net;
using Microsoft.VisualBasic;
using Microsoft.Win32.SafeHandles;
namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// PrintPage handler that draws the whole receipt on one page from pcontent["main"]. It
        /// draws nothing when pcontent is null, when the bound printer has no PrintDao entry, or
        /// when that entry's isprintjiedan is "1". Header rows use fixed y positions and the body
        /// uses topheigh. The main fields tablename, orderno, addtime, amount, weifuamount,
        /// yifuamount and amountexception are read with ToString, and the amount fields also with
        /// Double.Parse, so each must be present and the amounts numeric or the handler throws.
        /// </summary>
        private void printDocument1_jiedanPrintPage(Object sender,
                    System.Drawing.Printing.PrintPageEventArgs e)
        {
            if (pcontent != null)
            {
                // The configuration is looked up by the name of the printer this document is bound
                // to, so one order can print differently on each printer.
                var curprintname = printDocument1.PrinterSettings.PrinterName;
                PrintDao pdao = new PrintDao();
                var ptconfig = pdao.getPrint(curprintname);
                // A printer with no stored configuration prints nothing, not even a blank page
                // layout.
                if (ptconfig == null || ptconfig.Count == 0)
                {
                    return;
                }
                // These defaults, 12pt bold text with 20px item rows, stay in effect when fontsize
                // is 2 or any value other than 1 and 3.
                Font printFont = new Font(new FontFamily("宋体"), 12, FontStyle.Bold);
                double lineheigh = 20;
                // A stored isprintjiedan of "1" turns this receipt off for this printer.
                if (ptconfig["isprintjiedan"].ToString().Equals("1"))
                {
                    return;
                }
                if (ptconfig != null)
                {
                    // fontsize must parse as an integer. A value of 1 gives 9pt text with 15px
                    // rows and 3 gives 15pt text with 25px rows. The default font is disposed
                    // before it is replaced, so only the chosen item font stays alive.
                    var size = int.Parse(ptconfig["fontsize"].ToString());
                    switch (size)
                    {
                        case 1:
                            printFont.Dispose();
                            printFont = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                            lineheigh = 15;
                            break;
                        case 2:
                            lineheigh = 20;
                            break;
                        case 3:
                            printFont.Dispose();
                            printFont = new Font(new FontFamily("宋体"), 15, FontStyle.Bold);
                            lineheigh = 25;
                            break;
                        default:
                            break;

                    }

                }
                // main holds the order header fields, the item categories (vcats), the payments
                // (pays) and the refunds (reorders).
                JObject main = (JObject)pcontent["main"];
                // 清空
                e.Graphics.Clear(Color.White);
                // 获取控件所在的Graphics对象  
                Graphics g = form.CreateGraphics();

                //小字体
                Font InformationFont = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                //标题符体　
                Font TitleFont = new Font(new FontFamily("宋体"), 16, FontStyle.Bold);
                // 打印宽度

                int PrinterWidth = e.PageBounds.Width;
                //打印虚线
                Pen p = new Pen(Color.Black);
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                StringFormat stringFormat = new StringFormat();
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Alignment = StringAlignment.Center;
                // A non-empty main name overwrites the shopname field, which bookPrint also copies
                // into requeued jobs. When the name is missing or empty, whatever shopname already
                // held is printed.
                if (main["name"] != null && !"".Equals(main["name"].ToString()))
                {
                    this.shopname = main["name"].ToString();
                }
                // The shop name is centered across the full page width in a single line whose
                // height is measured from the text.
                RectangleF r = new RectangleF(0, 0, PrinterWidth,
                              e.Graphics.MeasureString(shopname, InformationFont).Height);

                //输出店铺名称
                e.Graphics.DrawString(shopname, InformationFont, Brushes.Black, r, stringFormat);



                String tablename = main["tablename"].ToString();
                // A table name without Chinese characters is treated as a number and gets the
                // table suffix, so "12" prints as "12号桌  ". A name that contains Chinese is
                // printed as given.
                bool isZH = HasChinese(tablename);
                if (isZH)
                {

                }
                else
                {
                    tablename = tablename + "号桌  ";
                }
                // The table title is centered at y 32 in the 16pt title font.
                RectangleF tableRect = new RectangleF(0, 30 + 2, PrinterWidth,
                            e.Graphics.MeasureString(tablename, TitleFont).Height);
                e.Graphics.DrawString(tablename, TitleFont, Brushes.Black, tableRect, stringFormat);
                // In each header row the label sits at the left edge and the value is
                // right-aligned by subtracting its measured width from the page width.
                e.Graphics.DrawString("订单编号", InformationFont, Brushes.Black, 0, 70);
                e.Graphics.DrawString(main["orderno"].ToString(), InformationFont, Brushes.Black,
                    PrinterWidth - e.Graphics.MeasureString(main["orderno"].ToString(),
                    InformationFont).Width,
                    70);
                e.Graphics.DrawString("点餐时间", InformationFont, Brushes.Black, 0, 85);
                e.Graphics.DrawString(main["addtime"].ToString(), InformationFont, Brushes.Black,
                     PrinterWidth - e.Graphics.MeasureString(main["addtime"].ToString(),
                     InformationFont).Width, 85);
                //打印分割虚线
                int topheigh = 105;
                // From here on, topheigh holds the next free y position. Each dashed separator is
                // followed by a 5px gap and each text row by a 20px step.
                e.Graphics.DrawLine(p, 0, topheigh, PrinterWidth, topheigh);
                topheigh += 5;
                string php_fee = main["amount"].ToString();
                string weifu = main["weifuamount"].ToString();
                // Double.Parse uses the current culture, so the decimal separator in these strings
                // must match it.
                double Ophpfee = Double.Parse(php_fee);
                string yifu = main["yifuamount"].ToString();
                double Oyifu = Double.Parse(yifu);
                string amount_exception = main["amountexception"].ToString();
                double Oamountexception = Double.Parse(amount_exception);
                double Oweifu = Double.Parse(weifu);
                // The payment status depends only on the unpaid amount: above zero prints unpaid,
                // while zero or below prints paid.
                if (Oweifu > 0)
                {
                    e.Graphics.DrawString("未支付", InformationFont, Brushes.Black, 0,
                            topheigh);
                    topheigh += 20;
                }
                else
                {
                    e.Graphics.DrawString("已支付", InformationFont, Brushes.Black, 0,
                        topheigh);
                    topheigh += 20;
                }
                //打印分割虚线
                e.Graphics.DrawLine(p, 0, topheigh, PrinterWidth, topheigh);
                topheigh += 5;
                //打印商品条目
                e.Graphics.DrawString("项目", InformationFont, Brushes.Black, 0, topheigh);
                // Item rows use three columns. The name takes the left PrinterWidth-89 px, the
                // quantity is centered in a 49px column that starts at PrinterWidth-89, and the
                // subtotal fills the last 40px. On a 384px page the quantity column spans x 295 to
                // 344.
                e.Graphics.DrawString("数量", InformationFont, Brushes.Black,
                    PrinterWidth - 89 + (49 - e.Graphics.MeasureString("数量", InformationFont).Width) / 2,
                    topheigh);
                e.Graphics.DrawString("小计", InformationFont, Brushes.Black,
                    PrinterWidth - 40 + (40 - e.Graphics.MeasureString("金额", InformationFont).Width) / 2,
                    topheigh);
                topheigh += 20;

                //打印分割虚线
                e.Graphics.DrawLine(p, 0, topheigh, PrinterWidth, topheigh);
                topheigh += 5;
                //判断是否为有菜品
                JArray vcats = (JArray)main["vcats"];
                // vcats must be present, since a missing array leaves a null that fails at Count.
                if (vcats.Count > 0)
                {
                    //打印菜品名称
                    //打印数量
                    for (int i = 0; i < vcats.Count; i++)
                    {
                        JArray vcatsitems = (JArray)vcats[i]["items"];
                        // A category with no items prints nothing, not even its header.
                        if (vcatsitems.Count > 0)
                        {
                            // A category header is the name centered between runs of dashes, drawn
                            // only when catname is non-empty.
                            if (vcats[i]["catname"] != null && vcats[i]["catname"].ToString() != "")
                            {
                                string t = "------";
                                string catname = vcats[i]["catname"].ToString();
                                int catwidth = getStringLength(catname);
                                // A name wider than 24 units gets one dash on each side, because t
                                // is cut from "---" down to "-".
                                if (catwidth > 24)
                                {
                                    t = "---";
                                    t = t.Substring(0, t.Length - 2);
                                    catname = t + vcats[i]["catname"].ToString() + t;
                                }
                                else
                                {
                                    // A negative alignment pads the empty string on the right to
                                    // that width, so (catwidth-24)/2 dashes go on each side, with
                                    // integer division. For a catwidth of 8 the format is {0,-8},
                                    // giving 8 dashes per side and a 24-unit line. A catwidth of
                                    // exactly 24 gives no dashes.
                                    string s = string.Format("{0,"+((catwidth-24)/2)+"}", "");
                                    s = s.Replace(" ", "-");
                                    t = s;
                                    catname = t + vcats[i]["catname"].ToString() + t;
                                }
                                RectangleF catRect = new RectangleF(0, topheigh, PrinterWidth,
                                            e.Graphics.MeasureString(catname, InformationFont).Height);
                                e.Graphics.DrawString(catname, InformationFont, Brushes.Black, catRect, stringFormat);
                                // The category header moves down by the item row height, not the
                                // fixed 20px step.
                                topheigh += (int)lineheigh;
                            }
                            for (int j = 0; j < vcatsitems.Count; j++)
                            {

                                // num and price stay strings for display, and itemp becomes the
                                // text of the row subtotal.
                                string num = vcatsitems[j]["num"].ToString();
                                string itemprice = vcatsitems[j]["price"].ToString();
                                string itemp = itemprice;
                                // A positive weight replaces the quantity in both the shown num
                                // and the subtotal. For example, price 30 with weight 0.5 shows
                                // num "0.5" and subtotal "15". Without a positive weight, the
                                // subtotal is price times num.
                                if (vcatsitems[j]["weight"] != null)
                                {
                                    var weight = vcatsitems[j]["weight"].ToString();
                                    float weightf = float.Parse(weight);
                                    if (weightf > 0)
                                    {
                                        num = "" + weightf;
                                        double Oitemprice = Double.Parse(itemprice);
                                        double Oweight = Double.Parse(num);
                                        itemp = "" + Oitemprice * Oweight;
                                    }
                                    else
                                    {
                                        double Oitemprice = Double.Parse(itemprice);
                                        double Onum = Double.Parse(num);
                                        itemp = "" + Oitemprice * Onum;
                                    }
                                }
                                else
                                {
                                    double Oitemprice = Double.Parse(itemprice);
                                    double Onum = Double.Parse(num);
                                    itemp = "" + Oitemprice * Onum;
                                }

                                var youhui = vcatsitems[j]["youhui"].ToString();
                                string name = vcatsitems[j]["name"].ToString();
                                string youhuiprice = "0";
                                // agioprice falls back to "0" when it is missing or empty, and
                                // discountprice falls back to "0" when it is missing.
                                if (vcatsitems[j]["agioprice"] != null && !"".Equals(vcatsitems[j]["agioprice"].ToString()))
                                    youhuiprice = vcatsitems[j]["agioprice"].ToString();
                                double Oyouhuiprice = double.Parse(youhuiprice);
                                string Todiscountprice = vcatsitems[j]["discountprice"] != null ? vcatsitems[j]["discountprice"].ToString() : "0";
                                if (vcatsitems[j]["guigename"] != null && !vcatsitems[j]["guigename"].ToString().Equals(""))
                                {
                                    name = name + "(" + vcatsitems[j]["guigename"].ToString() + ")";
                                }
                                // The unit is appended only after the subtotal has been computed,
                                // because num no longer parses as a number once it is added.
                                if (vcatsitems[j]["unit"] != null && !"".Equals(vcatsitems[j]["unit"].ToString()))
                                {
                                    num = num + vcatsitems[j]["unit"];
                                }
                                // An item whose isexception is present and not "1" is a normal
                                // row. It gets the discount mark only when agioprice is positive
                                // and its text differs from discountprice. An isexception of "1",
                                // or a missing one, marks the row as returned.
                                if (vcatsitems[j]["isexception"] != null && !vcatsitems[j]["isexception"].ToString().Equals("1"))
                                {
                                    if (Oyouhuiprice > 0 && !youhuiprice.Equals(Todiscountprice))
                                    {
                                        name = "(折)" + name;
                                    }
                                }
                                else
                                {
                                    name = "(退)" + name;
                                }
                                StringFormat vstringFormat = new StringFormat();
                                vstringFormat.LineAlignment = StringAlignment.Near;
                                // LineLimit keeps only whole lines inside the rectangle, so a name
                                // taller than the box is cut at its last full line instead of
                                // showing a partly drawn line.
                                vstringFormat.FormatFlags = StringFormatFlags.LineLimit;
                                //打印菜品名称成数量
                                Double rowheight = lineheigh;
                                int hanzi = GetHanNumFromString(name);
                                int c = (int)Math.Ceiling(((double)name.Length - hanzi) / 2);
                                int strlen = getStringLength(name);
                                // The row height grows with the name's width units. The line holds
                                // 12 units, or 16 on pages wider than 200px. A 30-unit name on a
                                // narrow page with 20px rows gives Math.Ceiling(30/12.0) = 3, so
                                // the row is 60px.
                                double linelen = 12;
                                if (PrinterWidth > 200)
                                {
                                    linelen = 16;
                                }
                                if (strlen > linelen)
                                {
                                    rowheight = rowheight * Math.Ceiling((strlen) / linelen);
                                }
                                Point ptDraw = new Point(0, topheigh);
                                // The drawing box is at least 50px tall, but the next row starts
                                // at topheigh plus rowheight, so the box height does not set the
                                // spacing between rows.
                                Rectangle rect = new Rectangle(ptDraw, new Size(PrinterWidth - 89, Math.Max(50, (int)rowheight)));
                                e.Graphics.DrawString(name, printFont, Brushes.Black, rect, vstringFormat);
                                vstringFormat.Dispose();
                                // The quantity and the subtotal are drawn on the first line of the
                                // row, even when the name wraps onto more lines.
                                e.Graphics.DrawString(num, printFont, Brushes.Black,
                                    PrinterWidth - 89 + (49 - e.Graphics.MeasureString(num, printFont).Width) / 2,
                                    topheigh);
                                e.Graphics.DrawString(itemp, printFont, Brushes.Black,
                                    PrinterWidth - e.Graphics.MeasureString(itemp, printFont).Width, topheigh);
                                topheigh += (int)rowheight;
                            }
                        }

                    }
                }
                // A 5px gap comes before the closing separator of the item list.
                topheigh += 5;
                e.Graphics.DrawLine(p, 0, topheigh, PrinterWidth, topheigh);
                topheigh += 5;
                //打印菜品合计
                e.Graphics.DrawString("总金额", InformationFont, Brushes.Black, 0,
                        topheigh);

                //打印合计
                Double count = Ophpfee + Oamountexception;
                // The total prints the amount text exactly as it was received, without
                // reformatting.
                e.Graphics.DrawString(php_fee, InformationFont, Brushes.Black,
                        PrinterWidth - e.Graphics.MeasureString(php_fee, InformationFont).Width,
                        topheigh);
                float amountyh = 0;
                if (main["youhui"] != null)
                    amountyh = float.Parse(main["youhui"].ToString());
                // The discount and service fee lines appear only when their values are positive.
                // The format "{0,6}" left-pads the text to six characters before it is
                // right-aligned, so 5 becomes "    5元".
                if (amountyh > 0)
                {
                    topheigh += 20;
                    string strtf = string.Format("{0,6}", "" + amountyh + "元");
                    e.Graphics.DrawString("优惠", InformationFont, Brushes.Black, 0, topheigh);
                    e.Graphics.DrawString(strtf, InformationFont, Brushes.Black,
                            PrinterWidth - e.Graphics.MeasureString(strtf, InformationFont).Width, topheigh);
                }
                float amountfuwufei = 0;
                if (main["fuwufei"] != null)
                    amountfuwufei = float.Parse(main["fuwufei"].ToString());
                if (amountfuwufei > 0)
                {
                    topheigh += 20;
                    string strtf = string.Format("{0,6}", "" + amountfuwufei + "元");
                    e.Graphics.DrawString("服务费", InformationFont, Brushes.Black, 0,
                            topheigh);
                    e.Graphics.DrawString(strtf, InformationFont, Brushes.Black,
                       PrinterWidth - e.Graphics.MeasureString(strtf, InformationFont).Width,
                       topheigh);
                }

                // When a balance is still unpaid, the footer shows the paid part if there is one,
                // then the amount to collect rounded to two decimals. For example, 12.3456 prints
                // as 12.35元.
                if (Oweifu > 0)
                {
                    if (Oyifu > 0)
                    {
                        topheigh += 20;
                        yifu += "元";
                        e.Graphics.DrawString("已付", InformationFont, Brushes.Black,
                        0, topheigh);
                        e.Graphics.DrawString(yifu, InformationFont, Brushes.Black,
                        PrinterWidth - e.Graphics.MeasureString(yifu, InformationFont).Width, topheigh);
                    }
                    topheigh += 20;
                    e.Graphics.DrawLine(p, 0, topheigh, PrinterWidth, topheigh);
                    topheigh += 5;
                    string strtf = (Math.Round(Oweifu, 2)) + "元";
                    e.Graphics.DrawString("需收", InformationFont, Brushes.Black,
                        0, topheigh);
                    e.Graphics.DrawString(strtf, InformationFont, Brushes.Black,
                         PrinterWidth - e.Graphics.MeasureString(strtf, InformationFont).Width, topheigh);
                }
                else
                {
                    
                    
                    // A fully paid order lists each entry of pays, or prints a single received
                    // line when pays is missing or empty. A fully paid order with yifuamount 0
                    // prints no payment section at all.
                    if (Oyifu > 0)
                    {
                        topheigh += 20;
                        JArray arr = (JArray)main["pays"];
                        if (arr != null && arr.Count > 0)
                        {
                            e.Graphics.DrawLine(p, 0, topheigh, PrinterWidth, topheigh);
                            topheigh += 5;
                            for (int i = 0; i < arr.Count; i++)
                            {
                                string so = arr[i]["money"].ToString() + "元";
                                string ti = "";
                                // A payment of type "7" is labelled as change rather than as a
                                // payment.
                                if (arr[i]["type"] != null && "7".Equals(arr[i]["type"].ToString()))
                                {
                                    ti = arr[i]["payway"].ToString() + "找零";
                                }
                                else {
                                    ti = arr[i]["payway"].ToString() + "支付";
                                }
                                e.Graphics.DrawString(ti, InformationFont, Brushes.Black,
                             0, topheigh);
                                e.Graphics.DrawString(so, InformationFont, Brushes.Black,
                                     PrinterWidth - e.Graphics.MeasureString(so, InformationFont).Width, topheigh);
                                topheigh += 20;
                            }
                            // Refunds are read only inside the pays branch. Each one is listed
                            // after the payments, prefixed with a minus sign.
                            JArray reorders = (JArray)main["reorders"];
                            if (reorders != null && reorders.Count > 0)
                            {
                                for (int i = 0; i < reorders.Count; i++)
                                {
                                    string reno = reorders[i]["refund_fee"].ToString() + "元";
                                    string ti = "-" + reorders[i]["payway"].ToString() + "退款";
                                    e.Graphics.DrawString(ti, InformationFont, Brushes.Black,
                                 0, topheigh);
                                    e.Graphics.DrawString(reno, InformationFont, Brushes.Black,
                                         PrinterWidth - e.Graphics.MeasureString(reno,
                                         InformationFont).Width,
                                         topheigh);
                                    topheigh += 20;
                                }

                            }
                        }
                        else
                        {
                            topheigh += 20;
                            e.Graphics.DrawLine(p, 0, topheigh, PrinterWidth, topheigh);
                            topheigh += 5;
                            yifu += "元";
                            e.Graphics.DrawString("实收", InformationFont, Brushes.Black,
                            0, topheigh);
                            e.Graphics.DrawString(yifu, InformationFont, Brushes.Black,
                             PrinterWidth - e.Graphics.MeasureString(yifu, InformationFont).Width,
                             topheigh);
                            topheigh += 20;
                        }

                    }
                }
                // The note in comm is drawn last, after a separator. Two newlines are added to its
                // end, and AutomaticLine gets 8 as its minimum and the page width in pixels as its
                // maximum byte length.
                if (pcontent.Keys.Contains("comm") && pcontent["comm"] != null && pcontent["comm"].ToString().Length > 0)
                {
                    e.Graphics.DrawLine(p, 0, topheigh, PrinterWidth, topheigh);
                    topheigh += 5;
                    string commit = (string)pcontent["comm"] + "\n\n";
                    commit = AutomaticLine(commit, 8, PrinterWidth);
                    RectangleF commRect = new RectangleF(0, topheigh, PrinterWidth,
                                e.Graphics.MeasureString(commit, InformationFont).Height);
                    e.Graphics.DrawString(commit, InformationFont, Brushes.Black, commRect, null);
                }
                // Every font, pen and format created in this handler is disposed here. The row
                // formats were already disposed inside the loop.
                g.Dispose();
                printFont.Dispose();
                InformationFont.Dispose();
                TitleFont.Dispose();
                p.Dispose();
                stringFormat.Dispose();
            }
        }

        // 根据byte字节长度截取字符串，并且对双字节字符不截取半个
        // 比如ABC这个字符串，从1按长度2截取，会截成AB，而不是半个汉字
        public int RealCutPos(byte[] bytes, int intLength)
        {

            // byte系数，如果包含双字节，则为2,否则为1
            int m_byteFatCoefficient = 0;

            // 取出待截取的位置，因为考虑到双字节，请参照原理

            int k = 0;
            // The bytes are UTF-16 little-endian, two per character. Each even index, the low
            // byte, counts one unit, and an odd index counts one more when its high byte is
            // non-zero. So ASCII counts as 1 and characters with a non-zero high byte count as 2.
            // The loop stops once intLength units are reached.
            while ((k < bytes.GetLength(0)) && (m_byteFatCoefficient < intLength))
            {
                if (k % 2 == 0)
                {
                    m_byteFatCoefficient++;
                }
                else if (bytes[k] > 0)
                {
                    m_byteFatCoefficient++;
                }

                k++;
            }
            // Stopping on an odd index means the last counted unit was a character's low byte. A
            // non-zero high byte marks a two-unit character that would go past the limit, so k
            // steps back and leaves it out. Otherwise k steps forward to keep it. For "AB中" with
            // intLength 3, k stops at 5 and the high byte of 中 is non-zero, so the result is 2
            // ("AB").
            if (k % 2 == 1)
            {
                if (bytes[k] > 0)
                {
                    k--;
                }
                else
                {
                    k++;
                }
            }
            // Halving the byte index gives the number of whole characters to keep.
            return (k) / 2;

        }

        // 换行符-支持中文字符
        // 换行符，传入初始化字符，最小和最大长度
        // 双字节字符是做了处理，不会产生半个汉字。
        // Space函数是传入个数，产生若干个空格
        // 如果一行4个汉字刚好，一换行，没有4个汉字了，导致有的行是四个汉字，有的行是三个汉字加两个空格，就不规范了。
        public string AutomaticLine(string strOldText, int intLenMin, int intLenMax)
        {
            // 换行的处理过程，如果长度超过最大值，则先换行，再判断被转行的一行是否超过minlen，是的话进行递归调用。
            // 不是的话，在被转的一行字符串后面加上空格，使其长度达到minlen
            int intByteCount = 0;
            string strNewText = "";

            // 如果原文本超过最大换行、长度

            intByteCount = System.Text.Encoding.GetEncoding("gb2312").GetByteCount(strOldText);

            // Widths are counted in GB2312 bytes, where each Chinese character takes two. With min
            // 8 and max 10, "abcdefghijkl" (12 bytes) splits into "abcdefghij" and a CRLF, and the
            // rest "kl" becomes "kl" plus 6 spaces.
            if (intByteCount > intLenMax)
            {
                // UTF-16 bytes are used for the cut because RealCutPos reads each character as a
                // low byte followed by a high byte. Strings.Mid is 1-based, so realCutPos+1 starts
                // right after the cut.
                byte[] bytes = System.Text.Encoding.Unicode.GetBytes(strOldText);


                //取汉字文字数的位
                int realCutPos = RealCutPos(bytes, intLenMax);


                //按realCutPos的实际长度取出字符串,实际长度，就是根据一个byte取得一个字节。2取得2个字节
                strNewText = System.Text.Encoding.Unicode.GetString(bytes, 0, realCutPos * 2) + "\r\n"
                    + AutomaticLine(Strings.Mid(strOldText, (realCutPos) + 1), intLenMin, intLenMax);

            }
            else if (intByteCount > intLenMin)
            {

                // 如果已经超过最小长度，不需要添加空格，本行文字截取完毕，返回
                strNewText = strOldText + "\r\n" + Strings.Space(intLenMin);
            }
            else
            {
                // 没有到最小长度，行尾添加空白，返回。
                strNewText = strOldText + Strings.Space(intLenMin - intByteCount);
            }

            return strNewText;

        }
        /// <summary>
        /// Sends a fixed sample ticket to the USB printer found by its device id, trying bold, tall
        /// and wide text and each alignment, then feeds and cuts the paper. It waits one second
        /// before closing the stream. Any error is shown in a message box and the job is not
        /// requeued.
        /// </summary>
        public void testUsbPrint(string printname)
        {
            try
            {
                using (SafeFileHandle printer = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
                {
                    using (System.IO.FileStream writeStream
                            = new FileStream(printer, FileAccess.ReadWrite))
                    {
                        int lenth = 0;
                        OnWriteData(writeStream, "菜单 【455】\n", true, true, false, 2);

                        OnWriteData(writeStream, "- - - - - - - - - - - - - - - -\n", false, false, false, 0);

                        OnWriteData(writeStream, "我找到了哈哈哈\n", false, false, false, 1);

                        OnWriteData(writeStream, "test\r", false, true, false, 1);

                        OnWriteData(writeStream, "我找到了哈哈哈\n", false, true, false, 3);


                        OnWriteData(writeStream, "我找到了哈哈哈\n\n", false, false, true, 2);


                        cutPage(writeStream);
                        System.Threading.Thread.Sleep(1000);
                        writeStream.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("打印异常 " + ex.ToString());
            }
        }
        /// <summary>
        /// 向USB打印机中写入数据
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="msg"></param>
        public void WriteData(FileStream fs, string msg)
        {
            // Encoding.Default decides how Chinese text turns into bytes, so the printer's code
            // page must match it. Flush sends each call to the device right away.
            Encoding encoding = Encoding.Default;

            byte[] dane = encoding.GetBytes(msg);

            fs.Write(dane, 0, dane.Length);
            fs.Flush();
        }
        public void cutPage(FileStream fs)
        {
            Encoding encoding = Encoding.Default;

            // ESC m is the ESC/POS cut command. This method does not flush, so the bytes reach the
            // device when the stream is flushed or closed.
            byte[] dane = encoding.GetBytes("\n\n\n\n\n\n\n" + //'Line Feed. Also add some new lines because the printer cuts above the print head
			"\u001Bm");
            fs.Write(dane, 0, dane.Length);
        }
        public void usbStatus(FileStream fs)
        {
            Encoding encoding = Encoding.Default;

            // Writes no bytes, then reads as many bytes as the stream reports for Length and
            // prints them as UTF-8 text to the console.
            byte[] dane = encoding.GetBytes("");

            fs.Write(dane, 0, dane.Length);
            int length = (int)fs.Length;
            byte[] buffer = new byte[length];
            fs.Read(buffer, 0, buffer.Length);
            string str = Encoding.UTF8.GetString(buffer);
            Console.WriteLine(str);
        }
        /// <summary>
        /// 向ＵＳＢ打印机中写入特定格式的数据
        /// </summary>
        /// <param name="fs">文件流</param>
        /// <param name="meg">写入数据</param>
        /// <param name="bBold">是否高亮</param>
        /// <param name="bDTall">是否加高</param>
        /// <param name="bDWide">是否加宽</param>
        /// <param name="nHAil">对齐方式（1.左对齐 2.居中 3.右对齐 4.两端对齐）</param>
        /// <returns></returns>
        public bool OnWriteData(FileStream fs, string meg, bool bBold,
                                       bool bDTall, bool bDWide, int nHAil)
        {

            //初始化，清空打印机上一条指令
            string send = "\u001B@";
            // ESC @ resets the printer first, so styles from the previous call never carry over
            // and each call sets its own mode.
            WriteData(fs, send);

            // ESC 3 followed by the byte 0x0F sets the line spacing to 15 dots.
            meg = "\u001B3\u000F" + meg; //设置行间距

            //构建打印指令
            long modo = 0;

            // These are the ESC ! mode bits: 8 for emphasized, 16 for double height and 32 for
            // double width. Bold plus wide gives 40, which is sent as a single character with that
            // code.
            if (bBold)      //高亮显示
                modo = modo + 8;

            if (bDTall)     //打印加高
                modo = modo + 16;

            if (bDWide)     //打印加宽
                modo = modo + 32;


            // When no style is chosen, ESC ! is left out, and the reset above leaves the normal
            // mode in place.
            if (modo > 0)   //按指定的模式打印
            {
                string doit = "\u001B!"
                                        + ((char)modo).ToString();

                meg = (doit + meg);
            }

            //按指定方式显示
            switch (nHAil)
            {
                case 1:         //左对齐
                    meg = "\u001Ba\0" + meg;
                    break;
                case 2:         //居中
                    meg = "\u001Ba\u0001" + meg;
                    break;
                case 3:         //右对齐
                    meg = "\u001Ba\u0002" + meg;
                    break;
                case 4:         //两端对齐
                    meg = "\u001Ba\u0002" + meg;
                    break;
                default:        //默认方式
                    meg = "\u001Ba\0" + meg;
                    break;
            }

            //写入数据
            WriteData(fs, meg);

            //换行
            meg = "\n";
            // This extra line feed means a message that already ends in "\n" also leaves a blank
            // line.
            WriteData(fs, meg);

            // The result is always true, and write failures come out as exceptions from
            // FileStream.
            return true;
        }
        /// <summary>
        /// 打印订单里面的菜单品包含在档口类型下的
        /// </summary>
        /// <param name="printname"></param>
        public void bookPrint(string printname)
        {
            // thisLock lets only one job run at a time, since every branch reads and changes the
            // shared pcontent, shopname and printDocument1 fields.
            lock (thisLock)
            {

                try
                {
                    Console.WriteLine("档口小票的打印:" + printname);

                    // The transport comes from the name. An IP printer must start with "ip", while
                    // COM, USB\VID and LPT may appear anywhere. They are checked in that order,
                    // and anything else goes to the Windows print driver.
                    int ip = printname.IndexOf("ip");
                    int com = printname.IndexOf("COM");
                    int usb = printname.IndexOf("USB\\VID");
                    int lpt = printname.IndexOf("LPT");
                    PrintDao pdao = new PrintDao();
                    var ptconfug = pdao.getPrint(printname);
                    if (ptconfug == null || ptconfug.Count == 0)
                    {
                        return;
                    }
                    if (ip == 0)
                    {
                        BeiYangOPOS BeiYangIp = new BeiYangOPOS();
                        try
                        {

                            // The "ip" prefix is removed, and the rest is passed to OpenNetPort
                            // and POS_NETQueryStatus.
                            printname = printname.Substring(ip + 2);
                            // A failed open is retried once after one second. A second failure
                            // shows a message and requeues the job.
                            var b = BeiYangIp.OpenNetPort(printname);
                            if (!b)
                            {
                                Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                System.Threading.Thread.Sleep(1000);
                                b = BeiYangIp.OpenNetPort(printname);
                                if (!b)
                                {
                                    Console.WriteLine("初始化" + printname + "的打印机参数失败。请检测打印机配置");
                                    form.showmsg("初始化" + printname + "的打印机参数失败。请检测打印机配置");

                                    // A requeued job gets ptype "4", priority 1 and the name with
                                    // "ip" put back, so when it is retried it takes this IP branch
                                    // again.
                                    pcontent["ptype"] = "4";
                                    pcontent["printname"] = "ip" + printname;
                                    pcontent["shopname"] = shopname;
                                    Pqitem item = new Pqitem();
                                    item.priority = 1;
                                    item.pcontent = pcontent;
                                    MainForm.printqueue.Enqueue(item);
                                    return;
                                }

                            }


                            var status = (Byte)1;

                            // Each status bit that is set adds its own message. If any bit is set,
                            // the job is requeued without printing, and no message is shown on the
                            // form.
                            BeiYangOPOS.POS_NETQueryStatus(printname, out status);

                            var errmes = new StringBuilder();

                            if ((status & 0x10) == 0x10) errmes.AppendLine("打印机出错！");

                            if ((status & 0x2) == 0x2) errmes.AppendLine("打印机脱机！");

                            if ((status & 0x4) == 0x4) errmes.AppendLine("上盖打开！");

                            if ((status & 0x20) == 0x20) errmes.AppendLine("切刀出错！");

                            if ((status & 0x40) == 0x40) errmes.AppendLine("纸将尽！");

                            if ((status & 0x80) == 0x80) errmes.AppendLine("缺纸！");

                            if (errmes.Length > 0)
                            {
                                Console.WriteLine("Error: {0}", String.Format(printname + "的打印机处于非正常状态：" + errmes.ToString() + "。请检测打印机配置。", printname, errmes.ToString()));
                                pcontent["ptype"] = "4";
                                pcontent["printname"] = "ip" + printname;
                                pcontent["shopname"] = shopname;
                                Pqitem item = new Pqitem();
                                item.priority = 1;
                                item.pcontent = pcontent;
                                MainForm.printqueue.Enqueue(item);
                                return;

                            }
                            bookPrintPage(printname, ptconfug);

                        }
                        catch (Exception ex)
                        {
                            pcontent["ptype"] = "4";
                            pcontent["printname"] = "ip" + printname;
                            pcontent["shopname"] = shopname;
                            Pqitem item = new Pqitem();
                            item.priority = 1;
                            item.pcontent = pcontent;
                            MainForm.printqueue.Enqueue(item);
                            Console.Write(ex.ToString());
                            form.showmsg(printname + "预定打印机异常：");
                        }
                        finally
                        {

                            // The port is closed on every path through the try, including the
                            // early returns and the exceptions.
                            BeiYangIp.ClosePrinterPort();

                        }
                        return;
                    }
                    if (com >= 0)
                    {
                        ComBeiYangOPOS comBeiYangIp = new ComBeiYangOPOS();
                        try
                        {
                            SerialPort serialPort = new SerialPort();

                            // pbites must parse as an integer baud rate. Only the rate, the port
                            // name and 8 data bits are set, so the other settings keep the
                            // SerialPort defaults.
                            int Baudrate = int.Parse(ptconfug["pbites"].ToString());
                            serialPort.BaudRate = Baudrate;
                            serialPort.PortName = printname;
                            serialPort.DataBits = 8;

                            var b = comBeiYangIp.OpenComPort(ref serialPort);
                            if (!b)
                            {
                                var msg = String.Format("初始化{0}的打印机参数失败。请检测打印机配置", printname);
                                Console.WriteLine(msg);
                                form.showmsg(msg);
                                pcontent["ptype"] = "4";
                                // A COM job keeps its name unchanged, since the name was never
                                // trimmed here.
                                pcontent["printname"] = printname;
                                pcontent["shopname"] = shopname;
                                Pqitem item = new Pqitem();
                                item.priority = 1;
                                item.pcontent = pcontent;
                                MainForm.printqueue.Enqueue(item);
                                return;
                            }
                            bookComPrintPage(printname, ptconfug);

                        }
                        catch (Exception ex)
                        {
                            pcontent["ptype"] = "4";
                            pcontent["printname"] = printname;
                            pcontent["shopname"] = shopname;
                            Pqitem item = new Pqitem();
                            item.priority = 1;
                            item.pcontent = pcontent;
                            MainForm.printqueue.Enqueue(item);
                            Console.Write(ex.ToString());
                            form.showmsg(printname + "预定打印机异常：");
                        }
                        finally
                        {

                            comBeiYangIp.ClosePrinterPort();

                        }
                        return;
                    }
                    if (usb >= 0)
                    {

                        // The USB and LPT paths have no handler of their own here, so their
                        // exceptions reach the outer catch and requeue the job.
                        bookUsbPrintPage(printname, ptconfug);

                        return;
                    }
                    if (lpt >= 0)
                    {
                        bookLptPrintPage(printname, ptconfug);
                        return;
                    }

                    Console.WriteLine("划单小票的打印:" + printname);
                    // The driver path builds a new PrintDocument each time.
                    // StandardPrintController prints without showing a progress dialog.
                    printDocument1 = new PrintDocument();
                    System.Drawing.Printing.PrintController printController = new System.Drawing.Printing.StandardPrintController();
                    printDocument1.PrintController = printController;
                    // An empty name or "default" leaves the system default printer in place.
                    if (printname != null && !"".Equals(printname) && !"default".Equals(printname))
                    {
                        printDocument1.PrinterSettings.PrinterName = printname;
                    }
                    printDocument1.DocumentName = "test划单" + DateTime.Now.TimeOfDay.ToString();
                    // Handlers run in the order they were added, so printDocument1_PageUnit runs
                    // before printDocument1_bookPrintPage on every page.
                    printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
                    printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler
                (this.printDocument1_bookPrintPage);
                    printDocument1.Print();
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // The requeue here uses printname as it stands at the moment of the failure.
                    pcontent["ptype"] = "4";
                    pcontent["printname"] = printname;
                    pcontent["shopname"] = shopname;
                    Pqitem item = new Pqitem();
                    item.priority = 1;
                    item.pcontent = pcontent;
                    MainForm.printqueue.Enqueue(item);
                    Console.Write(ex.ToString());
                    form.showmsg(printname + "预定打印机异常：");

                }


            }

        }
    }
}
