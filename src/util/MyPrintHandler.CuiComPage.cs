/*
 * Prints a rush-order ticket marked 【催菜】 for one table, either as text commands sent through
 * ComBeiYangOPOS or as GDI+ drawing inside a PrintPage handler. Both paths read the shared
 * pcontent object: tablename, createdate, ctime, and an items array whose entries carry num and
 * name. Both lay out the same sequence: a title, the table name, the order and rush times, a
 * quantity header between dashed lines, one row per item, and a closing line. Printer settings are
 * a dictionary with psize and fontsize keys. The command path receives it as a parameter; the
 * drawing path loads it by printer name through PrintDao. Neither path prints anything when
 * pcontent is null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using System.Windows.Forms;
using Milalin;
using MilaLin.dao;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PosPrintService;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// Builds the ticket row by row, with each POS_S_TextOut call followed by POS_FeedLine to
        /// end its row, and finishes with a pause and a paper cut.
        /// </summary>
        private void cuiComPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent!=null)
            {
                // font is the magnification for the title and table name, and the default item
                // height when fontsize is 0.
                uint font = 2;
                // psize must parse as an int. The sizes 58, 70, 76 and 80 pick a layout width and
                // divider. Any other value keeps paper_width equal to the raw psize and keeps the
                // 48-dash divider.
                int paper_size = int.Parse(printer["psize"].ToString());
                int paper_width = paper_size;
                string strLine = "------------------------------------------------";
                if (paper_size == 58)
                {
                    ComBeiYangOPOS.POS_SetLineSpacing(30);
                    font = 1;
                    paper_width = 190;
                    strLine = "--------------------------------";
                }
                else if (paper_size == 70)
                {
                    font = 2;
                    paper_width = 250;
                    strLine = "-----------------------------------------";
                }
                else if (paper_size == 76)
                {
                    font = 2;
                    paper_width = 270;
                    strLine = "---------------------------------------------";
                }
                else if (paper_size == 80)
                {
                    font = 2;
                    paper_width = 286;
                }

                //横方向行间距
                ComBeiYangOPOS.POS_SetRightSpacing(0);

                //设置行距，一般针式打印机行距小，所以设置大些；
                ComBeiYangOPOS.POS_SetLineSpacing(30);
                // Right-aligns the title with x = paper_width - length * 6 * font. On 80 paper,
                // with font 2 and a length of 8, that is 286 - 96 = 190.
                int tmplength = getStringLength("【催菜】");
                ComBeiYangOPOS.POS_S_TextOut("【催菜】", (uint)(paper_width - (tmplength * 6 * font)),font, 2, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                //打印桌名
                string tableName = pcontent["tablename"].ToString();
                // When HasChinese is true, only a trailing space is added. Otherwise the suffix 号桌
                // and a space are appended.
                if (HasChinese(tableName))
                {
                    tableName += " ";
                }
                else
                {
                    tableName += "号桌 ";
                }
                
                int tmpLength = getStringLength(tableName);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut(tableName, (uint)(paper_width - (tmpLength * 6 * font)), font, 2, ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

             
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_FeedLine();
                //打印点餐时间
                ComBeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The times print at magnification 1 and are placed with paper_width * 2 - length
                // * 12. For example, on 80 paper a length of 19 gives 572 - 228 = 344.
                int createTimeLength = getStringLength(pcontent["createdate"].ToString());
                ComBeiYangOPOS.POS_S_TextOut(pcontent["createdate"].ToString(), (uint)(paper_width * 2 - (createTimeLength * 12)), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                //催菜时间
                ComBeiYangOPOS.POS_S_TextOut("催菜时间", 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int cuicaiLength = getStringLength(pcontent["ctime"].ToString());
                ComBeiYangOPOS.POS_S_TextOut(pcontent["ctime"].ToString(), (uint)(paper_width * 2 - (cuicaiLength * 12)), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                //分割线
                ComBeiYangOPOS.POS_S_TextOut(strLine, 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                //标题
                ComBeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The quantity heading's x comes from getpos(1,"数量") times 12, subtracted from
                // paper_width, and the result is doubled.
                ComBeiYangOPOS.POS_S_TextOut("数量", (uint)((paper_width - getpos(1,"数量") * 12) * 2), 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                //分割线
                ComBeiYangOPOS.POS_S_TextOut(strLine, 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                //打印内容
                //商品列表
                JArray OrderItems = (JArray)pcontent["items"];
                if (OrderItems.Count > 0)
                {
                    for (int o = 0; o < OrderItems.Count; o++)
                    {
                        string orderCount = OrderItems[o]["num"].ToString();
                        string orderFormName = OrderItems[o]["name"].ToString();

                        string productOtherInfo = "";

                        // fontsize is re-read for every item. A value of 0, or any value other
                        // than 1–3, keeps the defaults: width 2, height font, and a name cut at
                        // 10. A value of 1 gives 1x1 and a cut of 12, 2 gives 2x1 and 10, and 3
                        // gives 2x2 with the cut left at 10.
                        int fontSize = int.Parse(printer["fontsize"].ToString());
                        uint widthdouble = 2;
                        uint heightdouble = font;
                        int productFormsNameCutLength = 10;
                        if (fontSize != 0)
                        {
                            if (fontSize == 1)
                            {
                                widthdouble = 1;
                                heightdouble = 1;
                                productFormsNameCutLength = 12;
                            }
                            else if (fontSize == 2)
                            {
                                widthdouble = 2;
                                heightdouble = 1;
                                productFormsNameCutLength = 10;
                            }
                            else if (fontSize == 3)
                            {
                                widthdouble = 2;
                                heightdouble = 2;
                            }
                        }

                        // A name longer than the cut is split. The first cut-length characters go
                        // on the item row and the rest go on a row of their own below it. For
                        // example, a 14-character name at cut 10 prints 10 characters, then 4.
                        // Substring counts characters, not printed width.
                        if (orderFormName.Length > productFormsNameCutLength)
                        {
                            productOtherInfo = orderFormName.Substring(productFormsNameCutLength, orderFormName.Length - productFormsNameCutLength);
                            orderFormName = orderFormName.Substring(0, productFormsNameCutLength);
                        }

                       
                        //打印商品名称
                        ComBeiYangOPOS.POS_S_TextOut(orderFormName, 0, widthdouble, heightdouble, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                        //打印数量
                        orderCount = string.Format("{0,6}", orderCount);

                        //换列
                        int orderCountLength = getStringLength(orderCount);
                        // Right-aligns the padded count with paper_width * 2 - length * 12 *
                        // widthdouble. On 80 paper with widthdouble 2 and a length of 6, that is
                        // 572 - 144 = 428.
                        ComBeiYangOPOS.POS_S_TextOut(orderCount, (uint)(paper_width * 2 - (orderCountLength * 12 * widthdouble)), widthdouble, heightdouble, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);



                        ComBeiYangOPOS.POS_FeedLine();
                        // The overflow row is printed only when the name was actually split.
                        if (!productOtherInfo.Equals(""))
                        {
                            ComBeiYangOPOS.POS_S_TextOut(productOtherInfo, 0, widthdouble, heightdouble, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            ComBeiYangOPOS.POS_FeedLine();
                        }
                       
                        
                    }
                }
                //分割线

                ComBeiYangOPOS.POS_S_TextOut(strLine, 0, 1, 1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                
                // Blocks the calling thread for one second between the closing divider and the cut
                // command.
                Thread.Sleep(1000);

                //切纸
                ComBeiYangOPOS.POS_CutPaper(1, 30);
                
            }
        }


        /// <summary>
        /// Draws the same ticket with GDI+ on a single page. HasMorePages is left unchanged, so
        /// every item is placed on this one page however many there are.
        /// </summary>
        private void printDocument1_cuiPrintPage(object sender, PrintPageEventArgs e)
        {
            if (pcontent != null)
            {
                // The defaults are 12pt bold with a 20-unit row. fontsize 3 switches to 15pt and
                // 25, 2 keeps 12pt and 20, 1 switches to 9pt and 15, and any other value keeps the
                // defaults.
                Font productFont = new Font(new FontFamily("宋体"), 12, FontStyle.Bold);
                double fontHeight = 20;

                //读取默认打印机
                String defaultPrinterName = printDocument1.PrinterSettings.PrinterName;
                Dictionary<string, object> printer;
                PrintDao printDao = new PrintDao();
                // Settings are looked up by the name of the printer printDocument1 targets. A null
                // or empty result ends the handler with nothing drawn beyond what the page already
                // holds.
                printer = printDao.getPrint(defaultPrinterName);
                if (printer == null || printer.Count==0)
                {
                    return;
                }

                //字体大小设置
                if (printer != null)
                {
                    int fontSize = int.Parse(printer["fontsize"].ToString());
                    if (fontSize != 0)
                    {
                        if (fontSize == 3)
                        {
                            productFont = new Font(new FontFamily("宋体"), 15, FontStyle.Bold);
                            fontHeight = 25;
                        }
                        else if (fontSize == 2)
                        {
                            fontHeight = 20;
                        }
                        else if (fontSize == 1)
                        {
                            productFont = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                            fontHeight = 15;
                        }
                    }
                }

                e.Graphics.Clear(Color.White);

                Graphics g = form.CreateGraphics();

                Font printFont = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
                Font tableFont = new Font(new FontFamily("宋体"), 16, FontStyle.Bold);
                // Positions use fixed y offsets: the title at 0, the table name at 35, the times
                // at 70 and 85, lines at 105 and 130, and items from 135. Only x depends on the
                // page width.
                int pageWidth = e.PageBounds.Width;
                Pen p = new Pen(Color.Black);
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

                //绘制提示
                StringFormat sf = new StringFormat();
                sf.LineAlignment = StringAlignment.Center;
                sf.Alignment = StringAlignment.Center;

                // Both the title and the table name are centered across the full page width, in
                // boxes as tall as their measured text.
                RectangleF titleRect = new RectangleF(0, 0, pageWidth, e.Graphics.MeasureString("【催菜】", tableFont).Height);
                e.Graphics.DrawString("【催菜】", tableFont, Brushes.Black, titleRect, sf);

                //绘制桌名转 字符串
                string tableName = pcontent["tablename"].ToString();
                if (HasChinese(tableName))
                {
                    tableName += " ";
                }
                else
                {
                    tableName += "号桌 ";
                }
            
                //绘制桌名
                RectangleF tableNameRect = new RectangleF(0, 35, pageWidth, e.Graphics.MeasureString(tableName, tableFont).Height);
                e.Graphics.DrawString(tableName, tableFont, Brushes.Black, tableNameRect, sf);
                //绘制点餐时间
                e.Graphics.DrawString("点餐时间", printFont, Brushes.Black, 0, 70);
                // Right-aligns each time by starting it at pageWidth minus its measured width.
                e.Graphics.DrawString(pcontent["createdate"].ToString(), printFont, Brushes.Black, pageWidth - e.Graphics.MeasureString(pcontent["createdate"].ToString(), printFont).Width, 70);
                //绘制催菜日期
                e.Graphics.DrawString("催菜时间", printFont, Brushes.Black, 0, 85);
                e.Graphics.DrawString(pcontent["ctime"].ToString(), printFont, Brushes.Black, pageWidth - e.Graphics.MeasureString(pcontent["ctime"].ToString(), printFont).Width, 85);

                //横线
                e.Graphics.DrawLine(p, 0, 105, pageWidth, 105);

                //标题
                e.Graphics.DrawString("项目", printFont, Brushes.Black, 0, 110);
                // The quantity column is the last 40 units of the page. Text is centered in it at
                // pageWidth - 40 + (40 - width) / 2, and the counts below use the same rule.
                e.Graphics.DrawString("数量", printFont, Brushes.Black, pageWidth - 40 +( 40 - e.Graphics.MeasureString("数量", printFont).Width)/2, 110);

                //横线
                e.Graphics.DrawLine(p, 0, 130, pageWidth, 130);

                int MarginTop = 135;
                //打印商品列表 
                JArray OrderItems = (JArray)pcontent["items"];
                if (OrderItems.Count > 0)
                {
                    for (int o = 0; o < OrderItems.Count; o++)
                    {


                        string orderCount = OrderItems[o]["num"].ToString();
                        string orderName = OrderItems[o]["name"].ToString();
                        StringFormat orderNameSf = new StringFormat();
                        orderNameSf.LineAlignment = StringAlignment.Near;
                        orderNameSf.FormatFlags = StringFormatFlags.LineLimit;

                        Double orderFontHeight = fontHeight;
                        int orderNameLength = getStringLength(orderName);
                        // Row height grows in steps of 16 length units of the name: at fontHeight
                        // 20, a length of 20 gives 20 * ceil(20 / 16) = 40. The drawing box below
                        // is as high as the row, and at least 50.
                        if (orderNameLength > 16)
                        {
                            orderFontHeight = orderFontHeight * (Math.Ceiling((double)orderNameLength / 16));
                        }
                        Point orderNameLablePoint = new Point(0, MarginTop);
                        // The name box leaves the 40-unit quantity column free by spanning
                        // pageWidth - 40.
                        Rectangle orderNameRect = new Rectangle(orderNameLablePoint, new Size(pageWidth - 40, Math.Max(50, (int)orderFontHeight)));
                        // With LineLimit only whole lines that fit the box are drawn.
                        e.Graphics.DrawString(orderName, productFont, Brushes.Black, orderNameRect, orderNameSf);

                  

                        // The count is drawn at the row's top edge, level with the first line of
                        // the name.
                        e.Graphics.DrawString(orderCount, productFont, Brushes.Black, pageWidth - 40 + (40 - e.Graphics.MeasureString(orderCount, productFont).Width) / 2, MarginTop);

                        // The next row starts orderFontHeight lower, not at the bottom of the
                        // drawing box. With a row height of 20, a 50-unit box reaches into the
                        // following rows.
                        MarginTop = MarginTop + (int)orderFontHeight;
                    }
                }
                //横线
                MarginTop =  MarginTop+ 2;
                e.Graphics.DrawLine(p, 0, MarginTop, pageWidth, MarginTop);
                g.Dispose();
            }
            
        }
    }
}
