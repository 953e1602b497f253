using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace CommonHelper
{
    /// <summary>  
    /// WinAPI printer functions  
    /// </summary>  
    public class PrinterHookWinAPI
    {
        #region Fields 
        #region Unmanaged functions  

        /// <summary>  
        /// The DocInfo class used to pass parameters to StartDocPrinter unmanaged function  
        /// </summary>  
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            /// <summary>  
            /// Constructor  
            /// </summary>  
            public DOCINFOA()
            {
                // All three strings start as null and are marshalled as null ANSI pointers.
                // pOutputFile is never set in this file, so it stays null when printing.
                pDocName = null;
                pOutputFile = null;
                pDataType = null;
            }
            /// <summary>  
            /// The document name  
            /// </summary>  
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            /// <summary>  
            /// The output file name  
            /// </summary>  
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            /// <summary>  
            /// The data type  
            /// </summary>  
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        /// <summary>  
        /// ClosePrinter unmanaged function  
        /// </summary>  
        /// <param name="hPrinter">The current printer handle</param>  
        /// <returns>True on success, false on failure</returns>  
        [DllImport("winspool.drv")]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>  
        /// EndDocPrinter unmanaged function  
        /// </summary>  
        /// <param name="hPrinter">The current printer handle</param>  
        /// <returns>True on success, false on failure</returns>  
        [DllImport("winspool.drv")]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        /// <summary>  
        /// EndPagePrinter unmanaged function  
        /// </summary>  
        /// <param name="hPrinter">The current printer handle</param>  
        /// <returns>True on success, false on failure</returns>  
        [DllImport("winspool.drv")]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        /// <summary>  
        /// Used to get a printer changes notification handle  
        /// </summary>  
        /// <param name="hPrinter">The current printer handle</param>  
        /// <param name="fdwFlags">Changes flags to watch on</param>  
        /// <param name="fdwOptions">Options flags</param>  
        /// <param name="pPrinterNotifyOptions">Pointer to a PrinterNotifyOptions structure</param>  
        /// <returns>The changes notification handle on success</returns>  
        [DllImport("winspool.drv", SetLastError = true)]
        public static extern IntPtr FindFirstPrinterChangeNotification(IntPtr hPrinter, Int32 fdwFlags, Int32 fdwOptions, IntPtr pPrinterNotifyOptions);

        /// <summary>  
        /// Used to get next printer changes notification  
        /// </summary>  
        /// <param name="hChange">The changes notification handle</param>  
        /// <param name="pdwChange">Indicate which change occurred</param>  
        /// <param name="pPrinterNotifyOptions">Pointer to a PrinterNotifyOptions structure</param>  
        /// <param name="pPrinterNotifyInfo">Pointer to a PrinterNotifyInfo structure</param>  
        /// <returns>Nonzero on success</returns>  
        [DllImport("winspool.drv", SetLastError = true)]
        public static extern IntPtr FindNextPrinterChangeNotification(IntPtr hChange, ref Int32 pdwChange, IntPtr pPrinterNotifyOptions, IntPtr pPrinterNotifyInfo);

        /// <summary>  
        /// OpenPrinter unmanaged function  
        /// </summary>  
        /// <param name="szPrinter">Printer name</param>  
        /// <param name="hPrinter">Printer handle</param>  
        /// <param name="pd">Not used</param>  
        /// <returns>True on success, false on failure</returns>  
        [DllImport("winspool.drv")]
        public static extern bool OpenPrinter(string szPrinter, out IntPtr hPrinter, IntPtr pd);

        /// <summary>  
        /// StartDocPrinter unmanaged function  
        /// </summary>  
        /// <param name="hPrinter">The current printer handle</param>  
        /// <param name="level">The information level  (us version 1)</param>  
        /// <param name="di">DocInfo class (us class DOCINFOA)</param>  
        /// <returns>True on success, false on failure</returns>  
        [DllImport("winspool.drv")]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        /// <summary>  
        /// StartPagePrinter unmanaged function  
        /// </summary>  
        /// <param name="hPrinter">The current printer handle</param>  
        /// <returns>True on success, false on failure</returns>  
        [DllImport("winspool.drv")]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        /// <summary>  
        /// WritePrinter unmanaged function  
        /// </summary>  
        /// <param name="hPrinter">The current printer handle</param>  
        /// <param name="pBytes">Bytes to write</param>  
        /// <param name="dwCount">Byte count to write</param>  
        /// <param name="dwWritten">Return bytes written count</param>  
        /// <returns>True on success, false on failure</returns>  
        [DllImport("winspool.drv")]
        public static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);
        #endregion
        #endregion

        #region Notifications Flags Definitions  

        /// <summary>  
        /// ChangeNotification option:  
        /// Notification when a print job is added to the specified printer or print server.  
        /// </summary>  
        public static int dwChange = 256;
        #endregion

        #region Helper functions

        /// <summary>  
        /// Sends a range of the given buffer to the printer  
        /// </summary>  
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool RawPrint(string printer, List<byte> buf, int offset, int count)
        {
            // An empty or null printer name returns false before the list is touched. GetRange
            // throws when offset or count fall outside the list.
            if (string.IsNullOrEmpty(printer)) return false;

            //convert List to array 
            byte[] bufd = buf.GetRange(offset, count).ToArray();

            // The selected range is copied out, so the later unescaping never changes the caller's
            // list.
            return RawPrint(printer, bufd);
        }

        /// <summary>  
        /// When the function is given a printer name and an array  
        /// of bytes, the function sends those bytes to the print queue.  
        /// Returns true on success, false on failure.  
        /// </summary>  
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool RawPrint(string printer, byte[] buf)
        {
            IntPtr hPrinter = default(IntPtr);      // The printer handle.  
           
            int dwWritten = default(int);           // Number of bytes written.  

            DOCINFOA di = new DOCINFOA();   // Describes the document.  
            // Only a successful WritePrinter sets this to true. A failed open, document start or
            // page start leaves it false.
            bool success = false;           // Assume failure unless you specifically succeed.  
            // A null or empty name fails before any spooler call is made.
            if (String.IsNullOrEmpty(printer))
                return false;
            // Every buffer is unescaped before printing, so raw data that happens to hold a
            // backslash, 'x' and two hex digits is changed as well.
            byte[] ansibuf = Unescape(buf);
            // Open the printer.  
            if (OpenPrinter(printer.Normalize(), out hPrinter, IntPtr.Zero))
            {
                // Fill in the DOCINFO structure.  
                di.pDocName = "My C#.NET RAW Document";
                // "RAW" makes the spooler pass the bytes to the printer as they are, with no
                // driver rendering.
                di.pDataType = "RAW";

                // Start a document.  
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    // Start a page.  
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write your bytes.  
                        success = WritePrinter(hPrinter, ansibuf, ansibuf.Length, out dwWritten);
                        // The page and document are ended even when the write fails, and in the
                        // reverse order they were started, so the job is not left open on the
                        // queue.
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                // The handle is closed on every path that opened it.
                ClosePrinter(hPrinter);
            }
            // If you did not succeed, GetLastError may give more information  
            // about why not.  
            if (success == false)
            {
                // Only FindFirstPrinterChangeNotification and FindNextPrinterChangeNotification
                // are imported with SetLastError, so the value read here need not come from the
                // calls in this method. It is read into a local and not returned.
                int er = Marshal.GetLastWin32Error();
            }


            return success;

        }

        /// <summary>  
        /// !!!For files sent to printer!!!  
        /// Helper function that unescapes hexdecimal chars. 
        /// In .NET, string constants such as "\x00" or "\n" 
        /// are automatically translated at compile time to the corresponding 
        /// characters. However, constructing string constants 
        /// from data received at runtime, C# does not automatically perform the conversion. 
        /// Therefore, we have to do it manually.  
        /// Example: "\x31" is the escaped form of alphanumeric '1'. 
        /// When sending that string to printer it must be send as binary '1' as hex value  
        /// </summary>  
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<byte> Unescape(List<byte> dat)
        {
            //check ascii test, allowed hex in string for printer buffer
            byte[] allhex = System.Text.Encoding.ASCII.GetBytes("0123456789ABCDEFabcdef");
            // Stops three short of the end so dat[i + 3] is always in range; an escape in the last
            // four bytes is still seen, since i = Count - 4 is the final index tried. Because the
            // list shrinks as escapes are replaced, Count is read again on every pass.
            for (int i = 0; i < dat.Count - 3; ++i)
            {
                // Both 'x' and 'X' are accepted as the escape marker.
                if ((dat[i] == '\\') && ((dat[i + 1] == 'x') || (dat[i + 1] == 'X')))
                {
                    //check for ascii hex
                    if (Array.IndexOf(allhex, dat[i + 2]) < 0
                       || Array.IndexOf(allhex, dat[i + 3]) < 0
                       )
                    {
                        // A "\x" not followed by two hex digits is left in the data unchanged.
                        continue;
                    }

                    byte unescapedVal;
                    // Both digits are already known to be hex, so this parse of a two-character
                    // hex string always fits in a byte. The whole list is copied to an array on
                    // each match, so the work grows with the data size times the number of
                    // escapes.
                    if (byte.TryParse(System.Text.Encoding.ASCII.GetString(dat.ToArray(), i + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out unescapedVal))
                    {
                        // Removes the backslash, the 'x' and the first hex digit, so the second
                        // hex digit slides down to index i and is overwritten below. Example:
                        // bytes '\\','x','1','B' become the single byte 0x1B and the list is three
                        // bytes shorter.
                        dat.RemoveRange(i, 3);

                        // The loop then moves on to i + 1, so the new byte is never looked at
                        // again; an escape whose value is itself a backslash cannot start a second
                        // escape.
                        dat[i] = unescapedVal;//it will unescape hex values   
                    }

                }
            }
        
            return dat;
        }

        /// <summary>  
        /// Helper function that unescapes hexdecimal chars. 
        /// In .NET, string constants such as "\x00" or "\n" 
        /// are automatically translated at compile time to the corresponding 
        /// characters. However, constructing string constants 
        /// from data received at runtime, C# does not automatically perform the conversion. 
        /// Therefore, we have to do it manually.  
        /// Example: "\x31" is the escaped form of alphanumeric '1'. 
        /// When sending that string to printer it must be send as binary '1' as hex value  
        /// </summary>  
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] Unescape(byte[] dat)
        {
            // The caller's array is copied into a new list, so the array passed in is never
            // changed; the list overload works in place on the list it is given and also returns
            // it.
            List<byte> r = new List<byte>();
            r.AddRange(dat);
            return Unescape(r).ToArray();
        }
        #endregion
    }
}
