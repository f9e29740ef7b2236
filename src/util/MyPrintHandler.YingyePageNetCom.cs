/*
 * Prints the daily business-detail report ("营业明细") from the shared pcontent dictionary in one of
 * three ways: as System.Drawing output in a PrintPage handler, or as text commands through
 * PosPrintService.BeiYangOPOS or PosPrintService.ComBeiYangOPOS. All three read the same keys:
 * yingyenums and yingyee for the totals, a JArray under "lines" whose items carry name, nums,
 * svalue, tnums and tvalue, and the pairs xiaofeinums/xiaofei, chongzhiunms/chongzhi and
 * yhnums/youhui for the member and discount rows. Each method does nothing when pcontent is null,
 * so pcontent and shopname must be set before printing starts. The two command paths size their
 * columns from the printer's "psize" entry. Only the BeiYangOPOS path checks printer status before
 * cutting.
 */
using Milalin;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using MilaLin.util;
namespace MilaLin.util
{
	//重新编写激励打印模块
	internal partial class MyPrintHandler
	{
	
		//打印小票模板
		private void printDocument1_yingyePrintPage(System.Object sender, PrintPageEventArgs e)
		{
			// With no content nothing is drawn, and e.HasMorePages keeps its default of false, so
			// the job ends after this single page.
			if (pcontent != null)
			{
				// Indexing this Dictionary with a key that is not present throws
				// KeyNotFoundException, so every key read below must be supplied by the caller.
				Dictionary<string, System.Object> printcontent = this.pcontent;
				
				e.Graphics.Clear(Color.White); // clear the drawing space
				Graphics G = this.form.CreateGraphics(); // get graphics control object
				
				//小标题的字体
				Font printFont = new Font(new FontFamily("宋体"), 9, FontStyle.Bold);
				
				//第一行主标题的字体
				Font titleFont = new Font(new FontFamily("宋体"), 16, FontStyle.Bold);
				//第二行头标题的字体
				Font headerFont = new Font(new FontFamily("宋体"), 13, FontStyle.Bold);
				
				//打印宽度
				int printWidth = e.PageBounds.Width;
				
				// Dashed pen for the single separator drawn between the detail rows and the member
				// rows.
				Pen dashLine = new Pen(Color.Black);
				dashLine.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				
				//主标题
				StringFormat drawFormat = new StringFormat();
				// Centering both ways inside a full-width rectangle is what centers the shop name
				// and the title horizontally.
				drawFormat.LineAlignment = StringAlignment.Center;
				drawFormat.Alignment = StringAlignment.Center;
				// The shop name uses the 9 pt printFont, not titleFont. Its rectangle is exactly
				// one measured text line high at y 0.
				RectangleF shopRecF = new RectangleF(0, 0, printWidth, e.Graphics.MeasureString(this.shopname, printFont).Height);
				e.Graphics.DrawString(this.shopname, printFont, Brushes.Black, shopRecF, drawFormat);

				//等级标题
				string tt = "营业明细";
				// The title sits at a fixed y of 32, below the shop name, in the 16 pt font.
				RectangleF titleRecF = new RectangleF(0, 32, printWidth, e.Graphics.MeasureString(tt, titleFont).Height);
				e.Graphics.DrawString(tt, titleFont, Brushes.Black, titleRecF, drawFormat);

				// Header row at y 70: the label at the left edge, then two centered column
				// headings measured against the page width.
				e.Graphics.DrawString("项目 ", printFont, Brushes.Black, 0f, 70);
				// The count heading is centered in an 80-wide slot starting at printWidth - 130.
				// With printWidth 280 the slot is 150 to 230, so a heading 60 wide starts at 150 +
				// 10 = 160.
				e.Graphics.DrawString("总营业笔数", printFont, Brushes.Black, printWidth - 130 + (80 - e.Graphics.MeasureString("总营业笔数", printFont).Width) / 2, 70);
				// The amount heading is centered in the last 55 units of the page, a slot that
				// ends at the right edge.
				e.Graphics.DrawString("总营业额", printFont, Brushes.Black, printWidth - 55 + (55 - e.Graphics.MeasureString("总营业额", printFont).Width) / 2, 70);
				// con_y is the running vertical position. Each data row below advances it by 20.
				int con_y = 90;
                e.Graphics.DrawString("总营业额", printFont, Brushes.Black, 0f, con_y);
                // The count is printed as stored. The amount goes through float.Parse, which
                // throws on non-numeric text, and is shown with two decimals, so 1234.5 prints as
                // "1234.50".
                string yingyenums = printcontent["yingyenums"].ToString();
				string yingyee = float.Parse("" + printcontent["yingyee"]).ToString("F2");
                // Data counts are centered in a 49-wide slot from printWidth - 89. With printWidth
                // 280, a count 15 wide starts at 191 + 17 = 208.
                e.Graphics.DrawString(yingyenums, printFont, Brushes.Black, printWidth - 89 + (49 - e.Graphics.MeasureString(yingyenums, printFont).Width) / 2, con_y);
                // Amounts are right-aligned: subtracting the measured width from printWidth makes
                // the text end at the page edge.
                e.Graphics.DrawString(yingyee, printFont, Brushes.Black, printWidth - e.Graphics.MeasureString(yingyee, printFont).Width, con_y);
                con_y += 20;

                e.Graphics.DrawString("(不包含会员消费)", printFont, Brushes.Black, 0f, con_y);
                con_y += 20;
                // The direct cast throws InvalidCastException if "lines" holds anything other than
                // a JArray.
                JArray lines = (JArray)printcontent["lines"];
				// The dashed line and the member, top-up and discount rows are drawn after this
				// block, so they appear even with an empty "lines" array, as in the thermal layouts.
				if (lines.Count > 0)
				{
					for (int i = 0; i < lines.Count; i++)
					{
						JToken line = lines[i];
						// The leading dash marks each item as a breakdown of the total row above
						// it.
						string name = "—" + line["name"].ToString();
						string val = line["svalue"].ToString();
						// svalue is normalized to two decimals. The refund value tvalue below is
						// drawn as stored.
						string vals = float.Parse(val).ToString("F2");

                        StringFormat strFmt = new StringFormat();
						strFmt.LineAlignment = StringAlignment.Near;
						// LineLimit makes the rectangle show only whole lines, so a long name
						// wraps inside the box instead of being clipped mid-line.
						strFmt.FormatFlags = StringFormatFlags.LineLimit;
						float rowHeight = 20;
						Point namePos = new Point(0, con_y);
						// The box width stops at printWidth - 89, where the count slot begins, so
						// a wrapped name stays left of the numbers.
						Rectangle nameRect = new Rectangle(namePos, new Size(printWidth - 89, 50));
						e.Graphics.DrawString(name, printFont, Brushes.Black, nameRect, strFmt);
						
						string nums = line["nums"].ToString();
						e.Graphics.DrawString(nums, printFont, Brushes.Black, printWidth - 89 + (49 - e.Graphics.MeasureString(nums, printFont).Width) / 2, con_y);
						e.Graphics.DrawString(vals, printFont, Brushes.Black, printWidth - e.Graphics.MeasureString(vals, printFont).Width, con_y);
						// The fixed 20-unit advance applies to every item, whatever the length of
						// its name.
						con_y += (Int32) rowHeight;
						
						//退款信息
						string tns = line["tnums"].ToString();
						// tnums goes through float.Parse, so a non-numeric value throws. A refund
						// row is added only for a count above zero: "0", "0.0" or a negative count
						// add nothing.
						float tnumf = float.Parse(tns);
						if (tnumf > 0)
						{
							// The refund row uses a double dash, one level deeper than the item,
							// and places its count and value in the same columns as the item row.
							e.Graphics.DrawString("——" + line["name"].ToString() + "退款", printFont, Brushes.Black, 0f, con_y);
							e.Graphics.DrawString(tns, printFont, Brushes.Black, printWidth - 89 + (49 - e.Graphics.MeasureString(tns, printFont).Width) / 2, con_y);
							e.Graphics.DrawString(line["tvalue"].ToString(), printFont, Brushes.Black, printWidth - e.Graphics.MeasureString(line["tvalue"].ToString(), printFont).Width, con_y);
							con_y += 20;
						}
					}
				}
					
					// The full-width dashed separator is drawn at the current y, and the next row
					// starts only 5 units below it.
					e.Graphics.DrawLine(dashLine, 0, con_y, printWidth, con_y);
					con_y += 5;

					// The member-consumption, top-up and discount rows print their values as
					// stored, without the two-decimal formatting used above.
					e.Graphics.DrawString("—会员消费", printFont, Brushes.Black, 0f, con_y);
					e.Graphics.DrawString(printcontent["xiaofeinums"].ToString(), printFont, Brushes.Black, printWidth - 89 + (49 - e.Graphics.MeasureString(printcontent["xiaofeinums"].ToString(), printFont).Width) / 2, con_y);
					e.Graphics.DrawString(printcontent["xiaofei"].ToString(), printFont, Brushes.Black, printWidth - e.Graphics.MeasureString(printcontent["xiaofei"].ToString(), printFont).Width, con_y);
					con_y += 20;

					e.Graphics.DrawString("—会员充值", printFont, Brushes.Black, 0f, con_y);
					e.Graphics.DrawString(printcontent["chongzhiunms"].ToString(), printFont, Brushes.Black, printWidth - 89 + (49 - e.Graphics.MeasureString(printcontent["chongzhiunms"].ToString(), printFont).Width) / 2, con_y);
					e.Graphics.DrawString(printcontent["chongzhi"].ToString(), printFont, Brushes.Black, printWidth - e.Graphics.MeasureString(printcontent["chongzhi"].ToString(), printFont).Width, con_y);
					con_y += 20;

					e.Graphics.DrawString("—优惠", printFont, Brushes.Black, 0f, con_y);
					e.Graphics.DrawString(printcontent["yhnums"].ToString(), printFont, Brushes.Black, printWidth - 89 + (49 - e.Graphics.MeasureString(printcontent["yhnums"].ToString(), printFont).Width) / 2, con_y);
					// The last row does not advance con_y, because nothing is drawn after it.
					e.Graphics.DrawString(printcontent["youhui"].ToString(), printFont, Brushes.Black, printWidth - e.Graphics.MeasureString(printcontent["youhui"].ToString(), printFont).Width, con_y);
					// G was created from the form; all report drawing went to e.Graphics.
					G.Dispose();
			}
		}
	
		/// <summary>
		/// Sends the same report to a BeiYangOPOS printer as positioned text. From printer it reads
		/// only "psize". printname is used for the status check before the cut.
		/// </summary>
		private void yingyePrintPage(string printname, Dictionary<string, System.Object> printer)
		{
			if (pcontent != null)
			{

				// Horizontal size multiplier for the title: 1 on 58 mm paper and 2 on the other
				// widths.
				uint titleWidthTimes = 2;
				// int.Parse throws if psize is not an integer. A width other than 58, 70, 76 or 80
				// keeps wz1 equal to psize, titleWidthTimes 2 and the 48-dash separator.
				int psize = int.Parse(printer["psize"].ToString());
				// wz1 is both the x of the count column and the base of the amount column at (wz1
				// - 48) * 2. It is also the anchor that the shop name, title and date are offset
				// back from.
				int wz1 = psize;

				string fgf = "------------------------------------------------";
				// Width table as psize to wz1 to amount column: 58 to 190 to 284, 70 to 250 to
				// 404, 76 to 270 to 444, 80 to 286 to 476. The separators are 32, 41, 45 and 48
				// dashes.
				if (psize == 58)
				{
					titleWidthTimes = 1;
					PosPrintService.BeiYangOPOS.POS_SetLineSpacing(30);
					wz1 = 190;
					fgf = "--------------------------------";
				}
				else if (psize == 70)
				{
					titleWidthTimes = 2;
					wz1 = 250;
					fgf = "-----------------------------------------";
				}
				else if (psize == 76)
				{
					titleWidthTimes = 2;
					wz1 = 270;
					fgf = "---------------------------------------------";
				}
				else if (psize == 80)
				{
					titleWidthTimes = 2;
					wz1 = 286;
				}
				// Right spacing 0 and line spacing 30 are set here for every paper size, before
				// any text is sent.
				PosPrintService.BeiYangOPOS.POS_SetRightSpacing(0);
				PosPrintService.BeiYangOPOS.POS_SetLineSpacing(30);
				
				//门店名称
				int lenshop = this.getStringLength(shopname);
				// The start x is wz1 minus six units per counted character. On 58 mm paper a
				// length of 10 starts at 190 - 60 = 130. A name too long for that starts at 0.
				PosPrintService.BeiYangOPOS.POS_S_TextOut(this.shopname, (uint)Math.Max(0, wz1 - lenshop * 6), 1U, 1U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				// The shop name line ends with a feed of its own, because its text has no trailing
				// newline.
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行
				
				//主题
				string tt = "营业明细\n";
				int lent = this.getStringLength(tt);
				// This extra feed leaves a blank line between the shop name and the title.
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行
				// The title uses twelve units per character, and its length includes the trailing
				// "\n". titleWidthTimes is 1 on 58 mm paper and 2 elsewhere.
				PosPrintService.BeiYangOPOS.POS_S_TextOut(tt, (uint)(wz1 - lent * 12), titleWidthTimes, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行

				
				//日期
				if (pcontent.ContainsKey("ydate"))
				{
					// The date line is optional and is written only when pcontent has "ydate". It
					// is offset from wz1 like the shop name, six units per counted character.
					PosPrintService.BeiYangOPOS.POS_S_TextOut(pcontent["ydate"].ToString(), (uint)(wz1 - getStringLength(pcontent["ydate"].ToString()) * 6), 1U, 1U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
					PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行
				}

				//表头
				PosPrintService.BeiYangOPOS.POS_S_TextOut("项目", 0, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_BOLD);
				// Header row: "项目" at 0, the count heading at wz1 and the amount heading at (wz1 -
				// 48) * 2. On 80 mm paper that is 286 and 476.
				PosPrintService.BeiYangOPOS.POS_S_TextOut("总营业笔数", (uint)wz1, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_BOLD);
				PosPrintService.BeiYangOPOS.POS_S_TextOut("总营业额\n", (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_BOLD);
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行
				
				//合计金额
				PosPrintService.BeiYangOPOS.POS_S_TextOut("总营业额(不含会员消费)", 0, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				// Concatenating with "" turns a null value into an empty string instead of
				// throwing as ToString would. The totals are printed unformatted.
				PosPrintService.BeiYangOPOS.POS_S_TextOut(""+pcontent["yingyenums"], (uint)wz1, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_S_TextOut("" + pcontent["yingyee"], (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行

                //明细数据
                JArray lines = (JArray)pcontent["lines"];
				// An empty lines array prints no detail rows, but the separator and member rows
				// that follow still print.
				if (lines.Count > 0)
				{
					for (int i = 0; i < lines.Count; i++)
					{
						JToken line = lines[i];
						// Each item is sent in three pieces at x 0, wz1 and (wz1 - 48) * 2. The
						// value ends with "\n" and is followed by a feed, and svalue is printed as
						// stored.
						PosPrintService.BeiYangOPOS.POS_S_TextOut(line["name"].ToString(), 0, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
						PosPrintService.BeiYangOPOS.POS_S_TextOut(line["nums"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
						PosPrintService.BeiYangOPOS.POS_S_TextOut(line["svalue"].ToString()+"\n", (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
						PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行

						//退款信息
						string tns = line["tnums"].ToString();
						// A refund row follows only when tnums parses to a number above zero.
						// Non-numeric text throws before anything more is sent for this item.
						float tnumf = float.Parse(tns);
						if (tnumf > 0)
						{
							PosPrintService.BeiYangOPOS.POS_S_TextOut("——" + line["name"].ToString() + "退款", 0, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
							PosPrintService.BeiYangOPOS.POS_S_TextOut(line["tnums"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
							// The refund row ends with the "\n" in its text and is not followed by
							// a POS_FeedLine call.
							PosPrintService.BeiYangOPOS.POS_S_TextOut(line["tvalue"].ToString()+"\n", (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
						}

					}
				}
				// The separator length follows psize, so it matches the width chosen in the table
				// above.
				PosPrintService.BeiYangOPOS.POS_S_TextOut(fgf + "\n", 0, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_S_TextOut("会员消费", 0, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				// Each member row uses the same three columns as the detail rows and ends with a
				// feed, since its value carries no "\n".
				PosPrintService.BeiYangOPOS.POS_S_TextOut(pcontent["xiaofeinums"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_S_TextOut(pcontent["xiaofei"].ToString(), (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行

				PosPrintService.BeiYangOPOS.POS_S_TextOut("——会员充值", 0, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_S_TextOut(pcontent["chongzhiunms"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_S_TextOut(pcontent["chongzhi"].ToString(), (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行

				PosPrintService.BeiYangOPOS.POS_S_TextOut("——优惠", 0, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_S_TextOut(pcontent["yhnums"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_S_TextOut(pcontent["youhui"].ToString(), (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行

				// Two blank text lines and six feeds advance the paper after the last row, before
				// the status check and the cut.
				PosPrintService.BeiYangOPOS.POS_S_TextOut("\n\n", 0, 1U, 1U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.BeiYangOPOS.POS_FeedLine(); // 换行

				// After a 2 s wait the printer is queried with getNetStatus. On false an Exception
				// with a status message is thrown to the caller and the paper is not cut.
				System.Threading.Thread.Sleep(2000);
				if (!getNetStatus(printname))
				{
					throw new System.Exception("打印机状态错误");
				}
				// The cut is reached only when the status check passes.
				PosPrintService.BeiYangOPOS.POS_CutPaper(0, 100);
			}
		}
	
		/// <summary>
		/// Same layout and data as yingyePrintPage, sent through PosPrintService.ComBeiYangOPOS. It
		/// waits 1 s instead of 2 and cuts without querying printer status, so printname is not
		/// read here.
		/// </summary>
		private void yingyeComPrintPage(string printname, Dictionary<string, System.Object> printer)
		{
			if (pcontent != null)
			{
				uint titleWidthTimes = 2;
				// int.Parse throws on a non-integer psize. Paper widths and offsets follow the
				// same table as the BeiYangOPOS path.
				int psize = int.Parse(printer["psize"].ToString());
				int wz1 = psize;
				string fgf = "------------------------------------------------";
				if (psize == 58)
				{
					titleWidthTimes = 1;
					PosPrintService.ComBeiYangOPOS.POS_SetLineSpacing(30);
					wz1 = 190;
					fgf = "--------------------------------";
				}
				else if (psize == 70)
				{
					titleWidthTimes = 2;
					wz1 = 250;
					fgf = "-----------------------------------------";
				}
				else if (psize == 76)
				{
					titleWidthTimes = 2;
					wz1 = 270;
					fgf = "---------------------------------------------";
				}
				else if (psize == 80)
				{
					titleWidthTimes = 2;
					wz1 = 286;
				}
				
				// Right and line spacing are applied for every size before the first text, as in
				// the other command path.
				PosPrintService.ComBeiYangOPOS.POS_SetRightSpacing(0);
				PosPrintService.ComBeiYangOPOS.POS_SetLineSpacing(30);
				
				//门店名称
				int lenshop = this.getStringLength(shopname);
				PosPrintService.ComBeiYangOPOS.POS_S_TextOut(this.shopname, (uint)Math.Max(0, wz1 - lenshop * 6), 1U, 1U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				
				//主题
				string tt = "营业明细\n";
				int lent = this.getStringLength(tt);
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				// The title is offset by twelve units per counted character, including the
				// trailing "\n", and uses the per-size width multiplier.
				PosPrintService.ComBeiYangOPOS.POS_S_TextOut(tt, (uint)(wz1 - lent * 12), titleWidthTimes, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				
				//日期
				if (pcontent.ContainsKey("ydate"))
				{
					// The date is printed only when pcontent has "ydate", offset from wz1 by six
					// units per counted character.
					PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pcontent["ydate"].ToString(), (uint)(wz1 - getStringLength(pcontent["ydate"].ToString()) * 6), 1U, 1U, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
					PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				}

				//表头
				PosPrintService.ComBeiYangOPOS.POS_S_TextOut("项目", 0, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);
				PosPrintService.ComBeiYangOPOS.POS_S_TextOut("总营业笔数", (uint)wz1, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);
				PosPrintService.ComBeiYangOPOS.POS_S_TextOut("总营业额\n", (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_BOLD);
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				
				//合计金额
				PosPrintService.ComBeiYangOPOS.POS_S_TextOut("总营业额(不含会员消费)", 0, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.ComBeiYangOPOS.POS_S_TextOut("" + pcontent["yingyenums"], (uint)wz1, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
				// String concatenation prints a null total as empty text instead of throwing.
				PosPrintService.ComBeiYangOPOS.POS_S_TextOut("" + pcontent["yingyee"], (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				
				//明细数据
				JArray lines = (JArray)pcontent["lines"];
				// With no items the loop is skipped, and the separator and member rows still
				// print.
				if (lines.Count > 0)
				{
					for (int i = 0; i < lines.Count; i++)
					{
						JToken line = lines[i];
						PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line["name"].ToString(), 0, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
						PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line["nums"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
						PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line["svalue"].ToString()+"\n", (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
						PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行

						//退款信息
						string tns = line["tnums"].ToString();
						// As in the other paths, a non-numeric tnums throws, and only a count
						// above zero adds a refund row.
						float tnumf = float.Parse(tns);
						if (tnumf > 0)
						{
							PosPrintService.ComBeiYangOPOS.POS_S_TextOut("——" + line["name"].ToString() + "退款", 0, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
							PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line["tnums"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
							PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line["tvalue"].ToString()+"\n", (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
						}
						
					}
				}
				// The per-size separator closes the detail section before the member rows.
				PosPrintService.ComBeiYangOPOS.POS_S_TextOut(fgf + "\n", 0, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("会员消费", 0, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pcontent["xiaofeinums"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pcontent["xiaofei"].ToString(), (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行

                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("——会员充值", 0, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pcontent["chongzhiunms"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pcontent["chongzhi"].ToString(), (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行

                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("——优惠", 0, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pcontent["yhnums"].ToString(), (uint)wz1, 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pcontent["youhui"].ToString(), (uint)((wz1 - 48) * 2), 1U, 2U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行

                // Two blank lines and six feeds advance the paper before the cut.
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("\n\n", 0, 1U, 1U, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				PosPrintService.ComBeiYangOPOS.POS_FeedLine(); // 换行
				
				// A fixed 1 s pause comes before the cut. No status is read, so a printer fault is
				// not reported from this method.
				System.Threading.Thread.Sleep(1000);
				PosPrintService.ComBeiYangOPOS.POS_CutPaper(0, 100);
			}
		}
	}
}
