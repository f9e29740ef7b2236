using System;
using System.IO;

namespace MilaLin.util
{
    /// <summary>
    /// 并口打印机：端口的设备文件与 USB 打印机一样由 UsbPrinterResolver 找到
    /// </summary>
    public class LPTControls
    {
        private FileStream stream;

        public void Open(string port)
        {
            stream = new FileStream(UsbPrinterResolver.OpenUSBPrinterBydeviceId(port), FileAccess.ReadWrite);
        }

        /// <summary>
        /// The same ESC/POS bytes as MyPrintHandler.OnWriteData, which needs neither a job nor a form.
        /// </summary>
        public bool OnWriteData(string meg, bool bBold, bool bDTall, bool bDWide, int nHAil)
        {
            return new MyPrintHandler(null, null).OnWriteData(stream, meg, bBold, bDTall, bDWide, nHAil);
        }

        public void CutPaper()
        {
            new MyPrintHandler(null, null).cutPage(stream);
        }

        public void Close()
        {
            // Under Mono closing the stream leaves the handle it was given open.
            var handle = stream.SafeFileHandle;
            stream.Close();
            handle.Dispose();
        }
    }
}
