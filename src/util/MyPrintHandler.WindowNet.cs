/*
 * Lays out and prints an order slip on a BeiYang receipt printer through BeiYangOPOS calls, using
 * the order data in the class's pcontent dictionary and its shopname field. Paper width and font
 * size come from the printer settings dictionary and set the x positions, scales, rule line and
 * name wrap width used by every later call. The order then prints either as one slip listing all
 * items, or as one slip per item with the header repeated. Each slip ends with a two-second wait
 * and a status check through getNetStatus. If that check passes the paper is cut; otherwise an
 * exception is thrown.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using PosPrintService;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// The printer dictionary must hold numeric "psize" and "fontsize" entries, or int.Parse
        /// throws. printname is used only for the status check before each cut. Every exception,
        /// including the status one, leaves this method and reaches the caller.
        /// </summary>
        private void windowPrintPage(string printname, Dictionary<string, object> printer)
        {
            // The start and end log lines bracket every call, even when pcontent is null and
            // nothing is sent to the printer.
            Console.WriteLine(DateTime.Now.ToString() + "：printstart");
            if (pcontent != null)
            {
                // main supplies the header fields both layouts read. tablename, serialno, orderno,
                // addtime and sctime are read with ToString, so a missing one throws.
                JObject main = (JObject)pcontent["main"];
                string isyicaiyidan = "0";
                // The LINQ count confirms the key exists before pcontent is indexed, so
                // isyicaiyidan stays "0" when the key is absent. "0" selects the single-slip
                // layout; any other value prints one slip per item.
                if ((from pair in pcontent
                     where pair.Key == "isyicaiyidan"
                     select pair.Value).Count() > 0)
                {
                    isyicaiyidan = (string)pcontent["isyicaiyidan"];
                }
                // textlang is the x scale for the table heading and the remark, and the default y
                // scale for item rows.
                uint textlang = 2;
                // ilen acts as half the printable width in x units: right-aligned text ends at
                // ilen*2, at 12 units per character at scale 1. The sizes 58, 70, 76 and 80 map to
                // 190, 250, 270 and 286. Any other psize keeps ilen equal to the raw number, with
                // textlang 2 and the longest rule line.
                int len = int.Parse(printer["psize"].ToString());
                int ilen = len;
                String line = "------------------------------------------------";
                //纸张长度
                if (len == 58)
                {
                    // The 58 mm case also drops the heading and remark x scale to 1 and uses the
                    // shortest rule line.
                    BeiYangOPOS.POS_SetLineSpacing(30);
                    textlang = 1;
                    ilen = 190;
                    line = "--------------------------------";
                }
                else if (len == 70)
                {
                    textlang = 2;
                    ilen = 250;
                    line = "-----------------------------------------";
                }
                else if (len == 76)
                {
                    textlang = 2;
                    ilen = 270;
                    line = "---------------------------------------------";
                }
                else if (len == 80)
                {
                    textlang = 2;
                    ilen = 286;
                }
                // fontsize picks the item-row scales zx and zy, and mlen, the number of name
                // characters kept on an item's first row. A value of 0, or any value not listed,
                // keeps zx 2, zy textlang and mlen 6. A value of 1 gives 1×1 and 12, 2 gives 2×1
                // and 10, and 3 gives 2×2 and 6.
                int fsize = int.Parse(printer["fontsize"].ToString());
                uint zx = 2, zy = textlang;
                int mlen = 6;
                //字体大小
                if (fsize == 0)
                {
                    
                }
                else if (fsize == 1)
                {
                    zx = 1; zy = 1;
                    mlen = 12;
                }
                else if (fsize == 2)
                {
                    zx = 2; zy = 1;
                    mlen = 10;
                }
                else if (fsize == 3)
                {
                    zx = 2; zy = 2;
                }
                // Spacing is set here for every paper size, so the 58 mm call above ends with the
                // same line spacing of 30.
                BeiYangOPOS.POS_SetRightSpacing(0);
                BeiYangOPOS.POS_SetLineSpacing(30);
                if (isyicaiyidan.Equals("0"))
                {
                    int shopnamelen = getStringLength(shopname);
                    // Centres the shop name: x = ilen - getStringLength(shopname)*6 - 12*textlang.
                    // With 80 mm paper and a length of 4 that is 286 - 24 - 24 = 238. A name too
                    // long for that starts at 0.
                    BeiYangOPOS.POS_S_TextOut(shopname, (uint)Math.Max(0, ilen - shopnamelen * 6 - 12 * (int)textlang), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();


                    // The table heading joins tablename with the serial number.
                    string tablename = main["tablename"].ToString();
                    bool hasChinese = HasChinese(tablename);
                    string serialno = main["serialno"].ToString();
                    try
                    {
                        // A numeric serial is zero-padded to three digits and left-aligned in four
                        // columns: 7 becomes "007 " and 1234 stays "1234". A non-numeric serial
                        // makes Convert throw, and the serial is then kept as written.
                        int serino = Convert.ToInt32(serialno);
                        serialno = string.Format("{0,-4:D3}", serino);
                    }
                    catch (Exception er) {

                    }
                    // A name containing Chinese gets only the serial appended. Other names also
                    // get the 号桌 suffix, so "12" with serial 7 prints as "12号桌 007 ".
                    if (hasChinese)
                    {
                        tablename = tablename + " " + serialno;
                    }
                    else
                    {
                        tablename = tablename + "号桌 " + serialno;
                    }
                    // The (补) marker is appended when pcontent has a non-empty extra entry, unless
                    // the name already contains the marker past its first character.
                    if (tablename.IndexOf("(补)") <= 0 && pcontent.Keys.Contains("extra") && pcontent["extra"] != null && !"".Equals(pcontent["extra"].ToString()))
                    {
                        tablename = tablename + "(补)";
                    }
                    int tablenamelen = getStringLength(tablename);
                    BeiYangOPOS.POS_FeedLine();
                    // The heading x is ilen - length*12 - 12*textlang, clamped at 0, and the
                    // heading is drawn double height in the Chinese font. On 80 mm paper a length
                    // of 10 gives 286 - 120 - 24 = 142.
                    BeiYangOPOS.POS_S_TextOut(tablename, (uint)Math.Max(0, ilen - tablenamelen * 12 - 12 * (int)textlang), textlang, 2, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                    // Each label row prints its label at the left edge and right-aligns the value
                    // so it ends at ilen*2. An order number of length 14 on 80 mm paper starts at
                    // 572 - 168 = 404.
                    BeiYangOPOS.POS_S_TextOut("订单编号", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    int orderlen = getStringLength(main["orderno"].ToString());
                    BeiYangOPOS.POS_S_TextOut(main["orderno"].ToString(), (uint)(ilen * 2 - orderlen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                    BeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    int addtimelen = getStringLength(main["addtime"].ToString());
                    BeiYangOPOS.POS_S_TextOut(main["addtime"].ToString(), (uint)(ilen * 2 - addtimelen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                    BeiYangOPOS.POS_S_TextOut("用餐时间", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    int sctimelen = getStringLength(main["sctime"].ToString());
                    BeiYangOPOS.POS_S_TextOut(main["sctime"].ToString(), (uint)(ilen * 2 - sctimelen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                    BeiYangOPOS.POS_S_TextOut(line, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                    BeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    // The quantity column header sits at (ilen - getpos(1, "数量")*12)*2, matching
                    // the right-aligned quantities below it.
                    BeiYangOPOS.POS_S_TextOut("数量", (uint)((ilen - getpos(1, "数量") * 12) * 2), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                    BeiYangOPOS.POS_S_TextOut(line, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                    // zitems must be present as a JArray. When it is empty, the slip still gets
                    // its header, rule lines, remark and cut.
                    JArray zitem = (JArray)pcontent["zitems"];
                    if (zitem.Count > 0)
                    {
                        for (int i = 0; i < zitem.Count; i++)
                        {
                            
                            // num, price, zuofa and name must be present on every item, or
                            // ToString throws.
                            String number = zitem[i]["num"].ToString();
                            String price = zitem[i]["price"].ToString();
                            // A positive weight replaces the count, so a weight of "1.5" prints as
                            // 1.5. A weight that float.Parse rejects throws and ends the print.
                            if (zitem[i]["weight"] != null)
                            {
                                String strweight = zitem[i]["weight"].ToString();
                                float weight = float.Parse(strweight);
                                if (weight > 0)
                                {
                                    number = "" + weight;
                                }
                            }
                            String zuofa = zitem[i]["zuofa"].ToString();
                            String name = zitem[i]["name"].ToString();
                            object isprint= zitem[i]["isprint"];
                            // An item is skipped when isprint is present and not "0", or when
                            // isset is "1".
                            if (isprint != null && !"0".Equals(isprint.ToString()))
                            {
                                continue;
                            }
                            if (zitem[i]["isset"] != null)
                            {
                                String isset = zitem[i]["isset"].ToString();
                                if (isset.Equals("1")) { 
                                      continue;
                                }
                            }
                            // A non-empty guigename is added in parentheses, and istaocan "0" adds
                            // (套). Both are added before wrapping, so they count toward mlen.
                            if (zitem[i]["guigename"] != null && !zitem[i]["guigename"].ToString().Equals(""))
                            {
                                name = name + "(" + zitem[i]["guigename"].ToString() + ")";
                            }
                            if (zitem[i]["istaocan"] != null)
                            {
                                String istaocan = zitem[i]["istaocan"].ToString();
                                if (istaocan.Equals("0"))
                                {
                                    name += "(套)";
                                }
                            }
                            String nameremain = "";
                            // With mlen 6, a 9-character name prints 6 characters on the quantity
                            // row and the other 3 on the next line. The remainder is never split
                            // again.
                            if (name.Length > mlen)
                            {
                                nameremain = name.Substring(mlen, name.Length - mlen);
                                name = name.Substring(0, mlen);
                            }
                            BeiYangOPOS.POS_S_TextOut(name, 0, zx, zy, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            // The unit is appended before the width is measured, so it counts
                            // toward the right alignment.
                            if (zitem[i]["unit"] != null && !"".Equals(zitem[i]["unit"].ToString()))
                            {
                                number = number + zitem[i]["unit"];
                            }
                            int numberlen = getStringLength(number);
                            // A quantity whose getStringLength is under 6 gets 6 minus that many
                            // spaces in front. For example, a length of 2 gets 4 spaces. Otherwise
                            // a quantity longer than 5 characters is cut to its first 5.
                            if (numberlen < 6)
                            {
                                String padding = String.Format("{0,-" + (6 - numberlen) + "}", "");
                                number = (padding + number);
                            }
                            else
                            {
                                if (number.Length > 5)
                                {
                                    number = number.Substring(0, 5);
                                }
                            }
                            int numbervalen = getStringLength(number);
                            // The quantity x is ilen*2 - length*12*zx, which accounts for
                            // horizontal scaling. On 80 mm paper with zx 2 and a length of 6, it
                            // is 572 - 144 = 428.
                            BeiYangOPOS.POS_S_TextOut(number, (uint)((ilen*2) - (numbervalen * 12*zx)) , zx, zy, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                            if (!nameremain.Equals(""))
                            {
                                BeiYangOPOS.POS_S_TextOut(nameremain, 0, zx, zy, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                BeiYangOPOS.POS_FeedLine();
                            }
                            if (zuofa != null && !"".Equals(zuofa))
                            {
                                // In this layout zuofa prints on its own line, indented four
                                // spaces inside angle brackets, at 2×2 whatever fontsize says.
                                BeiYangOPOS.POS_S_TextOut("    <" + zuofa + ">", 0, 2, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                BeiYangOPOS.POS_FeedLine();
                            }
                        }
                    }
                    BeiYangOPOS.POS_S_TextOut(line, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    BeiYangOPOS.POS_FeedLine();
                    // "备注:" is three characters, so Length > 3 only when remark or customremark
                    // adds text; an absent field adds nothing. The trailing newlines feed blank
                    // paper before the cut.
                    string remark = "备注:" + main["remark"] + main["customremark"];
                    if (remark.Length > 3)
                    {
                        BeiYangOPOS.POS_S_TextOut(remark + "\n\n\n\n\n\n", 0, textlang, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        BeiYangOPOS.POS_FeedLine();
                    }

                    // After a two-second wait the status is checked. A false result throws before
                    // POS_CutPaper, so the slip is left uncut.
                    Thread.Sleep(2000);
                    if (!getNetStatus(printname))
                    {
                        throw new Exception("打印机状态错误");
                    }
                    BeiYangOPOS.POS_CutPaper(1, 30);
                }
                else {
                    // Each printable item gets a complete slip of its own: header, one item row,
                    // remark, status check and cut.
                    JArray zitem = (JArray)pcontent["zitems"];
                    if (zitem.Count > 0)
                    {
                        for (int i = 0; i < zitem.Count; i++)
                        {
                            Console.Write("：打印：" + i);
                            object isprint = zitem[i]["isprint"];
                            // The skip test runs before anything is printed, so a skipped item
                            // produces no slip at all.
                            if ((isprint != null && !"0".Equals(isprint.ToString())) || (zitem[i]["isset"] != null && zitem[i]["isset"].ToString().Equals("1")))
                            {
                                continue;
                            }
                            // The header is rebuilt for every item with the same rules and
                            // positions as the single-slip layout.
                            int shopnamelen = getStringLength(shopname);
                            BeiYangOPOS.POS_S_TextOut(shopname, (uint)Math.Max(0, ilen - shopnamelen * 6 - 12 * (int)textlang), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();


                            string tablename = main["tablename"].ToString();
                            bool hasChinese = HasChinese(tablename);
                            string serialno = main["serialno"].ToString();
                            try
                            {
                                int serino = Convert.ToInt32(serialno);
                                serialno = string.Format("{0,-4:D3}", serino);
                            }
                            catch (Exception er)
                            {
                                // Unlike the single-slip layout, a non-numeric serial is logged
                                // here before it is kept as written.
                                Console.WriteLine("结款小票的打印:"+er.Message);
                            }
                            if (hasChinese)
                            {
                                tablename = tablename + " " + serialno;
                            }
                            else {
                                tablename = tablename + "号桌 " + serialno;
                            }
                            if (tablename.IndexOf("(补)") <= 0 && pcontent.Keys.Contains("extra") && pcontent["extra"] != null && !"".Equals(pcontent["extra"].ToString()))
                            {
                                tablename = tablename + "(补)";
                            }
                            int tablenamelen = getStringLength(tablename);
                            BeiYangOPOS.POS_FeedLine();
                            BeiYangOPOS.POS_S_TextOut(tablename, (uint)Math.Max(0, ilen - tablenamelen * 12 - 12 * (int)textlang), textlang, 2, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                            BeiYangOPOS.POS_S_TextOut("订单编号", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            int orderlen = getStringLength(main["orderno"].ToString());
                            BeiYangOPOS.POS_S_TextOut(main["orderno"].ToString(), (uint)(ilen * 2 - orderlen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                            BeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            int addtimelen = getStringLength(main["addtime"].ToString());
                            BeiYangOPOS.POS_S_TextOut(main["addtime"].ToString(), (uint)(ilen * 2 - addtimelen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                            BeiYangOPOS.POS_S_TextOut("用餐时间", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            int sctimelen = getStringLength(main["sctime"].ToString());
                            BeiYangOPOS.POS_S_TextOut(main["sctime"].ToString(), (uint)(ilen * 2 - sctimelen * 12), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                            BeiYangOPOS.POS_S_TextOut(line, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                            BeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_S_TextOut("数量", (uint)((ilen - getpos(1, "数量") * 12) * 2), 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                            BeiYangOPOS.POS_S_TextOut(line, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                            {
                                {

                                    // The item row follows the same weight, name-decoration, wrap
                                    // and quantity-padding rules as the single-slip layout.
                                    String number = zitem[i]["num"].ToString();
                                    String price = zitem[i]["price"].ToString();
                                    if (zitem[i]["weight"] != null)
                                    {
                                        String strweight = zitem[i]["weight"].ToString();
                                        float weight = float.Parse(strweight);
                                        if (weight > 0)
                                        {
                                            number = "" + weight;
                                        }
                                    }
                                    String zuofa = zitem[i]["zuofa"].ToString();
                                    String name = zitem[i]["name"].ToString();
                                    if (zitem[i]["isset"] != null)
                                    {
                                        String isset = zitem[i]["isset"].ToString();
                                        if (isset.Equals("1"))
                                        {
                                            continue;
                                        }
                                    }
                                    if (zitem[i]["guigename"] != null && !zitem[i]["guigename"].ToString().Equals(""))
                                    {
                                        name = name + "(" + zitem[i]["guigename"].ToString() + ")";
                                    }
                                    if (zitem[i]["istaocan"] != null)
                                    {
                                        String istaocan = zitem[i]["istaocan"].ToString();
                                        if (istaocan.Equals("0"))
                                        {
                                            name += "(套)";
                                        }
                                    }
                                    String nameremain = "";
                                    if (name.Length > mlen)
                                    {
                                        nameremain = name.Substring(mlen, name.Length - mlen);
                                        name = name.Substring(0, mlen);
                                    }
                                    BeiYangOPOS.POS_S_TextOut(name, 0, zx, zy, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                                    if (zitem[i]["unit"] != null && !"".Equals(zitem[i]["unit"].ToString()))
                                    {
                                        number = number + zitem[i]["unit"];
                                    }
                                    int numberlen = getStringLength(number);
                                    if (numberlen < 6)
                                    {
                                        String padding = String.Format("{0,-" + (6 - numberlen) + "}", "");
                                        number = (padding + number);
                                    }
                                    else
                                    {
                                        if (number.Length > 5)
                                        {
                                            number = number.Substring(0, 5);
                                        }
                                    }
                                    int numbervalen = getStringLength(number);
                                    BeiYangOPOS.POS_S_TextOut(number, (uint)((ilen * 2) - (numbervalen * 12 * zx)), zx, zy, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                    BeiYangOPOS.POS_FeedLine();
                                    if (!nameremain.Equals(""))
                                    {
                                        BeiYangOPOS.POS_S_TextOut(nameremain, 0, zx, zy, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                        BeiYangOPOS.POS_FeedLine();
                                    }
                                    if (zuofa != null && !"".Equals(zuofa))
                                    {
                                        // In this layout zuofa prints at 1×1 instead of 2×2.
                                        BeiYangOPOS.POS_S_TextOut("    <" + zuofa + ">", 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                        BeiYangOPOS.POS_FeedLine();
                                    }
                                }
                                BeiYangOPOS.POS_S_TextOut(line, 0, 1, 1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                BeiYangOPOS.POS_FeedLine();
                                string remark = "备注:" + main["remark"] + main["customremark"];
                                if (remark.Length > 3)
                                {
                                    // This remark gets four trailing newlines instead of six.
                                    BeiYangOPOS.POS_S_TextOut(remark + "\n\n\n\n", 0, textlang, 2, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                    BeiYangOPOS.POS_FeedLine();
                                }
                                Thread.Sleep(2000);
                                // The status is checked before each item's cut. A failure throws
                                // inside the loop, so the current slip stays uncut and later items
                                // are not printed.
                                if (!getNetStatus(printname))
                                {
                                    throw new Exception("打印机状态错误");
                                }
                                BeiYangOPOS.POS_CutPaper(1, 30);
                            }
                        }
                    }
                }
                
                

            }
            Console.WriteLine(DateTime.Now.ToString() + "：printEND");
        }
    }
}
