using System;
using System.Configuration;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace MilaLin.util
{
    /// <summary>
    /// 打开 USB/并口打印机的设备文件。App.config 的 appSettings 把设备号或端口名映射到本机的设备文件
    /// （如 /dev/usb/lp0），没有映射的名字按原样打开。
    /// </summary>
    public static class UsbPrinterResolver
    {
        public static SafeFileHandle OpenUSBPrinterBydeviceId(string deviceId)
        {
            string path = ConfigurationManager.AppSettings[deviceId] ?? deviceId;
            // A second open of the same file needs FileShare.ReadWrite under Mono.
            FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            if (fs.CanSeek)
            {
                fs.Seek(0, SeekOrigin.End);
            }
            // The caller owns the handle and closes the file by disposing it (under Mono the
            // stream's own handle does not own the file): this stream must not close it when it
            // is finalized.
            GC.SuppressFinalize(fs);
            return new SafeFileHandle(fs.SafeFileHandle.DangerousGetHandle(), true);
        }
    }
}
