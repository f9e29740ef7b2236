/*
 * Wraps a native receipt-printer library and drives cash drawers on three kinds of links.
 * Platform-invoke declarations expose the library's calls, and the public uint fields hold the
 * numeric codes those calls take or return. Each Open method passes a port name and a mode code to
 * POS_Open and keeps the handle it returns in POS_IntPtr; ClosePrinterPort ends the session
 * through POS_Close. The private drawer methods are separate. One uses another wrapper class over
 * USB, and the other two write a raw ESC/POS kick command straight to a TCP socket or a serial
 * port.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace PosPrintService
{
	/// <summary>
	/// Open one port before calling the printing imports. The Open methods and ClosePrinterPort
	/// share the single POS_IntPtr field, so one instance tracks one session at a time.
	/// </summary>
	public class ComBeiYangOPOS
	{
		/// <summary>
		/// Error codes are compared against the IntPtr results of the native calls, next to
		/// POS_SUCCESS (1001).
		/// </summary>
		public uint POS_FAIL = 1002u;

		public uint POS_ERROR_INVALID_HANDLE = 1101u;

		public uint POS_ERROR_INVALID_PARAMETER = 1102u;

		public uint POS_ERROR_NOT_BITMAP = 1103u;

		public uint POS_ERROR_NOT_MONO_BITMAP = 1104u;

		public uint POS_ERROR_BEYONG_AREA = 1105u;

		public uint POS_ERROR_INVALID_PATH = 1106u;

		/// <summary>
		/// These codes are sent through POS_Open's nComStopBits argument and are set by
		/// OpenComPort.
		/// </summary>
		public uint POS_COM_ONESTOPBIT = 0u;

		public uint POS_COM_ONE5STOPBITS = 1u;

		public uint POS_COM_TWOSTOPBITS = 2u;

		public uint POS_COM_NOPARITY = 0u;

		public uint POS_COM_ODDPARITY = 1u;

		public uint POS_COM_EVENPARITY = 2u;

		public uint POS_COM_MARKPARITY = 3u;

		public uint POS_COM_SPACEPARITY = 4u;

		/// <summary>
		/// Handshake codes 0–3 travel in POS_Open's last argument. The non-serial Open methods pass
		/// 18–21 in that same slot instead, so its value decides both the port kind and the flow
		/// control.
		/// </summary>
		public uint POS_COM_DTR_DSR = 0u;

		public uint POS_COM_RTS_CTS = 1u;

		public uint POS_COM_XON_XOFF = 2u;

		public uint POS_COM_NO_HANDSHAKE = 3u;

		public uint POS_OPEN_PARALLEL_PORT = 18u;

		public uint POS_OPEN_BYUSB_PORT = 19u;

		public uint POS_OPEN_PRINTNAME = 20u;

		public uint POS_OPEN_NETPORT = 21u;

		public uint POS_CUT_MODE_FULL = 0u;

		public uint POS_CUT_MODE_PARTIAL = 1u;

		/// <summary>
		/// Unlike the codes above, the font codes are static, so they can be read without an
		/// instance.
		/// </summary>
		public static uint POS_FONT_TYPE_STANDARD = 0u;

		public static uint POS_FONT_TYPE_COMPRESSED = 1u;

		public static uint POS_FONT_TYPE_UDC = 2u;

		public static uint POS_FONT_TYPE_CHINESE = 3u;

		/// <summary>
		/// Style values are separate bits and can be OR'd together. For example, BOLD |
		/// THIN_UNDERLINE gives 8 | 128 = 136.
		/// </summary>
		public static uint POS_FONT_STYLE_NORMAL = 0u;

		public static uint POS_FONT_STYLE_BOLD = 8u;

		public static uint POS_FONT_STYLE_THIN_UNDERLINE = 128u;

		public static uint POS_FONT_STYLE_THICK_UNDERLINE = 256u;

		public static uint POS_FONT_STYLE_UPSIDEDOWN = 512u;

		public static uint POS_FONT_STYLE_REVERSE = 1024u;

		public static uint POS_FONT_STYLE_SMOOTH = 2048u;

		public static uint POS_FONT_STYLE_CLOCKWISE_90 = 4096u;

		private const string _DllVer = "1.4";

		/// <summary>
		/// Holds the handle from the last POS_Open. Every Open method overwrites it, and -1 marks a
		/// failed open.
		/// </summary>
		public IntPtr POS_IntPtr;

		public uint POS_SUCCESS = 1001u;

		/// <summary>
		/// Opens the "BYUSB-0" port through a fresh BeiYangOPOS instance and kicks drawer 0 only
		/// when that open reports success.
		/// </summary>
		private void OpenBYCashBox()
		{
			BeiYangOPOS beiYangOPOS = new BeiYangOPOS();
			try
			{
				if (beiYangOPOS.OpenUSBPort("BYUSB-0"))
				{
					BeiYangOPOS.POS_KickOutDrawer(0u, 100u, 80u);
				}
			}
			finally
			{
				// Runs in finally, so the port close is attempted even when the open failed or the
				// kick threw.
				beiYangOPOS.ClosePrinterPort();
			}
		}

		/// <summary>
		/// Sends an ESC/POS drawer pulse over TCP. The address and port strings come in as text and
		/// are parsed here.
		/// </summary>
		private void OpenJBCashBox(string a_strNetIP, string a_strPort)
		{
			// IPAddress.Parse and int.Parse throw on malformed text before any socket exists, so
			// nothing has to be cleaned up in that case.
			IPAddress address = IPAddress.Parse(a_strNetIP);
			IPEndPoint endPoint = new IPEndPoint(address, int.Parse(a_strPort));
			// InterNetwork limits the socket to IPv4, so an IPv6 address parsed above fails at
			// Connect.
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				socket.Connect(endPoint);
				// ESC p m t1 t2: 27,112 is ESC p, m=0 selects the first drawer pin, and t1/t2 are
				// the pulse on and off times in 2 ms units. Here that is 128 → 256 ms on and 255 →
				// 510 ms off.
				byte[] kickCommand = new byte[]
				{
					27,
					112,
					0,
					128,
					byte.MaxValue
				};
				socket.Send(kickCommand);
			}
			finally
			{
				socket.Close();
			}
		}

		/// <summary>
		/// Opens a serial port at 8-N-1 style framing with the caller's baud rate and data bits,
		/// sends the drawer pulse, and closes the port.
		/// </summary>
		private void OpenEPSONCashBox(int a_intPortNumber, int a_intBaudRate, int a_intDataBits)
		{
			SerialPort serialPort = new SerialPort();
			// The port number is appended to "COM", so 3 becomes "COM3".
			serialPort.PortName = "COM" + a_intPortNumber.ToString();
			serialPort.BaudRate = a_intBaudRate;
			serialPort.DataBits = a_intDataBits;
			serialPort.ReadTimeout = 2000;
			serialPort.Parity = System.IO.Ports.Parity.None;
			serialPort.StopBits = StopBits.One;
			try
			{
				serialPort.Open();
				// The same ESC p command as the TCP path, with t1 = t2 = 69, which is 138 ms each
				// in 2 ms units.
				byte[] kickCommand = new byte[]
				{
					27,
					112,
					0,
					69,
					69
				};
				serialPort.Write(kickCommand, 0, kickCommand.Length);
				// Waits 100 ms before Close so the written bytes have time to leave the port.
				Thread.Sleep(100);
			}
			finally
			{
				serialPort.Close();
			}
		}

		/// <summary>
		/// The name is marshalled as an ANSI string. The last parameter carries either a serial
		/// handshake code or one of the POS_OPEN_* mode codes.
		/// </summary>
		[DllImport("COMPOSDLL.dll", CharSet = CharSet.Ansi)]
		public static extern IntPtr POS_Open([MarshalAs(UnmanagedType.LPStr)] string lpName, uint nComBaudrate, uint nComDataBits, uint nComStopBits, uint nComParity, uint nParam);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_Close();

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_Reset();

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_SetMotionUnit(uint nHorizontalMU, uint nVerticalMU);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_SetCharSetAndCodePage(uint nCharSet, uint nCodePage);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_S_TextOut([MarshalAs(UnmanagedType.LPStr)] string pszString, uint nOrgx, uint nWidthTimes, uint nHeightTimes, uint nFontType, uint nFontStyle);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_SetMode(uint nPrintMode);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_SetLineSpacing(uint nDistance);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_SetRightSpacing(int nDistance);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_FeedLine();

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_FeedLines(uint nLines);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_CutPaper(uint nMode, uint nDistance);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_SetRightSpacing(uint nDistance);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_PreDownloadBmpToRAM([MarshalAs(UnmanagedType.LPStr)] string pszPath, uint nID);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_S_DownloadAndPrintBmp([MarshalAs(UnmanagedType.LPStr)] string pszPath, uint nOrgx, uint nMode);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_S_PrintBmpInRAM(uint nID, uint nOrgx, uint nMode);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_S_PrintBmpInFlash(uint nID, uint nOrgx, uint nMode);

		/// <summary>
		/// These status queries take a caller-allocated byte buffer, which the native side fills.
		/// </summary>
		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_RTQueryStatus(byte[] address);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_QueryStatus(byte[] pszStatus, int nTimeouts);

		/// <summary>
		/// Unlike most imports here, this one returns int and writes the status to a single out
		/// byte.
		/// </summary>
		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern int POS_NETQueryStatus([MarshalAs(UnmanagedType.LPStr)] string ipAddress, out byte pszStatus);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_S_SetBarcode([MarshalAs(UnmanagedType.LPStr)] string pszInfo, uint nOrgx, uint nType, uint nWidthX, uint nheight, uint nHriFontType, uint nHriFontPosition, uint nBytesOfInfo);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_PL_SetArea(uint nOrgx, uint nOrgY, uint nWidth, uint nheight, uint nDirection);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_PL_TextOut([MarshalAs(UnmanagedType.LPStr)] string pszString, uint nOrgx, uint nOrgY, uint nWidthTimes, uint nHeightTimes, uint nFontType, uint nFontStyle);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_PL_PrintBmpInRAM(uint nID, uint nOrgx, uint nOrgY, uint nMode);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_PL_PrintBmpInFlash(uint nID, uint nOrgx, uint nOrgY, uint nMode);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_PL_SetBarcode([MarshalAs(UnmanagedType.LPStr)] string pszInfo, uint nOrgx, uint nOrgY, uint nType, uint nWidthX, uint nheight, uint nHriFontType, uint nHriFontPosition, uint nBytesOfInfo);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_PL_Clear();

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_PL_Print();

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_KickOutDrawer(uint nID, uint nOnTimes, uint nOffTimes);

		/// <summary>
		/// StartDoc/EndDoc return bool rather than the IntPtr status codes the other calls use.
		/// </summary>
		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern bool POS_StartDoc();

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern bool POS_EndDoc();

		/// <summary>
		/// Read and write take an explicit port handle, such as the POS_IntPtr value, instead of
		/// relying on the library's current port.
		/// </summary>
		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_WriteFile(IntPtr hPort, byte[] pszData, uint nBytesToWrite);

		[DllImport("COMPOSDLL.dll", SetLastError = true)]
		public static extern IntPtr POS_ReadFile(IntPtr hPort, byte[] pszData, uint nBytesToRead, uint nTimeouts);

		/// <summary>
		/// Returns the fixed _DllVer string and never queries the native library.
		/// </summary>
		public string GetDllVer
		{
			get
			{
				return _DllVer;
			}
		}

		/// <summary>
		/// Converts the SerialPort's settings into the library's codes and opens the port. The
		/// SerialPort itself is only read and is never opened here.
		/// </summary>
		public bool OpenComPort(ref SerialPort PrintSerialPort)
		{
			// Stays 0 (one stop bit) if StopBits matches none of the three cases, such as
			// StopBits.None.
			uint stopBitsCode = 0u;
			if (PrintSerialPort.StopBits == StopBits.One)
			{
				stopBitsCode = POS_COM_ONESTOPBIT;
			}
			if (PrintSerialPort.StopBits == StopBits.OnePointFive)
			{
				stopBitsCode = POS_COM_ONE5STOPBITS;
			}
			if (PrintSerialPort.StopBits == StopBits.Two)
			{
				stopBitsCode = POS_COM_TWOSTOPBITS;
			}
			// The checks are independent ifs on one value, so at most one assignment takes effect.
			// If nothing matches, the result stays 0, which is no parity.
			uint parityCode = 0u;
			if (PrintSerialPort.Parity == System.IO.Ports.Parity.None)
			{
				parityCode = POS_COM_NOPARITY;
			}
			if (PrintSerialPort.Parity == System.IO.Ports.Parity.Even)
			{
				parityCode = POS_COM_EVENPARITY;
			}
			if (PrintSerialPort.Parity == System.IO.Ports.Parity.Odd)
			{
				parityCode = POS_COM_ODDPARITY;
			}
			if (PrintSerialPort.Parity == System.IO.Ports.Parity.Space)
			{
				parityCode = POS_COM_SPACEPARITY;
			}
			if (PrintSerialPort.Parity == System.IO.Ports.Parity.Mark)
			{
				parityCode = POS_COM_MARKPARITY;
			}
			// If no case matches, this stays 0, which equals POS_COM_DTR_DSR rather than the
			// no-handshake code.
			uint handshakeCode = 0u;
			if (PrintSerialPort.Handshake == Handshake.None)
			{
				handshakeCode = POS_COM_NO_HANDSHAKE;
			}
			if (PrintSerialPort.Handshake == Handshake.RequestToSend)
			{
				handshakeCode = POS_COM_RTS_CTS;
			}
			// Combined RTS plus XON/XOFF is sent as plain RTS_CTS, because the library has no
			// combined code.
			if (PrintSerialPort.Handshake == Handshake.RequestToSendXOnXOff)
			{
				handshakeCode = POS_COM_RTS_CTS;
			}
			if (PrintSerialPort.Handshake == Handshake.XOnXOff)
			{
				handshakeCode = POS_COM_XON_XOFF;
			}
			// The cast to uint keeps BaudRate and DataBits unchanged for their positive values,
			// for example 9600 and 8.
			POS_IntPtr = POS_Open(PrintSerialPort.PortName, (uint)PrintSerialPort.BaudRate, (uint)PrintSerialPort.DataBits, stopBitsCode, parityCode, handshakeCode);
			// -1 is the handle POS_Open returns on failure. Any other value, including zero,
			// counts as success.
			if (POS_IntPtr != new IntPtr(-1))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sends zeros for the serial settings, since only the name and the parallel mode code 18
		/// matter here.
		/// </summary>
		public bool OpenLPTPort(string LPTPortName)
		{
			POS_IntPtr = POS_Open(LPTPortName, 0u, 0u, 0u, 0u, POS_OPEN_PARALLEL_PORT);
			if (POS_IntPtr != new IntPtr(-1))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The address string is passed as the port name, and the mode code 21 selects the network
		/// path.
		/// </summary>
		public bool OpenNetPort(string IPAddress)
		{
			POS_IntPtr = POS_Open(IPAddress, 0u, 0u, 0u, 0u, POS_OPEN_NETPORT);
			if (POS_IntPtr != new IntPtr(-1))
			{
				return true;
			}
			return false;
		}

		public bool OpenUSBPort(string USBPortName)
		{
			POS_IntPtr = POS_Open(USBPortName, 0u, 0u, 0u, 0u, POS_OPEN_BYUSB_PORT);
			if (POS_IntPtr != new IntPtr(-1))
			{
				return true;
			}
			return false;
		}

		public bool OpenPrinter(string PrintName)
		{
			POS_IntPtr = POS_Open(PrintName, 0u, 0u, 0u, 0u, POS_OPEN_PRINTNAME);
			if (POS_IntPtr != new IntPtr(-1))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true only when POS_Close reports POS_SUCCESS (1001). Any other code, or any
		/// exception, gives false.
		/// </summary>
		public bool ClosePrinterPort()
		{
			try
			{
				// POS_SUCCESS is cast to IntPtr so the comparison is against the raw pointer-sized
				// return value.
				return POS_Close() == (IntPtr)POS_SUCCESS;
			}
			catch (Exception ex)
			{
				// Exceptions such as a missing native DLL are written to the console rather than
				// thrown, so callers see only false.
				Console.WriteLine("关闭错误" + ex);
			}
			return false;
		}
	}
}
