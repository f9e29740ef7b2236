/*
 * Prints a kitchen order ticket for the order held in the shared pcontent object by sending text,
 * line feeds and a paper cut through the static PosPrintService.ComBeiYangOPOS API. The layout
 * comes from the printer settings: paper width ("psize") sets the usable width, the divider length
 * and the header font multiplier, and "fontsize" sets the dish font width, height and how many
 * characters of a dish name fit before it wraps. Each line is built by placing text at an x offset
 * with POS_S_TextOut and then ending it with POS_FeedLine. When "isyicaiyidan" is "0" or absent,
 * the whole order goes on one ticket; otherwise each printable dish gets its own ticket with a
 * full header, cut separately.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Drawing.Printing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;

using log4net;
using System.Threading;
using System.Windows.Forms;


namespace MilaLin.util
{
    partial class MyPrintHandler 
    {
        /// <summary>
        /// Writes only the start and end log lines when pcontent is null. Otherwise it reads
        /// pcontent["main"], pcontent["zitems"] and the shopname field, and it reads the printer
        /// dictionary's "psize" and "fontsize" entries. A missing required key, or a "psize" or
        /// "fontsize" that int.Parse rejects, throws out of this method because nothing here
        /// catches it.
        /// </summary>
        private void windowComPrintPage(string printname, Dictionary<string, object> printer)
        {
            Console.WriteLine(DateTime.Now.ToString() + "：printstart");
            if (pcontent != null)
            {
                // The cast throws if "main" holds something other than a JSON object. Every header
                // line below reads its fields from this object.
                JObject main=(JObject)pcontent["main"];

                // Defaults to "0", which is the single-ticket layout, when pcontent has no
                // "isyicaiyidan" key. Any other value selects one ticket per dish.
                string isyicaiyidan = "0";
                if (pcontent.Keys.Contains("isyicaiyidan"))
                {
                    isyicaiyidan = ((string)(pcontent["isyicaiyidan"])); 
                }

                // Any paper width not matched below keeps these defaults: a font multiplier of 2,
                // a usable width equal to psize itself (for example 100 for psize 100) and the
                // 48-dash divider.
                uint fonttimes = 2;
                int psize=int.Parse(printer["psize"].ToString());
                int maxwei = psize;

                string gengexian = "------------------------------------------------";
                if (psize == 58)
                {
                    // Only the 58 width gets the smaller multiplier of 1 and the 32-dash divider.
                    // The line spacing is set to 30 again below for every width.
                    PosPrintService.ComBeiYangOPOS.POS_SetLineSpacing(30);
                    fonttimes = 1;
                    maxwei = 190;
                    gengexian = "--------------------------------";
                }
                else if (psize == 70)
                {
                    fonttimes = 2;
                    maxwei = 250;
                    gengexian = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    fonttimes = 2;
                    maxwei = 270;
                    gengexian = "---------------------------------------------";
                }
                else if (psize == 80)
                {
                    fonttimes = 2;
                    // The 80 width keeps the 48-dash default divider and changes only the usable
                    // width.
                    maxwei = 286;
                }

                //字体大小设置
                int fontsize = int.Parse(printer["fontsize"].ToString());
                // wask is the width multiplier and height is the height multiplier for dish name
                // and quantity lines, and tothlen is the name length at which a name wraps.
                // fontsize 1 gives 1x1 and 12 characters, 2 gives 2x1 and 10, 3 gives 2x2 and 6.
                // Any other value keeps width 2, height equal to fonttimes and 6 characters.
                uint wask = 2; uint height = fonttimes; int tothlen = 6;
                if (fontsize == 1)
                {
                    wask = 1;
                    height = 1;
                    tothlen = 12;
                }
                else if (fontsize == 2)
                {
                    wask = 2;
                    height = 1;
                    tothlen = 10;
                }
                else if (fontsize == 3)
                {
                    wask = 2;
                    height = 2;
                }

                // Sets right spacing and line spacing once before either layout starts, so both
                // branches print with the same spacing.
                PosPrintService.ComBeiYangOPOS.POS_SetRightSpacing(0);
                PosPrintService.ComBeiYangOPOS.POS_SetLineSpacing(30);

                // Single-ticket layout: one header, every printable dish listed under it, then one
                // remark block and one cut.
                if (isyicaiyidan.Equals("0"))
                {
                    int shopnameLen=getStringLength(shopname);
                    // The shop name goes at max(0, maxwei - length*6 - 12*fonttimes). On 58 paper
                    // with getStringLength returning 10, that is 190 - 60 - 12 = 118. Math.Max
                    // keeps a long name at x 0 instead of a negative offset.
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(shopname, (uint)Math.Max(0, maxwei - shopnameLen * 6 - 12 * (int)fonttimes), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                    string tableremark = main["tablename"].ToString();
                    bool hasChinese = HasChinese(tableremark);
                    string xiaohao = main["serialno"].ToString();

                    try
                    {
                        // Converts an integer serial number to at least three zero-padded digits
                        // and left-aligns it in four columns, so 7 becomes "007 ". A value that
                        // Convert.ToInt32 rejects is logged and printed unchanged.
                        int xiaoh = Convert.ToInt32(xiaohao);
                        xiaohao = string.Format("{0,-4:D3}", xiaoh);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("结款小票的打印:" + ex.Message);
                    }

                    // Which suffix is added depends on HasChinese: a table name for which it
                    // returns true gets only a space and the serial, and any other name gets "号桌 "
                    // added first. For example "12" becomes "12号桌 007 ".
                    if (hasChinese)
                    {
                        tableremark = tableremark + " " + xiaohao;
                    }
                    else
                    {
                        tableremark = tableremark + "号桌 " + xiaohao;
                    }
                    // Adds the "(补)" mark when pcontent carries a non-empty "extra" value, unless
                    // IndexOf already finds "(补)" past position 0.
                    if (tableremark.IndexOf("(补)") <= 0 && pcontent.Keys.Contains("extra") && (pcontent["extra"] != null && !"".Equals(pcontent["extra"].ToString())))
                    {
                        tableremark += "(补)";

                    }

                    int tableremarklen = getStringLength(tableremark);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                    // The table line is printed with the Chinese font type at width fonttimes and
                    // height 2. Its x offset uses 12 per length unit, twice the shop name's 6, and
                    // is clamped at zero.
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(tableremark, (uint)Math.Max(0, maxwei - tableremarklen * 12 - 12 * (int)fonttimes), fonttimes, 2, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();


                    //打印订单编号和时间
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut("订单编号", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                    int ordernoLen = getStringLength(main["orderno"].ToString());

                    // Right-aligns the order number against maxwei*2. On 80 paper with a length of
                    // 16, x = 572 - 192 = 380. This offset has no clamp, so a value wider than
                    // maxwei*2/12 units makes the int negative, and the unchecked uint cast then
                    // turns it into a very large value.
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["orderno"].ToString(), (uint)((maxwei * 2) - ordernoLen * 12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                    int addtimeLen = getStringLength(main["addtime"].ToString());

                    // The order time is right-aligned with the same maxwei*2 - length*12 rule as
                    // the order number.
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["addtime"].ToString(), (uint)((maxwei * 2) - addtimeLen * 12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut("用餐时间", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                    int sctimeLen = getStringLength(main["sctime"].ToString());

                    // The meal time follows the same right-aligned rule.
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["sctime"].ToString(), (uint)((maxwei * 2) - sctimeLen * 12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                    //打印第一行分割线
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(gengexian, 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();


                    //打印项目和数量
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                    // Places the quantity column heading at (maxwei - getpos(1, "数量")*12)*2, so it
                    // is measured against the same doubled width as the right-aligned values.
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut("数量", (uint)((maxwei - getpos(1, "数量") * 12) * 2), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                    //打印第二行分割线
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(gengexian, 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                    // The cast yields null if "zitems" is absent, and Count then throws, so every
                    // order needs a dish array.
                    JArray zitems=(JArray)(pcontent["zitems"]);
                    if (zitems.Count > 0)
                    {
                        for (int i = 0; i < zitems.Count; i++)
                        {
                            // "num" and "price" must exist on every dish because ToString is
                            // called on them directly. The price is read here but not printed in
                            // this layout.
                            string num = zitems[i]["num"].ToString();
                            string price = zitems[i]["price"].ToString();

                            // A positive weight replaces the count as the quantity, formatted from
                            // the float. A weight that float.Parse rejects throws out of the
                            // method, and a weight of zero or less keeps the original count.
                            if ((zitems[i]["weight"]) != null)
                            {
                                string strweight = zitems[i]["weight"].ToString();
                                float weight = float.Parse(strweight);
                                if (weight > 0.0f)
                                {
                                    num = weight + "";
                                }
                            }

                            // "zuofa" and "name" are required keys; a missing one makes ToString
                            // throw on a null token.
                            string zuofa = zitems[i]["zuofa"].ToString();
                            string name = zitems[i]["name"].ToString();
                            object isprint = zitems[i]["isprint"];
                            // Skips a dish whose "isprint" exists and is anything but "0". A dish
                            // without the key is printed.
                            if (isprint != null && !"0".Equals(isprint.ToString()))
                            {
                                continue;
                            }
                            // Skips dishes whose "isset" is "1", so they take no line on the
                            // ticket.
                            if (zitems[i]["isset"] != null)
                            {
                                string isset = zitems[i]["isset"].ToString();
                                if (isset.Equals("1"))
                                {
                                    continue;
                                }
                            }
                            // Appends a non-empty "guigename" in parentheses. This happens before
                            // the wrap check, so it counts toward tothlen.
                            if (zitems[i]["guigename"] != null && !zitems[i]["guigename"].ToString().Equals(""))
                            {
                                name = name + "(" + zitems[i]["guigename"].ToString() + ")";
                            }
                            //判断是不是套餐
                            if (zitems[i]["istaocan"] != null)
                            {
                                string istaocan = zitems[i]["istaocan"].ToString();
                                if (istaocan.Equals("0"))
                                {
                                    name += "(套)";
                                }
                            }

                            // The wrap splits on character count (string.Length), not on
                            // getStringLength. With tothlen 6, "宫保鸡丁(大份)" prints "宫保鸡丁(大" on the
                            // first line and "份)" on the next. The remainder is printed whole and
                            // is not split again.
                            string nameremain = "";
                            if (name.Length > tothlen)
                            {
                                nameremain = name.Substring(tothlen, name.Length - tothlen);
                                name = name.Substring(0, tothlen);
                            }

                            //打印名字
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(name, 0, wask, height, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);


                            // A non-empty unit is appended to the quantity text before width is
                            // measured, so "2" with unit "份" becomes "2份".
                            if ((zitems[i]["unit"]) != null && !"".Equals(zitems[i]["unit"].ToString()))
                            {
                                num += zitems[i]["unit"];
                            }

                            //打印单位和数量
                            int numlen = getStringLength(num);
                            // Left-pads short quantities with 6 - numlen spaces: the "{0,-n}"
                            // pattern applied to an empty string yields n spaces. If
                            // getStringLength("2份") is 3, the result is "   2份".
                            if (numlen < 6)
                            {
                                string pattern = "{0,-" + (6 - numlen) + "}";

                                string padding = String.Format(pattern, "");


                                num = padding + num;
                            }
                            else
                            {
                                // Quantities measuring 6 or more keep only their first five
                                // characters. Text whose measured width is at least 6 but whose
                                // Length is 5 or less is left whole.
                                if (num.Length > 5)
                                {
                                    num = num.Substring(0, 5);
                                }
                            }


                            //打印数量 

                            int builen = getStringLength(num);
                            // Right-aligns the quantity at maxwei*2 - builen*12*wask, so wider
                            // fonts move it further left. On 80 paper with wask 2 and builen 6, x
                            // = 572 - 144 = 428.
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(num, (uint)(maxwei * 2 - builen * 12 * wask), wask, height, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            // This feed ends the line that holds both the name and the quantity.
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();



                            //打印剩余菜
                            if (!nameremain.Equals(""))
                            {
                                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(nameremain, 0, wask, height, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                            }

                            //打印做法
                            if (!(zuofa == null || "".Equals(zuofa)))
                            {
                                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("    <" + zuofa + ">", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                            }

                        }

                    }
                    //打印最后一行分割线
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(gengexian, 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();




                    // A missing "remark" or "customremark" token adds nothing to the
                    // concatenation, so Length above 3 means at least one of them has text beyond
                    // the three-character "备注:" prefix.
                    string remark = "备注:" + main["remark"] + main["customremark"];
                    if (remark.Length > 3)
                    {
                        // The remark prints at width fonttimes and height 2, and the six trailing
                        // newlines feed blank paper before the cut.
                        PosPrintService.ComBeiYangOPOS.POS_S_TextOut(remark + "\n\n\n\n\n\n", 0, fonttimes, 2, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                    }

                    // Blocks the calling thread for one second between the last text and the cut.
                    Thread.Sleep(1000);

                    PosPrintService.ComBeiYangOPOS.POS_CutPaper(1, 30);
                }
                else
                {

                    // One-ticket-per-dish layout: the loop repeats the shop, table, time and
                    // column header for every dish that passes the filter, then prints that dish,
                    // the remark and a cut.
                    JArray zitems = (JArray)(pcontent["zitems"]);
                    if (zitems.Count > 0)
                    {
                        for (int i = 0; i < zitems.Count; i++)
                        {
                            // Logs the index of each dish as it is visited, including dishes that
                            // are then skipped.
                            Console.Write("：打印：" + i);
                            object isprint = zitems[i]["isprint"];
                            // This skip comes before the header is printed, so a dish that is
                            // already printed, or a set part (isset "1"), produces no ticket.
                            if ((isprint != null && !"0".Equals(isprint.ToString())) || (zitems[i]["isset"] != null && zitems[i]["isset"].ToString().Equals("1")))
                            {
                                continue;
                            }
                            // The header block below is identical to the single-ticket header and
                            // uses the same offset formulas, so a layout change has to be made in
                            // both places.
                            int shopnameLen = getStringLength(shopname);
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(shopname, (uint)Math.Max(0, maxwei - shopnameLen * 6 - 12 * (int)fonttimes), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                            string tableremark = main["tablename"].ToString();
                            bool hasChinese = HasChinese(tableremark);
                            string xiaohao = main["serialno"].ToString();

                            try
                            {
                                int xiaoh = Convert.ToInt32(xiaohao);
                                xiaohao = string.Format("{0,-4:D3}", xiaoh);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("结款小票的打印:" + ex.Message);
                            }

                            if (hasChinese)
                            {
                                tableremark = tableremark + " " + xiaohao;
                            }
                            else
                            {
                                tableremark = tableremark + "号桌 " + xiaohao;
                            }
                            if (tableremark.IndexOf("(补)") <= 0 && pcontent.Keys.Contains("extra") && (pcontent["extra"] != null && !"".Equals(pcontent["extra"].ToString())))
                            {
                                tableremark += "(补)";

                            }

                            int tableremarklen = getStringLength(tableremark);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(tableremark, (uint)Math.Max(0, maxwei - tableremarklen * 12 - 12 * (int)fonttimes), fonttimes, 2, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();


                            //打印订单编号和时间
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("订单编号", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            int ordernoLen = getStringLength(main["orderno"].ToString());

                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["orderno"].ToString(), (uint)((maxwei * 2) - ordernoLen * 12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            int addtimeLen = getStringLength(main["addtime"].ToString());

                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["addtime"].ToString(), (uint)((maxwei * 2) - addtimeLen * 12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("用餐时间", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            int sctimeLen = getStringLength(main["sctime"].ToString());

                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["sctime"].ToString(), (uint)((maxwei * 2) - sctimeLen * 12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                            //打印第一行分割线
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(gengexian, 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();


                            //打印项目和数量
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("数量", (uint)((maxwei - getpos(1, "数量") * 12) * 2), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                            //打印第二行分割线
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(gengexian, 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();


                            // From here on the dish fields are read and formatted by the same
                            // rules as the single-ticket list, including the weight, spec,
                            // set-meal and wrap handling.
                            string num = zitems[i]["num"].ToString();
                            string price = zitems[i]["price"].ToString();

                            if ((zitems[i]["weight"]) != null)
                            {
                                string strweight = zitems[i]["weight"].ToString();
                                float weight = float.Parse(strweight);
                                if (weight > 0.0f)
                                {
                                    num = weight + "";
                                }
                            }

                            string zuofa = zitems[i]["zuofa"].ToString();
                            string name = zitems[i]["name"].ToString();
                            if (zitems[i]["isset"] != null)
                            {
                                string isset = zitems[i]["isset"].ToString();
                                if (isset.Equals("1"))
                                {
                                    continue;
                                }
                            }
                            if (zitems[i]["guigename"] != null && !zitems[i]["guigename"].ToString().Equals(""))
                            {
                                name = name + "(" + zitems[i]["guigename"].ToString() + ")";
                            }
                            //判断是不是套餐
                            if (zitems[i]["istaocan"] != null)
                            {
                                string istaocan = zitems[i]["istaocan"].ToString();
                                if (istaocan.Equals("0"))
                                {
                                    name += "(套)";
                                }
                            }

                            string nameremain = "";
                            if (name.Length > tothlen)
                            {
                                nameremain = name.Substring(tothlen, name.Length - tothlen);
                                name = name.Substring(0, tothlen);
                            }

                            //打印名字
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(name, 0, wask, height, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            // Unit, padding and truncation follow the same rules as the
                            // single-ticket quantity column.
                            if ((zitems[i]["unit"]) != null && !"".Equals(zitems[i]["unit"].ToString()))
                            {
                                num += zitems[i]["unit"];
                            }

                            //打印单位和数量
                            int numlen = getStringLength(num);
                            if (numlen < 6)
                            {
                                string pattern = "{0,-" + (6 - numlen) + "}";

                                string padding = String.Format(pattern, "");


                                num = padding + num;
                            }
                            else
                            {
                                if (num.Length > 5)
                                {
                                    num = num.Substring(0, 5);
                                }
                            }


                            //打印数量 

                            int builen = getStringLength(num);
                            // The quantity uses the same right-aligned offset as in the
                            // single-ticket list.
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(num, (uint)(maxwei * 2 - builen * 12 * wask), wask, height, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();



                            //打印剩余菜
                            if (!nameremain.Equals(""))
                            {
                                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(nameremain, 0, wask, height, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                            }

                            //打印做法
                            if (!(zuofa == null || "".Equals(zuofa)))
                            {
                                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("    <" + zuofa + ">", 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                            }

                            //打印最后一行分割线
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(gengexian, 0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();




                            // The order-level remark is repeated on every dish ticket.
                            string remark = "备注:" + main["remark"] + main["customremark"];
                            if (remark.Length > 3)
                            {
                                // This layout feeds four blank lines after the remark, where the
                                // single-ticket layout feeds six.
                                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(remark + "\n\n\n\n", 0, fonttimes, 2, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                            }

                            Thread.Sleep(1000);

                            // Cuts after each dish, so an order with three printable dishes yields
                            // three separate tickets, each preceded by a one-second pause.
                            PosPrintService.ComBeiYangOPOS.POS_CutPaper(1, 30);

                            // Logs the possibly truncated name printed on this ticket, together
                            // with its index.
                            Console.Write(name + "：打印：" + i);


                        }
                    }

                }
            }

            // The end marker is written on every call, including the one where pcontent is null.
            Console.WriteLine(DateTime.Now.ToString() + "：printEND");
        }
    }
}
