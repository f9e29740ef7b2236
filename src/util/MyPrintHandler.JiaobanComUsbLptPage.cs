/*
 * Prints a shift-handover receipt from the shared pcontent dictionary and shopname field, in four
 * ways: COM through static ComBeiYangOPOS calls placed by absolute x positions, USB and LPT
 * through OnWriteData with lines padded by spaces, and a GDI+ PrintPage handler that draws onto a
 * page. Every path prints the same order: shop name, title, optional date, four cash amounts, then
 * the payways array. Payways whose id is "3" are held back and printed after a separator. The COM
 * and USB paths then print todaySalesList; the LPT path prints only its heading. Each method does
 * nothing when pcontent is null, and the device paths end by cutting the paper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json.Linq;
using MilaLin.util;
using System.Threading;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        #region 小票汇总打印

        /// <summary>
        /// Sends the report to a COM printer through ComBeiYangOPOS, where every text call carries
        /// its own x offset, so columns come from arithmetic on pageSize rather than from padding
        /// with spaces. The printer argument must hold a "psize" entry parsable as an int, or
        /// int.Parse throws before anything is printed.
        /// </summary>
        private void jiaobanComPrintPage(string printname, Dictionary<string, Object> printer)
        {
            if (pcontent != null)
            {
                // fzsize is passed as a scale argument to the title only; it drops to 1 for 58
                // paper.
                UInt32 fzsize = 2;
                int psize = int.Parse(printer["psize"].ToString());
                int pageSize = psize;
                string pageline = "------------------------------------------------";
                // Maps paper width to a layout width and a separator length: 58→190 with 32
                // dashes, 70→250 with 41, 76→270 with 45, and 80→286 keeping the 48-dash default.
                // Any other psize keeps its own value as pageSize, e.g. psize 60 gives pageSize 60
                // with 48 dashes.
                if (psize == 58)
                {
                    fzsize = 1;
                    PosPrintService.ComBeiYangOPOS.POS_SetLineSpacing(30);
                    pageSize = 190;
                    pageline = "--------------------------------";
                }
                else if (psize == 70)
                {
                    fzsize = 2;
                    pageSize = 250;
                    pageline = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    fzsize = 2;
                    pageSize = 270;
                    pageline = "---------------------------------------------";
                }
                else if (psize == 80)
                {
                    fzsize = 2;
                    pageSize = 286;
                }
                // Spacing is set before any text, and line spacing is set again here for every
                // width, so the 58 branch's own call is repeated.
                PosPrintService.ComBeiYangOPOS.POS_SetRightSpacing(0);
                PosPrintService.ComBeiYangOPOS.POS_SetLineSpacing(30);
                int shopnamelen = getStringLength(this.shopname);
                // The shop name's x offset shrinks by 6 per unit of getStringLength; with pageSize
                // 190 and a length of 8 it starts at 190 - 48 = 142.
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(this.shopname, (uint)(pageSize - (shopnamelen * 6)), 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                string title = "交班小票\n";
                int titlelen = getStringLength(title);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                // The title string carries its own newline and is offset with a factor of 12 per
                // unit of length instead of the 6 used for the shop name.
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(title, (uint)(pageSize - (titlelen * 12)), fzsize, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                // The date line is optional; without an "sdate" key the report goes straight to
                // the amounts.
                if (pcontent.ContainsKey("sdate"))
                {
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pcontent["sdate"].ToString(), (uint)(pageSize - (getStringLength(pcontent["sdate"].ToString()) * 6)), 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                }
                // Each amount row is a bold label at x 0 followed by its value at (pageSize - 48)
                // * 2, e.g. (190 - 48) * 2 = 284 on 58 paper and (286 - 48) * 2 = 476 on 80 paper.
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("班前现金金额", 0, 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);
                // Concatenating with "" turns a null value into an empty string, which float.Parse
                // rejects, so a missing or non-numeric amount throws here, outside any try, and
                // the receipt is never cut. "F2" gives two decimals, e.g. 12.5 → "12.50"; parsing
                // follows the current culture.
                string overplus = (float.Parse("" + pcontent["overplus"]).ToString("F2"));
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(overplus + "元\n", (uint)((pageSize - 48) * 2), 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);

                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("备用金", 0, 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);
                string pettycash = (float.Parse("" + pcontent["pettycash"]).ToString("F2"));
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pettycash + "元\n", (uint)((pageSize - 48) * 2), 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("本班现金余额", 0, 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);
                string xianjin = (float.Parse("" + pcontent["xianjin"]).ToString("F2"));
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(xianjin + "元\n", (uint)((pageSize - 48) * 2), 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);

                // The revenue label ends in a newline, so its value prints on the following line
                // at the amount column.
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("本班营收（不包含会员卡消费）\n", 0, 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);
                string  yingshou= (float.Parse("" + pcontent["totalmoney"]).ToString("F2"));
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut( yingshou + "元\n", (uint)((pageSize - 48) * 2), 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);

                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                // Reading "payways" is outside the try block, so a missing key or a value that is
                // not a JArray throws out of the method.
                JArray payways = (JArray)pcontent["payways"];
                String yuechongname = "";
                String yuechongpayway = "";
                if(payways.Count>0)
                {
                    
                    for (int i = 0; i < payways.Count; i++)
                    {
                        JToken item = payways[i];
                        // Ids are compared as strings, so only an id whose text is exactly "3" is
                        // held back.
                        if (item["id"].ToString() != "3")
                        {
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("——" + item["payway"].ToString(), 0, 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            string money = (float.Parse("" + item["money"]).ToString("F2"));
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(money + "元", (uint)((pageSize - 48) * 2), 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                        }else
                        {
                            // Each id-"3" entry overwrites the previous one, so only the last such
                            // entry is printed.
                            yuechongname = "—" + item["payway"].ToString();
                            string money = item["money"].ToString();
                            yuechongpayway = (float.Parse(money).ToString("F2"));
                        }
                    }

                }
                // The held-back entry is printed only when one was found, under a dashed line
                // sized for the paper.
                if (yuechongname != "")
                {
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pageline + "\n", 0, 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut("—" + yuechongname+"消费", 0, 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(yuechongpayway+"元\n", (uint)((pageSize - 48) * 2), 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }

                // Two blank lines separate the payment section from the sales list.
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("\n\n", 0, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // Any failure in the sales list (missing key, wrong type, unparsable number) is
                // swallowed, so rows already sent stay on paper and the feeds and cut below still
                // run.
                try
                {
                    JArray todaySalesList = (JArray)pcontent["todaySalesList"];
                    if (todaySalesList.Count > 0)
                    {
                        string salelentitle = "今日销量（菜品数量/金额）\n";
                        int salelentitlelen = getStringLength(salelentitle);
                        PosPrintService.ComBeiYangOPOS.POS_S_TextOut(salelentitle, (uint)(pageSize - (salelentitlelen * 6)), 1, 2, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        PosPrintService.ComBeiYangOPOS.POS_FeedLine();

                        PosPrintService.ComBeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        // Column x offsets cast the fraction to uint before doubling: for pageSize
                        // 190, 190 * 0.4 = 76 → 152, 190 * 0.64 = 121.6 → 121 → 242, 190 * 0.82 =
                        // 155.8 → 155 → 310.
                        PosPrintService.ComBeiYangOPOS.POS_S_TextOut("正常(数量)", (uint)(pageSize * 0.4) * 2, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        PosPrintService.ComBeiYangOPOS.POS_S_TextOut("退(数量)", (uint)(pageSize * 0.64) * 2, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        PosPrintService.ComBeiYangOPOS.POS_S_TextOut("金额\n", (uint)(pageSize * 0.82) * 2, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);


                        PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                        for (int i = 0; i < todaySalesList.Count; i++)
                        {
                            JToken item = todaySalesList[i];
                            string name = item["name"].ToString();
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(name, 0, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            string proUnit = item["proUnit"].ToString();
                            string count = item["count"].ToString();
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(count + proUnit, (uint)(pageSize * 0.4) * 2, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            // The third column shows expCount when it parses above zero, and
                            // otherwise falls back to expWeight, both suffixed with the item's
                            // unit.
                            if (float.Parse(item["expCount"] + "") > 0)
                            {
                                string exocount = item["expCount"].ToString();
                                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(exocount + proUnit, (uint)(pageSize * 0.64) * 2, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            }
                            else
                            {
                                string exocount = item["expWeight"].ToString();
                                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(exocount + proUnit, (uint)(pageSize * 0.64) * 2, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                            }
                            string price = item["multPrice"].ToString();
                            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(price + "元\n", (uint)(pageSize * 0.82) * 2, 1, 1, (PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD), PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                        }


                    }
                }
                catch { }
                // Six line feeds push the last printed line clear of the cutter before cutting.
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                // The one-second pause comes before the cut in this path, whereas the USB and LPT
                // paths pause after cutting.
                System.Threading.Thread.Sleep(1000);
                PosPrintService.ComBeiYangOPOS.POS_CutPaper(0, 100);
            }
        }

        /// <summary>
        /// Writes the report to a USB printer found by device id through a FileStream over the
        /// handle. The layout is built from text: labels are padded with spaces and amounts are
        /// right-aligned with "{0,8}". Of the paper-width values computed below, the code reads
        /// only pageline.
        /// </summary>
        private void jiaobanUsbPrintPage(string printname, Dictionary<string, Object> printer)
        {
            if (pcontent != null)
            {
                Dictionary<string, Object> ddata = pcontent;
                UInt32 fzsize = 2;
                int psize = int.Parse(printer["psize"].ToString());
                int pageSize = psize;
                // Separator lengths here are 58→32 dashes, 70→41, 76→40, and 48 for 80 or any
                // other width.
                string pageline = "------------------------------------------------";
                if (psize == 58)
                {
                    fzsize = 1;
                    pageSize = 190;
                    pageline = "--------------------------------";
                }
                else if (psize == 70)
                {
                    fzsize = 2;
                    pageSize = 250;
                    pageline = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    fzsize = 2;
                    pageSize = 260;
                    pageline = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    fzsize = 2;
                    pageSize = 260;
                }
                // Both using blocks dispose the stream and then the handle, even when a parse
                // error below throws.
                using (var handle = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
                using (System.IO.FileStream stream = new System.IO.FileStream(handle, System.IO.FileAccess.ReadWrite))
                {
                    // The last OnWriteData argument is 2 for the header lines, 1 for the body
                    // rows, and 3 for the revenue total.
                    OnWriteData(stream, shopname, false, false, false, 2);
                    OnWriteData(stream, "交班小票", true, true, false, 2);
                    if (pcontent.ContainsKey("sdate"))
                    {
                        OnWriteData(stream, pcontent["sdate"].ToString(), false, false, false, 2);
                    }
                    
                    string overplus = (float.Parse("" + pcontent["overplus"]).ToString("F2"));
                    // "{0,8}" right-aligns the amount in eight characters, e.g. "12.50" → "
                    // 12.50", so values line up after the fixed-width labels.
                    overplus = string.Format("{0,8}", overplus == null ? "" : overplus);
                    string pettycash = (float.Parse("" + pcontent["pettycash"]).ToString("F2"));
                    pettycash = string.Format("{0,8}", pettycash == null ? "" : pettycash);
                    // The labels are padded with trailing spaces to differing lengths so their
                    // amounts start in the same column.
                    OnWriteData(stream, "班前现金金额            " + overplus, false, true, false, 1);
                    OnWriteData(stream, "备用金                  " + pettycash, false, true, false, 1);
                    string xianjin = (float.Parse("" + pcontent["xianjin"]).ToString("F2"));
                    xianjin = string.Format("{0,8}", xianjin);
                    OnWriteData(stream, "本班现金余额            " + xianjin, false, true, false, 1);
                    OnWriteData(stream, "本班营收（不包含会员卡消费）", false, true, false, 1);
                    string totalmoney= (float.Parse("" + pcontent["totalmoney"]).ToString("F2"));
                    // The revenue total is written on its own line after its label instead of
                    // beside it.
                    OnWriteData(stream, totalmoney, false, true, false, 3);
                    JArray payways = (JArray)pcontent["payways"];
                    String yuechongname = "";
                    String yuechongpayway = "";
                    if (payways.Count > 0)
                    {

                        for (int i = 0; i < payways.Count; i++)
                        {
                            JToken item = payways[i];
                            if (item["id"].ToString() != "3")
                            {
                                string payway = "—" + item["payway"].ToString();
                                string money = item["money"].ToString();
                                int paywaylen = getStringLength(payway);
                                // Names shorter than 16 by getStringLength are padded to 16; e.g.
                                // length 6 gets "{0,-10}" of "", i.e. ten spaces, then eight more
                                // spaces and the eight-wide amount.
                                if (paywaylen < 16)
                                {
                                    int padlen = 16 - paywaylen;
                                    if (padlen > 0)
                                    {
                                        // Formatting an empty string with alignment -padlen yields
                                        // exactly padlen spaces.
                                        string strSpace = string.Format("{0,-" + padlen + "}", "");
                                        payway += strSpace;

                                    }
                                }
                                money = (float.Parse(money).ToString("F2"));
                                money = string.Format("{0,8}", money == null ? "" : money);
                                OnWriteData(stream, payway + "        " + money, false, true, false, 1);
                            }
                            else
                            {
                                // As in the COM path, only the last id-"3" entry survives the
                                // loop, and its amount is kept unpadded until it is printed.
                                yuechongname = "—" + item["payway"].ToString();
                                string money = item["money"].ToString();
                                yuechongpayway = (float.Parse(money).ToString("F2"));
                            }
                        }

                    }
                    if (yuechongname != "")
                    {
                        OnWriteData(stream, pageline, false, false, false, 1);
                        // The suffix is added before measuring, so padding to 16 counts it.
                        yuechongname += "消费";
                        int paywaylen = getStringLength(yuechongname);
                        if (paywaylen < 16)
                        {
                            int padlen = 16 - paywaylen;
                            if (padlen > 0)
                            {
                                string strSpace = string.Format("{0,-" + padlen + "}", "");
                                yuechongname += strSpace;

                            }
                        }
                        // The already formatted value is parsed again, which keeps the two
                        // decimals, then right-aligned to eight characters.
                        yuechongpayway = (float.Parse(yuechongpayway).ToString("F2"));
                        yuechongpayway = string.Format("{0,8}", yuechongpayway == null ? "" : yuechongpayway);
                        OnWriteData(stream, yuechongname + "        " + yuechongpayway, false, true, false, 1);
                    }
                    // Two newlines separate the payment section from the sales list.
                    OnWriteData(stream, "\n\n", false, true, false, 1);
                    // An empty catch silences any sales-list failure, so the cut and close below
                    // still run.
                    try
                    {
                        JArray todaySalesList = (JArray)pcontent["todaySalesList"];
                        if (todaySalesList.Count > 0)
                        {
                            OnWriteData(stream, "今日销量（菜品数量/金额）", true, true, false, 2);
                            // The header relies on the padding of each row below to line up under
                            // its labels.
                            OnWriteData(stream, "项目   " + "正常(数量)" + " " + "退(数量)" + "  " + "金额", false, false, false, 1);
                            for (int i = 0; i < todaySalesList.Count; i++)
                            {
                                JToken item = todaySalesList[i];
                                string name = item["name"].ToString();
                                string count = item["count"].ToString();
                                string proUnit = item["proUnit"].ToString();
                                string price = item["multPrice"].ToString();
                                string kongge;
                                int namelen = getStringLength(name);
                                // Names longer than 10 by getStringLength are cut to their first
                                // five characters; shorter ones get 5 - namelen/2 trailing spaces,
                                // using integer division, e.g. length 6 → 2 spaces and length 10 →
                                // none.
                                if (namelen > 10)
                                {
                                    name = name.Substring(0, 5);
                                }
                                else
                                {
                                    int kognlen = 5 - namelen / 2;
                                    // A format alignment of 0 yields an empty string, so a name of
                                    // length 10 or 11 gets no padding.
                                    kongge = string.Format("{0,"+kognlen+"}", "");
                                    name = name + kongge;
                                }
                                int countlen = getStringLength(count);
                                // Counts shorter than 4 get 5 - length spaces after the unit, e.g.
                                // "2" plus unit plus four spaces; longer counts get no padding.
                                if (countlen < 4)
                                {
                                    int kognlen2 = 5 - countlen;
                                    string kongge2 = string.Format("{0," + kognlen2 + "}", "" );
                                    count = count + proUnit + kongge2;
                                }else
                                {
                                    count = count + proUnit;
                                }
                                int pricelen = getStringLength(price);
                                // Prices shorter than 5 are left-padded to five, e.g. "8.5" → "
                                // 8.5".
                                if (pricelen < 5)
                                {
                                    int kognlen3 = 5 - pricelen;
                                    price = string.Format("{0," + kognlen3 + "}", "") + price;
                                }
                                // expCount is printed when it parses above zero, otherwise
                                // expWeight; both are padded to four with 4 - length spaces after
                                // the unit, one less than the count column.
                                if (float.Parse(item["expCount"] + "") > 0)
                                {
                                    string exocount = item["expCount"].ToString();
                                    int exocountlen = getStringLength(exocount);
                                    if (exocountlen < 4)
                                    {
                                        int kognlen2 = 4 - exocountlen;
                                        string kongge2 = string.Format("{0," + kognlen2 + "}", "");
                                        exocount = exocount + proUnit + kongge2;
                                    }
                                    else
                                    {
                                        exocount = exocount + proUnit;
                                    }
                                    // A row is name, count, returned amount, then price with a
                                    // currency suffix, joined by fixed spacers.
                                    OnWriteData(stream, name + " " + count + "  " + exocount + " " + price + "元", false, false, false, 1);
                                }
                                else
                                {
                                    string exocount = item["expWeight"].ToString();
                                    int exocountlen = getStringLength(exocount);
                                    if (exocountlen < 4)
                                    {
                                        int kognlen2 = 4 - exocountlen;
                                        string kongge2 = string.Format("{0," + kognlen2 + "}", "");
                                        exocount = exocount + proUnit + kongge2;
                                    }
                                    else
                                    {
                                        exocount = exocount + proUnit;
                                    }
                                    OnWriteData(stream, name + " " + count + "  " + exocount + " " + price + "元", false, false, false, 1);

                                }

                            }


                        }
                    }
                    catch { }
                    // The cut is written before the pause and the close; the using blocks dispose
                    // the stream again afterward.
                    cutPage(stream);
                    System.Threading.Thread.Sleep(1000);
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Writes the report to a parallel-port printer through an LPTControls instance that is
        /// opened first and closed after the cut. Unlike the USB path, each string carries its own
        /// trailing newlines.
        /// </summary>
        private void jiaobanLptPrintPage(string printname, Dictionary<string, Object> printer)
        {
            if (pcontent != null)
            {
                LPTControls lpt = new LPTControls();
                // Open must succeed before any OnWriteData call; nothing below checks whether the
                // port opened.
                lpt.Open(printname);
                Dictionary<string, Object> ddata = pcontent;
                UInt32 fzsize = 2;
                int psize = int.Parse(printer["psize"].ToString());
                int pageSize = psize;
                string pageline = "------------------------------------------------";
                if (psize == 58)
                {
                    fzsize = 1;
                    pageSize = 190;
                    pageline = "--------------------------------";
                }
                else if (psize == 70)
                {
                    fzsize = 2;
                    pageSize = 250;
                    pageline = "-----------------------------------------";
                }
                else if (psize == 76)
                {
                    fzsize = 2;
                    pageSize = 260;
                    pageline = "----------------------------------------";
                }
                else if (psize == 80)
                {
                    fzsize = 2;
                    pageSize = 260;
                }
                // Header lines end in a double newline so each is followed by a blank line.
                lpt.OnWriteData(this.shopname + "\n\n", false, false, false, 2);
                lpt.OnWriteData("交班小票\n\n", true, true, false, 2);
                if (pcontent.ContainsKey("sdate"))
                {
                    lpt.OnWriteData(pcontent["sdate"].ToString() + "\n\n", false, false, false, 2);
                }
                string overplus = (float.Parse("" + pcontent["overplus"]).ToString("F2"));
                overplus = string.Format("{0,8}", overplus == null ? "" : overplus);
                string pettycash = (float.Parse("" + pcontent["pettycash"]).ToString("F2"));
                pettycash = string.Format("{0,8}", pettycash == null ? "" : pettycash);
                lpt.OnWriteData("班前现金金额            " + overplus + "\n", false, true, false, 1);
                lpt.OnWriteData("备用金                  " + pettycash + "\n", false, true, false, 1);
                string xianjin = (float.Parse("" + pcontent["xianjin"]).ToString("F2"));
                xianjin = string.Format("{0,8}", xianjin);
                lpt.OnWriteData("本班现金余额            " + xianjin + "\n", false, true, false, 1);
                // This revenue label is a shorter text than the one used by the COM and USB paths.
                lpt.OnWriteData("本班营收（不包含会员消费）\n",  false, true, false, 1);
                string totalmoney = (float.Parse("" + pcontent["totalmoney"]).ToString("F2"));
                lpt.OnWriteData(totalmoney + "\n", false, true, false, 3);
                JArray payways = (JArray)pcontent["payways"];
                String yuechongname = "";
                String yuechongpayway = "";
                if (payways.Count > 0)
                {

                    for (int i = 0; i < payways.Count; i++)
                    {
                        JToken item = payways[i];
                        if (item["id"].ToString() != "3")
                        {
                            string payway = "—" + item["payway"].ToString();
                            string money = item["money"].ToString();
                            int paywaylen = getStringLength(payway);
                            if (paywaylen < 16)
                            {
                                int padlen = 16 - paywaylen;
                                if (padlen > 0)
                                {
                                    // Formatting an empty string with alignment -padlen gives
                                    // padlen spaces, padding the name to 16 units.
                                    string strSpace = string.Format("{0,-" + padlen + "}", "");
                                    payway += strSpace;

                                }
                            }
                            money = (float.Parse(money).ToString("F2"));
                            money = string.Format("{0,8}", money == null ? "" : money);
                            // An extra dash is prefixed when the line is written, in addition to
                            // the one already added to payway above.
                            lpt.OnWriteData("—"+payway + "        " + money + "\n", false, true, false, 1);
                        }
                        else
                        {
                            yuechongname = "—" + item["payway"].ToString();
                            string money = item["money"].ToString();
                            yuechongpayway = (float.Parse(money).ToString("F2"));
                        }
                    }

                }
                if (yuechongname != "")
                {
                    // The dashed separator is printed only when an id-"3" entry was found.
                    lpt.OnWriteData(pageline + "\n", false, false, false, 1);
                    yuechongname += "消费";
                    int paywaylen = getStringLength(yuechongname);
                    if (paywaylen < 16)
                    {
                        int padlen = 16 - paywaylen;
                        if (padlen > 0)
                        {
                            string strSpace = string.Format("{0,-" + padlen + "}", "");
                            yuechongname += strSpace;
                        }
                    }
                    yuechongpayway = (float.Parse(yuechongpayway).ToString("F2"));
                    yuechongpayway = string.Format("{0,8}", yuechongpayway == null ? "" : yuechongpayway);
                    lpt.OnWriteData(yuechongname + "        " + yuechongpayway + "\n", false, true, false, 1);
                }
                // Four newlines separate the payment section from the sales heading.
                lpt.OnWriteData("\n\n\n\n", false, true, false, 1);
                try
                {
                    // Only the sales-list heading is printed, and only when the list is present
                    // and not empty; any failure reading it is swallowed.
                    JArray todaySalesList = (JArray)pcontent["todaySalesList"];
                    if (todaySalesList.Count > 0)
                    {
                        lpt.OnWriteData("今日销量（菜品数量/金额）\n\n", true, true, false, 2);
                    }
                }
                catch { }
                //打印机打印后切纸
                lpt.CutPaper();
                // The pause follows the cut and comes before Close, so the port stays open while
                // the printer finishes.
                System.Threading.Thread.Sleep(1000);
                lpt.Close();
            }
        }

        /// <summary>
        /// Draws the report with GDI+ onto one printed page, placing rows by a running y coordinate
        /// that grows by 20 per cash row and by a wrapped-height step per payway. Labels go at x 0
        /// and amounts are right-aligned by subtracting their measured width from the page width.
        /// HasMorePages is not set, so the print job is a single page.
        /// </summary>
        private void printDocument1_jiaobanPrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            if (pcontent != null)
            {
                Dictionary<string, Object> ddata = pcontent;
                //记住首先要清除画布    
                e.Graphics.Clear(System.Drawing.Color.White);
                //graphics我们无法直接获得，但是我们可以通过Graphics graphics = this.CreateGraphics();方法获得             
                System.Drawing.Graphics graphics = form.CreateGraphics();
                // Three bold fonts are used: 9 for the shop name, amounts and payways, 16 for the
                // title, and 13 for the cash labels.
                Font NormalTextFont = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                Font MiddleTextFont = new Font(new FontFamily("宋体"), 16, FontStyle.Bold);
                Font SmallTextFont = new Font(new FontFamily("宋体"), 13, FontStyle.Bold);
                // The full page width is used as both the centering width and the right edge for
                // amounts.
                int titleWidth = e.PageBounds.Width;
                Pen p = new Pen(System.Drawing.Color.Black);//虚线用的笔
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                StringFormat format = new StringFormat();//文本格式化用的对象
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Center;
                // The title rectangle is as tall as the measured text, and centered alignment puts
                // the shop name in the middle of the page width.
                RectangleF titleRect = new RectangleF(0, 0, titleWidth, e.Graphics.MeasureString(shopname, NormalTextFont).Height);
                e.Graphics.DrawString(shopname, NormalTextFont, System.Drawing.Brushes.Black, titleRect, format);
                string title = "交班小票";
                // The title is placed at a fixed y of 32 and the first cash row at 70, independent
                // of the measured heights above.
                RectangleF titleRect2 = new RectangleF(0, 32, titleWidth, e.Graphics.MeasureString(title, MiddleTextFont).Height);
                e.Graphics.DrawString(title, MiddleTextFont, System.Drawing.Brushes.Black, titleRect2, format);

                string overplus = (float.Parse("" + ddata["overplus"]).ToString("F2"));
                e.Graphics.DrawString("班前现金金额 ", SmallTextFont, System.Drawing.Brushes.Black, 0, 70);
                // Right alignment works by starting the amount at pageWidth minus its measured
                // width, so it ends at the page edge.
                e.Graphics.DrawString(overplus, NormalTextFont, System.Drawing.Brushes.Black, titleWidth - (e.Graphics.MeasureString(overplus, NormalTextFont).Width), 70);

                string pettycash = (float.Parse("" + ddata["pettycash"]).ToString("F2"));
                // From here, y advances by 20 after each row.
                int gaodu = 90;
                e.Graphics.DrawString("备用金", SmallTextFont, System.Drawing.Brushes.Black, 0, gaodu);
                e.Graphics.DrawString(pettycash, NormalTextFont, System.Drawing.Brushes.Black, titleWidth - (e.Graphics.MeasureString(pettycash, NormalTextFont).Width), gaodu);
                gaodu += 20;
                string xianjin = (float.Parse("" + ddata["xianjin"]).ToString("F2"));
                e.Graphics.DrawString("本班现金余额", SmallTextFont, System.Drawing.Brushes.Black, 0, gaodu);
                e.Graphics.DrawString(xianjin, NormalTextFont, System.Drawing.Brushes.Black, titleWidth - (e.Graphics.MeasureString(xianjin, NormalTextFont).Width), gaodu);
                gaodu += 20;
                string totalmoney = (float.Parse("" + ddata["totalmoney"]).ToString("F2"));
                e.Graphics.DrawString("本班营收", SmallTextFont, System.Drawing.Brushes.Black, 0, gaodu);
                gaodu += 20;
                e.Graphics.DrawString("(不包含会员消费)", NormalTextFont, System.Drawing.Brushes.Black, 0, gaodu);
                // The revenue amount is drawn on the same row as the parenthesized note, one row
                // below its label.
                e.Graphics.DrawString("" + totalmoney, NormalTextFont, System.Drawing.Brushes.Black, titleWidth - (e.Graphics.MeasureString(totalmoney, NormalTextFont).Width), gaodu);
                gaodu += 20;
                JArray payways = (JArray)pcontent["payways"];
                String yuechongname = "";
                String yuechongpayway = "";
                if (payways.Count > 0)
                {

                    for (int i = 0; i < payways.Count; i++)
                    {
                        JToken item = payways[i];
                        if (item["id"].ToString() != "3")
                        {
                            string payway = "—" + item["payway"].ToString();
                            string money = item["money"].ToString();
                            money = (float.Parse(money).ToString("F2"));
                            StringFormat labelFormat = new StringFormat();
                            labelFormat.LineAlignment = StringAlignment.Near;
                            labelFormat.FormatFlags = StringFormatFlags.LineLimit;
                            // Row height starts at 25 and is multiplied by the number of lines the
                            // name wraps to. The assumed characters per line are 12, or 16 when
                            // the page is wider than 200.
                            double gaoduplus = 25;
                            int paywaylen = getStringLength(payway);
                            double ziganlen = 12;
                            if (titleWidth > 200)
                            {
                                ziganlen = 16;
                            }
                            if (paywaylen > ziganlen)
                            {
                                // Dividing the int length by the double width gives a fraction;
                                // e.g. length 20 on a narrow page is 20 / 12 ≈ 1.67, Ceiling gives
                                // 2, and the row height becomes 50.
                                gaoduplus = gaoduplus * Math.Ceiling(paywaylen / ziganlen + 0.0);
                            }
                            Point labelPos = new Point(0, gaodu);//列位置
                            // The label box leaves 89 units on the right for the amount and is 50
                            // high; LineLimit draws only whole lines, so at most the lines fitting
                            // in 50 appear while the row height can still grow.
                            Rectangle labelRect = new Rectangle(labelPos, new Size(titleWidth - 89, 50));
                            e.Graphics.DrawString(payway, NormalTextFont, System.Drawing.Brushes.Black, labelRect, labelFormat);
                            e.Graphics.DrawString(money, NormalTextFont, System.Drawing.Brushes.Black, titleWidth - (e.Graphics.MeasureString(money, NormalTextFont).Width), gaodu);
                            // The step is truncated to int; the values used here are multiples of
                            // 25, so nothing is lost.
                            gaodu += (int)gaoduplus;
                        }
                        else
                        {
                            yuechongname = "—" + item["payway"].ToString();
                            string money = item["money"].ToString();
                            yuechongpayway = (float.Parse(money).ToString("F2"));
                        }
                    }
                    // Here the held-back entry is drawn inside the payways block, so it can only
                    // appear when the array is not empty.
                    if (yuechongname != "")
                    {
                        // A dashed line across the full width sits at the current y, and the entry
                        // is drawn 5 units below it.
                        e.Graphics.DrawLine(p, 0, gaodu, titleWidth, gaodu);
                        gaodu = gaodu + 5;
                        Point labelPos = new Point(0, gaodu);//列位置
                        Rectangle labelRect = new Rectangle(labelPos, new Size(titleWidth - 89, 50));
                        StringFormat labelFormat = new StringFormat();
                        labelFormat.LineAlignment = StringAlignment.Near;
                        labelFormat.FormatFlags = StringFormatFlags.LineLimit;
                        yuechongname += "消费";
                        e.Graphics.DrawString(yuechongname, NormalTextFont, System.Drawing.Brushes.Black, labelRect, labelFormat);
                        e.Graphics.DrawString(yuechongpayway, NormalTextFont, System.Drawing.Brushes.Black, titleWidth - (e.Graphics.MeasureString(yuechongpayway, NormalTextFont).Width), gaodu);
                    }


                }
                // The fonts, pen and graphics object are released here, at the end of the method.
                graphics.Dispose(); NormalTextFont.Dispose(); MiddleTextFont.Dispose(); SmallTextFont.Dispose(); p.Dispose();
            }
        }



        #endregion
    }
}
