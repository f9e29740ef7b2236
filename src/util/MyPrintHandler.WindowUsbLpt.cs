/*
 * Prints kitchen order tickets from the order data in pcontent, either to a USB printer opened by
 * device id or to a parallel-port printer, in one of two layouts. Both methods read the paper
 * width and font level from the printer settings dictionary. They then either print the whole
 * order on one ticket with one cut, or, when isyicaiyidan is not "0", print a separate fully
 * headed ticket and cut for each dish. Every dish line is built by the same steps: skip flagged
 * dishes, add the spec and set marker to the name, pad or split the name to a column width, and
 * right-align the quantity in five columns. The USB path writes through OnWriteData and cutPage on
 * a FileStream, while the parallel path sends newline-terminated strings through LPTControls and
 * adds extra spacing when psize is 80. Both rely on pcontent and shopname being set before the
 * call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// Prints the current order held in pcontent to the USB printer whose device id is
        /// printname, laid out by printer["psize"] and printer["fontsize"]. A missing settings key
        /// or a non-numeric value throws from the dictionary lookup or int.Parse.
        /// </summary>
        private void windowUsbPrintPage(string printname, Dictionary<string, object> printer)
        {

            // When there is no content nothing is printed and the device is never opened.
            if (pcontent != null)
            {
                // main must be a JSON object; its tablename, serialno, orderno, addtime and sctime
                // entries are all read with ToString further down, in both layouts.
                JObject main = (JObject)pcontent["main"];
                string isyici = "0";
                // isyicaiyidan is optional; when it is absent the value stays "0", which selects
                // the whole-order layout at the branch below.
                if (pcontent.Keys.Contains("isyicaiyidan"))
                {
                    isyici = (String)pcontent["isyicaiyidan"];
                }
                // psize sets the divider length. 58, 70 and 76 each get a shorter divider, while
                // 80 or any other value keeps the default long one.
                int psize = int.Parse(printer["psize"].ToString());

                int charpx = psize;
                string ss = "------------------------------------------------";
                if (psize == 58)
                {
                    charpx = 190;
                    ss = "--------------------------------";
                }
                else if (psize == 70)
                {
                    charpx = 250;
                    ss = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    charpx = 260;
                    ss = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    charpx = 260;
                }
                // The handle and the stream that wraps it both sit in using blocks, so both are
                // released even if a write throws part way through a ticket.
                using (SafeFileHandle handle = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
                {
                    using (System.IO.FileStream filestream = new System.IO.FileStream(handle, System.IO.FileAccess.ReadWrite))
                    {

                        // fontsize 1 makes dish lines bold and 2 makes them tall. 3 makes them
                        // tall and bold and narrows the name column from 24 to 20. 0 or any other
                        // value keeps plain text. The wide flag stays false in every case, and
                        // these flags apply only to dish lines, since header lines pass their own.
                        int fontsize = int.Parse(printer["fontsize"].ToString());
                        int fsize = 24;
                        bool bold = false;
                        bool tall = false;
                        bool wide = false;
                        if (fontsize != 0)
                        {
                            if (fontsize == 3)
                            {
                                tall = true;
                                bold = true;
                                fsize = 20;
                            }
                            else if (fontsize == 2)
                            {
                                tall = true;
                            }
                            else if (fontsize == 1)
                            {
                                bold = true;
                            }
                        }
                        // "0" prints the whole order on one ticket followed by one cut; any other
                        // value takes the per-dish branch, which cuts after each printed dish.
                        if (isyici.Equals("0"))
                        {
                            // The final argument is 2 for the shop name and table lines and 1 for
                            // every other line written in this method.
                            OnWriteData(filestream, shopname, false, false, false, 2);
                            String table = main["tablename"].ToString();
                            // The suffix chosen below depends on whether HasChinese reports
                            // Chinese text in the table name.
                            bool hasChinese = this.HasChinese(table);
                            String serialno = main["serialno"].ToString();
                            try
                            {
                                // A numeric serial number is zero-padded to three digits and
                                // left-aligned in four columns, so "7" becomes "007 " and "1234"
                                // stays "1234". A non-numeric value throws here, the message goes
                                // to the console, and the serial prints unchanged.
                                int sr = System.Convert.ToInt32(serialno);
                                serialno = String.Format("{0,-4:D3}", sr);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("结款小票的打印:" + e.Message);
                            }
                            // A name with Chinese text gets only a space and the serial. Any other
                            // name gets the table suffix first, so "5" with serial 7 prints as
                            // "5号桌 007 ".
                            if (hasChinese)
                            {
                                table = table + " " + serialno;
                            }
                            else
                            {
                                table = table + "号桌 " + serialno;
                            }
                            // The table line is printed bold and tall, unlike the plain shop name
                            // above it.
                            OnWriteData(filestream, table, true, true, false, 2);
                            String orderno = main["orderno"].ToString();
                            // Right-aligns the order number in 19 columns, so a 10-character
                            // number gets 9 leading spaces; longer numbers are not cut.
                            orderno = String.Format("{0,19}", orderno);
                            OnWriteData(filestream, "订单编号     " + orderno, false, false, false, 1);//定单编号
                            OnWriteData(filestream, "点餐时间             " + main["addtime"].ToString(), false, false, false, 1);//下单时间
                            // A meal-time value shorter than three characters gets more padding
                            // after the label than a longer value does.
                            if (main["sctime"].ToString().Length < 3) OnWriteData(filestream, "用餐时间                    " + main["sctime"].ToString(), false, false, false, 1); else OnWriteData(filestream, "用餐时间                " + main["sctime"].ToString(), false, false, false, 1);
                            OnWriteData(filestream, ss, false, false, false, 1);

                            OnWriteData(filestream, "项目                        数量", false, false, false, 1);
                            OnWriteData(filestream, ss, false, false, false, 1);
                            // zitems must be present and be an array. An empty array still prints
                            // the header, both dividers, the remark and the cut.
                            JArray zitem = (JArray)pcontent["zitems"];
                            if (zitem.Count > 0)
                            {
                                for (int ii = 0; ii < zitem.Count; ii++)
                                {
                                    // Every entry must carry num, price, name and zuofa, because
                                    // they are read with ToString before the skip checks run.
                                    String num = zitem[ii]["num"].ToString();
                                    String price = zitem[ii]["price"].ToString();

                                    // A weight above zero replaces the count, so a weighed dish
                                    // with weight "1.5" shows "1.5"; a zero or negative weight
                                    // keeps num. float.Parse throws on a non-numeric weight.
                                    if (zitem[ii]["weight"] != null)
                                    {
                                        String weight = zitem[ii]["weight"].ToString();
                                        float l = float.Parse(weight);
                                        if (l > 0)
                                        {
                                            num = "" + l;
                                        }

                                    }
                                    String zname = zitem[ii]["name"].ToString();
                                    String zuofa = zitem[ii]["zuofa"].ToString();
                                    String namerest = "";
                                    Object ispr = zitem[ii]["isprint"];
                                    // A dish whose isprint is present and not "0" is left off the
                                    // ticket, and so is one whose isset is "1"; entries without
                                    // these keys are printed.
                                    if (ispr != null && !"0".Equals(ispr.ToString()))
                                    {
                                        continue;
                                    }
                                    if (zitem[ii]["isset"] != null)
                                    {
                                        String isset = zitem[ii]["isset"].ToString();
                                        if (isset.Equals("1"))
                                        {
                                            continue;
                                        }
                                    }

                                    // A non-empty spec name is appended in full-width brackets, so
                                    // a name "Tea" with spec "L" becomes "Tea（L）" before its
                                    // length is measured.
                                    if (zitem[ii]["guigename"] != null && !zitem[ii]["guigename"].ToString().Equals(""))
                                    {
                                        zname = zname + "（" + zitem[ii]["guigename"].ToString() + "）";
                                    }
                                    // istaocan "0" appends the "(套)" marker; any other value or a
                                    // missing key leaves the name unchanged.
                                    if (zitem[ii]["istaocan"] != null)
                                    {
                                        String taocan = zitem[ii]["istaocan"].ToString();
                                        if (taocan.Equals("0"))
                                        {
                                            zname += "(套)";
                                        }
                                    }

                                    // The getStringLength measure, not the character count, is
                                    // what gets compared with the fsize column width here and in
                                    // the padding step.
                                    int nameLen = this.getStringLength(zname);

                                    // A name over the column width keeps only its first fsize/2
                                    // characters in the column: 12 at the normal size, 10 at size
                                    // 3. The rest goes into namerest and is printed after the quantity
                                    // on the same line.
                                    if (nameLen > fsize)
                                    {
                                        int substrlen = fsize / 2;
                                        namerest = zname.Substring(substrlen, zname.Length - substrlen);

                                        zname = zname.Substring(0, substrlen);
                                    }
                                    // The column is filled out to fsize with trailing spaces.
                                    // Formatting an empty string left-aligned to blankLen yields
                                    // exactly blankLen spaces, so a measure of 14 at fsize 24 adds
                                    // 10. Nothing is added when the name already fills the column.
                                    int blankLen = fsize - this.getStringLength(zname);
                                    if (blankLen > 0)
                                    {
                                        String bkstr = String.Format("{0,-" + blankLen + "}", "");
                                        zname += bkstr;
                                    }



                                    // The unit goes straight after the count before alignment, so
                                    // "2" with unit "份" becomes "2份" and is measured as a whole.
                                    if (zitem[ii]["unit"] != null && !"".Equals(zitem[ii]["unit"].ToString()))
                                    {
                                        num = num + zitem[ii]["unit"];
                                    }
                                    int numlen = this.getStringLength(num);
                                    // The quantity is right-aligned in five columns, so "2"
                                    // becomes four spaces then "2". Anything measuring over five
                                    // keeps at most its first five characters, so "10小碗" stays whole.
                                    if (numlen <= 5)
                                    {
                                        // A measure of exactly 5 gives a width of 0, which adds no
                                        // spaces.
                                        String bkstr = String.Format("{0,-" + (5 - numlen) + "}", "");
                                        num = bkstr + num;
                                    }
                                    else
                                    {
                                        num = num.Substring(0, Math.Min(5, num.Length));
                                    }
                                    if (ii == zitem.Count - 1)
                                        OnWriteData(filestream, zname + "  " + num + namerest, bold, tall, wide, 1);
                                    else
                                        OnWriteData(filestream, zname + "  " + num + namerest, bold, tall, wide, 1);

                                    // A cooking note goes on its own plain line, indented four
                                    // spaces and wrapped in angle brackets, right under the dish
                                    // it belongs to.
                                    if (zuofa != null && !"".Equals(zuofa))
                                    {
                                        OnWriteData(filestream, "    <" + zuofa + ">", false, false, false, 1);
                                    }

                                }
                            }


                            // The closing divider follows the last dish line, and is printed even
                            // when no dish passed the filters.
                            OnWriteData(filestream, ss, false, false, false, 1);
                            // A missing remark key adds nothing, because concatenating a null
                            // token yields an empty string. The label is three characters, so the
                            // remark line prints, bold and tall, only when remark or customremark
                            // adds at least one character.
                            String remarkstr = "备注:" + main["remark"] + main["customremark"];
                            if (remarkstr.Length > 3)
                                OnWriteData(filestream, remarkstr, true, true, false, 1);
                            // After the cut the thread blocks for one second before the stream is
                            // closed.
                            cutPage(filestream);
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            // Per-dish mode: each printed dish gets a full header, the dish, the
                            // divider, the remark and a cut. Every ticket repeats the shop, table
                            // and order details.
                            JArray zitem = (JArray)pcontent["zitems"];
                            // In this layout an empty array prints nothing at all: no header and
                            // no cut.
                            if (zitem.Count > 0)
                            {
                                for (int ii = 0; ii < zitem.Count; ii++)
                                {
                                    // The filter runs before any header is written, so a skipped
                                    // dish produces no ticket and no cut.
                                    if ((zitem[ii]["isprint"] != null && !"0".Equals(zitem[ii]["isprint"].ToString())) || (zitem[ii]["isset"] != null && zitem[ii]["isset"].ToString().Equals("1")))
                                    {
                                        continue;
                                    }
                                    // Each ticket repeats the whole-order header lines, except for
                                    // the order number spacing below.
                                    OnWriteData(filestream, shopname, false, false, false, 2);
                                    String table = main["tablename"].ToString();
                                    bool hasChinese = this.HasChinese(table);
                                    String serialno = main["serialno"].ToString();
                                    try
                                    {
                                        int sr = System.Convert.ToInt32(serialno);
                                        // Same serial formatting as the whole-order layout: "7"
                                        // becomes "007 ", and a non-numeric value is logged and
                                        // printed as it is.
                                        serialno = String.Format("{0,-4:D3}", sr);
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine("结款小票的打印:" + e.Message);
                                    }
                                    if (hasChinese)
                                    {
                                        table = table + " " + serialno;
                                    }
                                    else
                                    {
                                        table = table + "号桌 " + serialno;
                                    }
                                    OnWriteData(filestream, table, true, true, false, 2);
                                    String ordernoa = main["orderno"].ToString();
                                    // An order number longer than 14 characters gets fewer leading
                                    // spaces than a shorter one, in place of the fixed 19-column
                                    // alignment used by the whole-order layout.
                                    if (ordernoa.Length > 14)
                                    {
                                        OnWriteData(filestream, "订单编号       " + main["orderno"].ToString(), false, false, false, 1);//定单编号
                                    }
                                    else
                                    {
                                        OnWriteData(filestream, "订单编号          " + main["orderno"].ToString(), false, false, false, 1);//定单编号
                                    }
                                    OnWriteData(filestream, "点餐时间             " + main["addtime"].ToString(), false, false, false, 1);//下单时间
                                    if (main["sctime"].ToString().Length < 3) OnWriteData(filestream, "用餐时间                    " + main["sctime"].ToString(), false, false, false, 1); else OnWriteData(filestream, "用餐时间                " + main["sctime"].ToString(), false, false, false, 1);
                                    OnWriteData(filestream, ss, false, false, false, 1);

                                    OnWriteData(filestream, "项目                        数量", false, false, false, 1);
                                    OnWriteData(filestream, ss, false, false, false, 1);
                                    // From here the dish goes through the same weight, spec,
                                    // set-marker, padding and quantity steps as in the whole-order
                                    // loop, giving one dish line per ticket.
                                    String num = zitem[ii]["num"].ToString();
                                    String price = zitem[ii]["price"].ToString();

                                    if (zitem[ii]["weight"] != null)
                                    {
                                        String weight = zitem[ii]["weight"].ToString();
                                        float l = float.Parse(weight);
                                        if (l > 0)
                                        {
                                            num = "" + l;
                                        }

                                    }
                                    String zuofa = zitem[ii]["zuofa"].ToString();
                                    String zname = zitem[ii]["name"].ToString();
                                    String namerest = "";
                                    Object ispr = zitem[ii]["isprint"];
                                    if (ispr != null && !"0".Equals(ispr.ToString()))
                                    {
                                        continue;
                                    }
                                    if (zitem[ii]["isset"] != null)
                                    {
                                        String isset = zitem[ii]["isset"].ToString();
                                        if (isset.Equals("1"))
                                        {
                                            continue;
                                        }
                                    }

                                    if (zitem[ii]["guigename"] != null && !zitem[ii]["guigename"].ToString().Equals(""))
                                    {
                                        zname = zname + "（" + zitem[ii]["guigename"].ToString() + "）";
                                    }
                                    if (zitem[ii]["istaocan"] != null)
                                    {
                                        String taocan = zitem[ii]["istaocan"].ToString();
                                        if (taocan.Equals("0"))
                                        {
                                            zname += "(套)";
                                        }
                                    }
                                    // Same split as in the whole-order loop: at fsize 24 a name
                                    // measuring over 24 keeps its first 12 characters in the
                                    // column, and the rest trails after the quantity.
                                    int nameLen = this.getStringLength(zname);
                                    if (nameLen > fsize)
                                    {
                                        int substrlen = fsize / 2;
                                        namerest = zname.Substring(substrlen, zname.Length - substrlen);

                                        zname = zname.Substring(0, substrlen);
                                    }
                                    int blankLen = fsize - this.getStringLength(zname);
                                    if (blankLen > 0)
                                    {
                                        String bkstr = String.Format("{0,-" + blankLen + "}", "");
                                        zname += bkstr;
                                    }



                                    if (zitem[ii]["unit"] != null && !"".Equals(zitem[ii]["unit"].ToString()))
                                    {
                                        num = num + zitem[ii]["unit"];
                                    }

                                    // The quantity is right-aligned in five columns exactly as in
                                    // the whole-order loop; for example "3份" receives spaces up to
                                    // a measure of five.
                                    int numlen = this.getStringLength(num);
                                    if (numlen <= 5)
                                    {
                                        String bkstr = String.Format("{0,-" + (5 - numlen) + "}", "");
                                        num = bkstr + num;
                                    }
                                    else
                                    {
                                        num = num.Substring(0, Math.Min(5, num.Length));
                                    }
                                    if (ii == zitem.Count - 1)
                                        OnWriteData(filestream, zname + "  " + num + namerest, bold, tall, wide, 1);
                                    else
                                        OnWriteData(filestream, zname + "  " + num + namerest, bold, tall, wide, 1);
                                    if (zuofa != null && !"".Equals(zuofa))
                                    {
                                        OnWriteData(filestream, "    <" + zuofa + ">", false, false, false, 1);
                                    }
                                    // Every per-dish ticket ends with the divider, the order-level
                                    // remark, a cut and a one-second pause. An order with three
                                    // printable dishes therefore gives three cuts and at least
                                    // three seconds of waiting.
                                    OnWriteData(filestream, ss, false, false, false, 1);
                                    String remarkstr = "备注:" + main["remark"] + main["customremark"];
                                    if (remarkstr.Length > 3)
                                        OnWriteData(filestream, remarkstr, true, true, false, 1);
                                    cutPage(filestream);
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                        // This is an explicit close; the enclosing using blocks still dispose the
                        // stream and the handle afterwards.
                        filestream.Close();
                    }
                }
            }

        }
        //以下为支持并口打印机
        private void windowLptPrintPage(string printname, Dictionary<string, object> printer)
        {

            // Parallel-port version of the same two layouts. Every string here carries its own
            // "\n" line endings, and the port is opened by name through LPTControls before either
            // branch runs.
            if (pcontent != null)
            {
                JObject main = (JObject)pcontent["main"];
                string isyici = "0";
                if (pcontent.Keys.Contains("isyicaiyidan"))
                {
                    isyici = (String)pcontent["isyicaiyidan"];
                }
                // Same paper-size table as the USB method, except that psize 80 also sets s14set.
                int psize = int.Parse(printer["psize"].ToString());

                int charpx = psize;
                string ss = "------------------------------------------------";
                // s14set holds spaces that are inserted between each header label and its value
                // and before the quantity column, only when psize is 80; for every other size it
                // is empty.
                String s14set = "";
                if (psize == 58)
                {
                    charpx = 190;
                    ss = "--------------------------------";
                }
                else if (psize == 70)
                {
                    charpx = 250;
                    ss = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    charpx = 260;
                    ss = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    s14set = "                ";
                    charpx = 260;
                }
                // Same font-level mapping as the USB method. Because fontsize is parsed before the
                // port is opened, a bad value throws without touching the printer.
                int fontsize = int.Parse(printer["fontsize"].ToString());
                int fsize = 24;
                bool bold = false;
                bool tall = false;
                bool wide = false;
                if (fontsize != 0)
                {
                    if (fontsize == 3)
                    {
                        tall = true;
                        bold = true;
                        fsize = 20;
                    }
                    else if (fontsize == 2)
                    {
                        tall = true;
                    }
                    else if (fontsize == 1)
                    {
                        bold = true;
                    }
                }
                // The port stays open for every ticket in this call and is closed only after the
                // final pause.
                LPTControls lpt = new LPTControls();
                lpt.Open(printname);
                if (isyici.Equals("0"))
                {
                    // The doubled newline leaves a blank line after the shop name, and likewise
                    // after the table line.
                    lpt.OnWriteData(shopname + "\n\n", false, false, false, 2);
                    String table = main["tablename"].ToString();
                    bool hasChinese = this.HasChinese(table);
                    String serialno = main["serialno"].ToString();
                    try
                    {
                        int sr = System.Convert.ToInt32(serialno);
                        // A numeric serial becomes three zero-padded digits in four columns, as in
                        // the USB method; a non-numeric one is logged and kept.
                        serialno = String.Format("{0,-4:D3}", sr);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("结款小票的打印:" + e.Message);
                    }
                    if (hasChinese)
                    {
                        table = table + " " + serialno;
                    }
                    else
                    {
                        table = table + "号桌 " + serialno;
                    }
                    lpt.OnWriteData(table + "\n\n", true, true, false, 2);
                    String orderno = main["orderno"].ToString();
                    // An order number longer than 14 characters gets fewer leading spaces, and
                    // s14set then widens the gap further when psize is 80.
                    if (orderno.Length > 14)
                    {
                        lpt.OnWriteData("订单编号       " + s14set + main["orderno"].ToString() + "\n", false, false, false, 1);//定单编号
                    }
                    else
                    {
                        lpt.OnWriteData("订单编号          " + s14set + main["orderno"].ToString() + "\n", false, false, false, 1);//定单编号
                    }

                    lpt.OnWriteData("点餐时间             " + s14set + main["addtime"].ToString() + "\n", false, false, false, 1);//下单时间
                    if (main["sctime"].ToString().Length < 3) lpt.OnWriteData("用餐时间                    " + s14set + main["sctime"].ToString() + "\n", false, false, false, 1); else lpt.OnWriteData("用餐时间                " + s14set + main["sctime"].ToString() + "\n", false, false, false, 1);
                    lpt.OnWriteData(ss + "\n", false, false, false, 1);
                    // s14set is inserted before the quantity heading just as it is before the
                    // quantity in the dish lines, so both shift by the same amount.
                    lpt.OnWriteData("项目                        " + s14set + "数量" + "\n", false, false, false, 1);
                    lpt.OnWriteData(ss + "\n", false, false, false, 1);
                    JArray zitem = (JArray)pcontent["zitems"];
                    if (zitem.Count > 0)
                    {
                        for (int ii = 0; ii < zitem.Count; ii++)
                        {
                            // Every entry must carry num, price, name and zuofa here as well,
                            // since they are read before the skip checks.
                            String num = zitem[ii]["num"].ToString();
                            String price = zitem[ii]["price"].ToString();

                            if (zitem[ii]["weight"] != null)
                            {
                                String weight = zitem[ii]["weight"].ToString();
                                float l = float.Parse(weight);
                                if (l > 0)
                                {
                                    num = "" + l;
                                }

                            }
                            String zname = zitem[ii]["name"].ToString();
                            String zuofa = zitem[ii]["zuofa"].ToString();
                            String namerest = "";
                            Object ispr = zitem[ii]["isprint"];
                            if (ispr != null && !"0".Equals(ispr.ToString()))
                            {
                                continue;
                            }
                            if (zitem[ii]["isset"] != null)
                            {
                                String isset = zitem[ii]["isset"].ToString();
                                if (isset.Equals("1"))
                                {
                                    continue;
                                }
                            }

                            if (zitem[ii]["guigename"] != null && !zitem[ii]["guigename"].ToString().Equals(""))
                            {
                                zname = zname + "（" + zitem[ii]["guigename"].ToString() + "）";
                            }
                            if (zitem[ii]["istaocan"] != null)
                            {
                                String taocan = zitem[ii]["istaocan"].ToString();
                                if (taocan.Equals("0"))
                                {
                                    zname += "(套)";
                                }
                            }

                            int nameLen = this.getStringLength(zname);
                            if (nameLen > fsize)
                            {
                                int substrlen = fsize / 2;
                                // At fsize 20 a name measuring over 20 keeps its first 10
                                // characters in the column, and the rest is printed after the
                                // quantity.
                                namerest = zname.Substring(substrlen, zname.Length - substrlen);

                                zname = zname.Substring(0, substrlen);
                            }
                            int blankLen = fsize - this.getStringLength(zname);
                            if (blankLen > 0)
                            {
                                String bkstr = String.Format("{0,-" + blankLen + "}", "");
                                zname += bkstr;
                            }



                            if (zitem[ii]["unit"] != null && !"".Equals(zitem[ii]["unit"].ToString()))
                            {
                                num = num + zitem[ii]["unit"];
                            }
                            int numlen = this.getStringLength(num);
                            if (numlen <= 5)
                            {
                                String bkstr = String.Format("{0,-" + (5 - numlen) + "}", "");
                                num = bkstr + num;
                            }
                            else
                            {
                                num = num.Substring(0, Math.Min(5, num.Length));
                            }
                            // The last entry in the array ends with one newline and every other
                            // entry with two, which leaves a blank line between dishes.
                            if (ii == zitem.Count - 1)
                                lpt.OnWriteData(zname + "  " + s14set + num + namerest + "\n", bold, tall, wide, 1);
                            else
                                lpt.OnWriteData(zname + "  " + s14set + num + namerest + "\n\n", bold, tall, wide, 1);
                            if (zuofa != null && !"".Equals(zuofa))
                            {
                                // A cooking note is followed by a blank line, separating it from
                                // the next dish.
                                lpt.OnWriteData("    <" + zuofa + ">\n\n", false, false, false, 1);
                            }

                        }
                    }


                    // The closing divider follows the dish lines, whether or not any dish printed.
                    lpt.OnWriteData(ss + "\n", false, false, false, 1);
                    String remarkstr = "备注:" + main["remark"] + main["customremark"];
                    // The remark is written without a trailing newline and is followed directly by
                    // the cut.
                    if (remarkstr.Length > 3)
                        lpt.OnWriteData(remarkstr, true, true, false, 1);
                    // The whole-order layout cuts only once, at the end.
                    lpt.CutPaper();
                }
                else
                {
                    // With an empty array nothing is written, but the port has already been opened
                    // and still goes through the pause and close at the end.
                    JArray zitem = (JArray)pcontent["zitems"];
                    if (zitem.Count > 0)
                    {
                        for (int ii = 0; ii < zitem.Count; ii++)
                        {
                            // The per-dish header is identical to the whole-order header and is
                            // rebuilt on every pass, for the dishes that print.
                            if ((zitem[ii]["isprint"] != null && !"0".Equals(zitem[ii]["isprint"].ToString())) || (zitem[ii]["isset"] != null && zitem[ii]["isset"].ToString().Equals("1")))
                            {
                                continue;
                            }
                            lpt.OnWriteData(shopname + "\n\n", false, false, false, 2);
                            String table = main["tablename"].ToString();
                            bool hasChinese = this.HasChinese(table);
                            String serialno = main["serialno"].ToString();
                            try
                            {
                                int sr = System.Convert.ToInt32(serialno);
                                serialno = String.Format("{0,-4:D3}", sr);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("结款小票的打印:" + e.Message);
                            }
                            if (hasChinese)
                            {
                                table = table + " " + serialno;
                            }
                            else
                            {
                                table = table + "号桌 " + serialno;
                            }
                            // The table line is bold and tall and followed by a blank line, as in
                            // the whole-order header.
                            lpt.OnWriteData(table + "\n\n", true, true, false, 2);
                            String ordernoa = main["orderno"].ToString();
                            // Same 14-character threshold as the whole-order header, with s14set
                            // added when psize is 80.
                            if (ordernoa.Length > 14)
                            {
                                lpt.OnWriteData("订单编号       " + s14set + main["orderno"].ToString() + "\n", false, false, false, 1);//定单编号
                            }
                            else
                            {
                                lpt.OnWriteData("订单编号          " + s14set + main["orderno"].ToString() + "\n", false, false, false, 1);//定单编号
                            }
                            lpt.OnWriteData("点餐时间             " + s14set + main["addtime"].ToString() + "\n", false, false, false, 1);//下单时间
                            if (main["sctime"].ToString().Length < 3) lpt.OnWriteData("用餐时间                    " + s14set + main["sctime"].ToString() + "\n", false, false, false, 1); else lpt.OnWriteData("用餐时间                " + s14set + main["sctime"].ToString() + "\n", false, false, false, 1);
                            lpt.OnWriteData(ss + "\n", false, false, false, 1);
                            lpt.OnWriteData("项目                        " + s14set + "数量" + "\n", false, false, false, 1);
                            lpt.OnWriteData(ss + "\n", false, false, false, 1);
                            // The dish fields go through the same weight, spec, set-marker,
                            // padding and quantity steps as in the whole-order loop.
                            String num = zitem[ii]["num"].ToString();
                            String price = zitem[ii]["price"].ToString();

                            if (zitem[ii]["weight"] != null)
                            {
                                String weight = zitem[ii]["weight"].ToString();
                                float l = float.Parse(weight);
                                if (l > 0)
                                {
                                    num = "" + l;
                                }

                            }
                            String zname = zitem[ii]["name"].ToString();
                            String zuofa = zitem[ii]["zuofa"].ToString();
                            String namerest = "";
                            Object ispr = zitem[ii]["isprint"];
                            if (ispr != null && !"0".Equals(ispr.ToString()))
                            {
                                continue;
                            }
                            if (zitem[ii]["isset"] != null)
                            {
                                String isset = zitem[ii]["isset"].ToString();
                                if (isset.Equals("1"))
                                {
                                    continue;
                                }
                            }

                            if (zitem[ii]["guigename"] != null && !zitem[ii]["guigename"].ToString().Equals(""))
                            {
                                zname = zname + "（" + zitem[ii]["guigename"].ToString() + "）";
                            }
                            if (zitem[ii]["istaocan"] != null)
                            {
                                String taocan = zitem[ii]["istaocan"].ToString();
                                if (taocan.Equals("0"))
                                {
                                    zname += "(套)";
                                }
                            }

                            int nameLen = this.getStringLength(zname);

                            // At the normal size a name measuring over 24 keeps its first 12
                            // characters in the column, and the rest follows the quantity.
                            if (nameLen > fsize)
                            {
                                int substrlen = fsize / 2;
                                namerest = zname.Substring(substrlen, zname.Length - substrlen);

                                zname = zname.Substring(0, substrlen);
                            }
                            int blankLen = fsize - this.getStringLength(zname);
                            if (blankLen > 0)
                            {
                                String bkstr = String.Format("{0,-" + blankLen + "}", "");
                                zname += bkstr;
                            }



                            if (zitem[ii]["unit"] != null && !"".Equals(zitem[ii]["unit"].ToString()))
                            {
                                num = num + zitem[ii]["unit"];
                            }

                            int numlen = this.getStringLength(num);
                            if (numlen <= 5)
                            {
                                String bkstr = String.Format("{0,-" + (5 - numlen) + "}", "");
                                num = bkstr + num;
                            }
                            else
                            {
                                num = num.Substring(0, Math.Min(5, num.Length));
                            }
                            // Each ticket holds one dish, so the choice between one and two
                            // newlines depends only on whether this entry is the last in the
                            // array.
                            if (ii == zitem.Count - 1)
                                lpt.OnWriteData(zname + "  " + s14set + num + namerest + "\n", bold, tall, wide, 1);
                            else
                                lpt.OnWriteData(zname + "  " + s14set + num + namerest + "\n\n", bold, tall, wide, 1);
                            if (zuofa != null && !"".Equals(zuofa))
                            {
                                lpt.OnWriteData("    <" + zuofa + ">\n\n", false, false, false, 1);
                            }

                            // Each ticket closes with the divider, the remark and a cut; no pause
                            // is inserted between tickets in this method.
                            lpt.OnWriteData(ss + "\n", false, false, false, 1);

                            String remarkstr = "备注:" + main["remark"] + main["customremark"];
                            if (remarkstr.Length > 3)
                                lpt.OnWriteData(remarkstr, true, true, false, 1);
                            lpt.CutPaper();
                        }
                    }
                }
                // One pause runs after all output, whichever layout ran, before the port is
                // closed.
                Thread.Sleep(1000);
                lpt.Close();
            }

        }
    }
}
