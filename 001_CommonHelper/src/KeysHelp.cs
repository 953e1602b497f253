using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Collections;

namespace CommonHelper
{
    /// <summary>
    /// Maps Windows Forms key codes to text and reads the live up/down or on/off state of a key.
    /// Both methods are static and keep no state between calls.
    /// </summary>
    public class KeysHelp
    {
        #region 获取Keys转换为字符串
        /// <summary>
        /// 获取Keys转换为字符串
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string KeyToString(Keys key)
        {
            // The outer switch only screens out the four mask and modifier values. Everything else
            // goes to the inner switch.
            switch (key)
            {
                // Keys.KeyCode (0xFFFF), Keys.Shift (0x10000), Keys.Modifiers (0xFFFF0000) and
                // Keys.Control (0x20000) are masks or modifier flags, not single keys. They break
                // out here and reach the final return "".
                case Keys.KeyCode:
                    break;
                case Keys.Shift:
                    break;
                case Keys.Modifiers:
                    break;
                case Keys.Control:
                    break;
                default:
                    #region
                    // The inner switch returns from every branch, including default. Control
                    // therefore never falls out of it to the statement after the outer switch.
                    switch (key)
                    {
                        // Keys.None (0) maps to "" like the other non-printing keys. An empty
                        // result cannot be told apart from "no key".
                        case Keys.None:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton:
                            #region 
                            return "";
                        #endregion
                        case Keys.RButton:
                            #region 
                            return "";
                        #endregion
                        case Keys.Cancel:
                            #region 
                            return "";
                        #endregion
                        case Keys.MButton:
                            #region 
                            return "";
                        #endregion
                        case Keys.XButton1:
                            #region 
                            return "";
                        #endregion
                        case Keys.XButton2:
                            #region 
                            return "";
                        #endregion
                        // Many labels are ORs of named members that produce an unnamed virtual-key
                        // number. For example, LButton | RButton | MButton = 1 | 2 | 4 = 7. Two
                        // labels with the same number would not compile, so each one here is a
                        // distinct code.
                        case Keys.LButton | Keys.RButton | Keys.MButton:
                            #region 
                            return "";
                        #endregion
                        case Keys.Back:
                            #region 
                            return "";
                        #endregion
                        case Keys.Tab:
                            #region 
                            return "";
                        #endregion
                        case Keys.LineFeed:
                            #region 
                            return "";
                        #endregion
                        // LButton | RButton | Back = 1 | 2 | 8 = 11. It is an unnamed code between
                        // Tab (9) and Clear (12).
                        case Keys.LButton | Keys.RButton | Keys.Back:
                            #region 
                            return "";
                        #endregion
                        case Keys.Clear:
                            #region 
                            return "";
                        #endregion
                        case Keys.Return:
                            #region 
                            return "";
                        #endregion
                        // RButton | MButton | Back = 2 | 4 | 8 = 14, and the next case is 1 | 2 |
                        // 4 | 8 = 15. Both fall between Return (13) and ShiftKey (16).
                        case Keys.RButton | Keys.MButton | Keys.Back:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.RButton | Keys.MButton | Keys.Back:
                            #region 
                            return "";
                        #endregion
                        case Keys.ShiftKey:
                            #region 
                            return "";
                        #endregion
                        case Keys.ControlKey:
                            #region 
                            return "";
                        #endregion
                        case Keys.Menu:
                            #region 
                            return "";
                        #endregion
                        case Keys.Pause:
                            #region 
                            return "";
                        #endregion
                        case Keys.Capital:
                            #region 
                            return "";
                        #endregion
                        case Keys.KanaMode:
                            #region 
                            return "";
                        #endregion
                        // RButton | MButton | ShiftKey = 2 | 4 | 16 = 22. It sits in the gap after
                        // KanaMode (21).
                        case Keys.RButton | Keys.MButton | Keys.ShiftKey:
                            #region 
                            return "";
                        #endregion
                        case Keys.JunjaMode:
                            #region 
                            return "";
                        #endregion
                        case Keys.FinalMode:
                            #region 
                            return "";
                        #endregion
                        case Keys.HanjaMode:
                            #region 
                            return "";
                        #endregion
                        // RButton | Back | ShiftKey = 2 | 8 | 16 = 26. It sits in the gap after
                        // HanjaMode (25).
                        case Keys.RButton | Keys.Back | Keys.ShiftKey:
                            #region 
                            return "";
                        #endregion
                        case Keys.Escape:
                            #region 
                            return "";
                        #endregion
                        case Keys.IMEConvert:
                            #region 
                            return "";
                        #endregion
                        case Keys.IMENonconvert:
                            #region 
                            return "";
                        #endregion
                        case Keys.IMEAccept:
                            #region 
                            return "";
                        #endregion
                        case Keys.IMEModeChange:
                            #region 
                            return "";
                        #endregion
                        case Keys.Space:
                            #region 
                            return "";
                        #endregion
                        case Keys.Prior:
                            #region 
                            return "";
                        #endregion
                        case Keys.Next:
                            #region 
                            return "";
                        #endregion
                        case Keys.End:
                            #region 
                            return "";
                        #endregion
                        case Keys.Home:
                            #region 
                            return "";
                        #endregion
                        case Keys.Left:
                            #region 
                            return "";
                        #endregion
                        case Keys.Up:
                            #region 
                            return "";
                        #endregion
                        case Keys.Right:
                            #region 
                            return "";
                        #endregion
                        case Keys.Down:
                            #region 
                            return "";
                        #endregion
                        case Keys.Select:
                            #region 
                            return "";
                        #endregion
                        case Keys.Print:
                            #region 
                            return "";
                        #endregion
                        case Keys.Execute:
                            #region 
                            return "";
                        #endregion
                        case Keys.Snapshot:
                            #region 
                            return "";
                        #endregion
                        case Keys.Insert:
                            #region 
                            return "";
                        #endregion
                        case Keys.Delete:
                            #region 
                            return "";
                        #endregion
                        case Keys.Help:
                            #region 
                            return "";
                        #endregion
                        // The top-row digit keys D0 to D9 (48 to 57) return "". Only the numeric
                        // keypad digits further down produce digit text.
                        case Keys.D0:
                            #region 
                            return "";
                        #endregion
                        case Keys.D1:
                            #region 
                            return "";
                        #endregion
                        case Keys.D2:
                            #region 
                            return "";
                        #endregion
                        case Keys.D3:
                            #region 
                            return "";
                        #endregion
                        case Keys.D4:
                            #region 
                            return "";
                        #endregion
                        case Keys.D5:
                            #region 
                            return "";
                        #endregion
                        case Keys.D6:
                            #region 
                            return "";
                        #endregion
                        case Keys.D7:
                            #region 
                            return "";
                        #endregion
                        case Keys.D8:
                            #region 
                            return "";
                        #endregion
                        case Keys.D9:
                            #region 
                            return "";
                        #endregion
                        // These six ORed labels give 58 to 63, the unnamed codes between D9 (57)
                        // and the letter A (65). Example: RButton | Back | ShiftKey | Space = 2 +
                        // 8 + 16 + 32 = 58.
                        case Keys.RButton | Keys.Back | Keys.ShiftKey | Keys.Space:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.RButton | Keys.Back | Keys.ShiftKey | Keys.Space:
                            #region 
                            return "";
                        #endregion
                        case Keys.MButton | Keys.Back | Keys.ShiftKey | Keys.Space:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.MButton | Keys.Back | Keys.ShiftKey | Keys.Space:
                            #region 
                            return "";
                        #endregion
                        case Keys.RButton | Keys.MButton | Keys.Back | Keys.ShiftKey | Keys.Space:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.RButton | Keys.MButton | Keys.Back | Keys.ShiftKey | Keys.Space:
                            #region 
                            return "";
                        #endregion
                        // 64 has no Keys member. It is written as a cast so the case can still be
                        // listed.
                        case (Keys)64:
                            #region 
                            return "";
                        #endregion
                        // The letter keys A to Z (65 to 90) all return "". Letter input therefore
                        // produces no text through this method.
                        case Keys.A:
                            #region 
                            return "";

                        #endregion
                        case Keys.B:
                            #region 
                            return "";

                        #endregion
                        case Keys.C:
                            #region 
                            return "";

                        #endregion
                        case Keys.D:
                            #region 
                            return "";

                        #endregion
                        case Keys.E:
                            #region 
                            return "";

                        #endregion
                        case Keys.F:
                            #region 
                            return "";

                        #endregion
                        case Keys.G:
                            #region 
                            return "";

                        #endregion
                        case Keys.H:
                            #region 
                            return "";

                        #endregion
                        case Keys.I:
                            #region 
                            return "";

                        #endregion
                        case Keys.J:
                            #region 
                            return "";

                        #endregion
                        case Keys.K:
                            #region 
                            return "";

                        #endregion
                        case Keys.L:
                            #region 
                            return "";

                        #endregion
                        case Keys.M:
                            #region 
                            return "";

                        #endregion
                        case Keys.N:
                            #region 
                            return "";

                        #endregion
                        case Keys.O:
                            #region 
                            return "";

                        #endregion
                        case Keys.P:
                            #region 
                            return "";

                        #endregion
                        case Keys.Q:
                            #region 
                            return "";

                        #endregion
                        case Keys.R:
                            #region 
                            return "";

                        #endregion
                        case Keys.S:
                            #region 
                            return "";

                        #endregion
                        case Keys.T:
                            #region 
                            return "";

                        #endregion
                        case Keys.U:
                            #region 
                            return "";

                        #endregion
                        case Keys.V:
                            #region 
                            return "";

                        #endregion
                        case Keys.W:
                            #region 
                            return "";

                        #endregion
                        case Keys.X:
                            #region 
                            return "";

                        #endregion
                        case Keys.Y:
                            #region 
                            return "";

                        #endregion
                        case Keys.Z:
                            #region 
                            return "";

                        #endregion
                        case Keys.LWin:
                            #region 
                            return "";
                        #endregion
                        case Keys.RWin:
                            #region 
                            return "";
                        #endregion
                        case Keys.Apps:
                            #region 
                            return "";
                        #endregion
                        // IMEAccept | B = 0x1E | 0x42 = 0x5E. It is the unnamed code between Apps
                        // (0x5D) and Sleep (0x5F).
                        case Keys.IMEAccept | Keys.B:
                            #region 
                            return "";
                        #endregion
                        case Keys.Sleep:
                            #region 
                            return "";
                        #endregion
                        // NumPad0 to NumPad9 (96 to 105) are among the few branches that produce a
                        // digit. The text does not depend on Num Lock, because only the key code
                        // is examined.
                        case Keys.NumPad0:
                            return "0";
                        case Keys.NumPad1:
                            return "1";
                        case Keys.NumPad2:
                            return "2";
                        case Keys.NumPad3:
                            return "3";
                        case Keys.NumPad4:
                            return "4";
                        case Keys.NumPad5:
                            return "5";
                        case Keys.NumPad6:
                            return "6";
                        case Keys.NumPad7:
                            return "7";
                        case Keys.NumPad8:
                            return "8";
                        case Keys.NumPad9:
                            return "9";
                        // The keypad operator keys return their symbol. Separator returns "" and
                        // is the exception in this group.
                        case Keys.Multiply:
                            return "*";
                        case Keys.Add:
                            return "+";
                        case Keys.Separator:
                            return "";
                        case Keys.Subtract:
                            return "-";
                        case Keys.Decimal:
                            return ".";
                        case Keys.Divide:
                            return "/";
                        case Keys.F1:
                            #region 
                            return "";
                        #endregion
                        case Keys.F2:
                            #region 
                            return "";
                        #endregion
                        case Keys.F3:
                            #region 
                            return "";
                        #endregion
                        case Keys.F4:
                            #region 
                            return "";
                        #endregion
                        case Keys.F5:
                            #region 
                            return "";
                        #endregion
                        case Keys.F6:
                            #region 
                            return "";
                        #endregion
                        case Keys.F7:
                            #region 
                            return "";
                        #endregion
                        case Keys.F8:
                            #region 
                            return "";
                        #endregion
                        case Keys.F9:
                            #region 
                            return "";
                        #endregion
                        case Keys.F10:
                            #region 
                            return "";
                        #endregion
                        case Keys.F11:
                            #region 
                            return "";
                        #endregion
                        case Keys.F12:
                            #region 
                            return "";
                        #endregion
                        case Keys.F13:
                            #region 
                            return "";
                        #endregion
                        case Keys.F14:
                            #region 
                            return "";
                        #endregion
                        case Keys.F15:
                            #region 
                            return "";
                        #endregion
                        case Keys.F16:
                            #region 
                            return "";
                        #endregion
                        case Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.F18:
                            #region 
                            return "";
                        #endregion
                        case Keys.F19:
                            #region 
                            return "";
                        #endregion
                        case Keys.F20:
                            #region 
                            return "";
                        #endregion
                        case Keys.F21:
                            #region 
                            return "";
                        #endregion
                        case Keys.F22:
                            #region 
                            return "";
                        #endregion
                        case Keys.F23:
                            #region 
                            return "";
                        #endregion
                        case Keys.F24:
                            #region 
                            return "";
                        #endregion
                        // Back | F17 = 8 | 128 = 136, and the next seven labels add the LButton,
                        // RButton and MButton bits, giving 137 to 143. These are the unnamed codes
                        // after F24 (135).
                        case Keys.Back | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.Back | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.RButton | Keys.Back | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.RButton | Keys.Back | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.MButton | Keys.Back | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.MButton | Keys.Back | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.RButton | Keys.MButton | Keys.Back | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.RButton | Keys.MButton | Keys.Back | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.NumLock:
                            #region 
                            return "";
                        #endregion
                        case Keys.Scroll:
                            #region 
                            return "";
                        #endregion
                        // These twelve ORed labels cover 146 to 159, the unnamed codes between
                        // Scroll (145) and LShiftKey (160). Example: RButton | ShiftKey | F17 = 2
                        // + 16 + 128 = 146.
                        case Keys.RButton | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.RButton | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.MButton | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.MButton | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.RButton | Keys.MButton | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.RButton | Keys.MButton | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.Back | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.Back | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.RButton | Keys.Back | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.RButton | Keys.Back | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.MButton | Keys.Back | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.MButton | Keys.Back | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.RButton | Keys.MButton | Keys.Back | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.RButton | Keys.MButton | Keys.Back | Keys.ShiftKey | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LShiftKey:
                            #region 
                            return "";
                        #endregion
                        case Keys.RShiftKey:
                            #region 
                            return "";
                        #endregion
                        case Keys.LControlKey:
                            #region 
                            return "";
                        #endregion
                        case Keys.RControlKey:
                            #region 
                            return "";
                        #endregion
                        case Keys.LMenu:
                            #region 
                            return "";
                        #endregion
                        case Keys.RMenu:
                            #region 
                            return "";
                        #endregion
                        case Keys.BrowserBack:
                            #region 
                            return "";
                        #endregion
                        case Keys.BrowserForward:
                            #region 
                            return "";
                        #endregion
                        case Keys.BrowserRefresh:
                            #region 
                            return "";
                        #endregion
                        case Keys.BrowserStop:
                            #region 
                            return "";
                        #endregion
                        case Keys.BrowserSearch:
                            #region 
                            return "";
                        #endregion
                        case Keys.BrowserFavorites:
                            #region 
                            return "";
                        #endregion
                        case Keys.BrowserHome:
                            #region 
                            return "";
                        #endregion
                        case Keys.VolumeMute:
                            #region 
                            return "";
                        #endregion
                        case Keys.VolumeDown:
                            #region 
                            return "";
                        #endregion
                        case Keys.VolumeUp:
                            #region 
                            return "";
                        #endregion
                        case Keys.MediaNextTrack:
                            #region 
                            return "";
                        #endregion
                        case Keys.MediaPreviousTrack:
                            #region 
                            return "";
                        #endregion
                        case Keys.MediaStop:
                            #region 
                            return "";
                        #endregion
                        case Keys.MediaPlayPause:
                            #region 
                            return "";
                        #endregion
                        case Keys.LaunchMail:
                            #region 
                            return "";
                        #endregion
                        case Keys.SelectMedia:
                            #region 
                            return "";
                        #endregion
                        case Keys.LaunchApplication1:
                            #region 
                            return "";
                        #endregion
                        case Keys.LaunchApplication2:
                            #region 
                            return "";
                        #endregion
                        // Back | ShiftKey | Space | F17 = 8 + 16 + 32 + 128 = 184, and adding
                        // LButton gives 185. These are the two codes just before OemSemicolon
                        // (186).
                        case Keys.Back | Keys.ShiftKey | Keys.Space | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.LButton | Keys.Back | Keys.ShiftKey | Keys.Space | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        // The OEM punctuation keys return their unshifted symbol, except Oemplus,
                        // which returns "+". No shifted form is ever returned, because modifier
                        // bits make the value miss every case.
                        case Keys.OemSemicolon://186
                            return ";";
                        case Keys.Oemplus:
                            return "+";
                        case Keys.Oemcomma:
                            return ",";
                        case Keys.OemMinus:
                            return "-";
                        case Keys.OemPeriod:
                            return ".";
                        case Keys.OemQuestion:
                            return "/";
                        case Keys.Oemtilde:
                            return "`";
                        // Letter | F17 sets bit 0x80 on a letter code. Example: A | F17 = 0x41 |
                        // 0x80 = 0xC1. This covers 0xC1 to 0xDA, the unnamed codes after Oemtilde
                        // (0xC0), and each of these branches returns "1".
                        case Keys.A | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.B | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.C | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.D | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.E | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.F | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.G | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.H | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.I | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.J | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.K | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.L | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.M | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.N | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.O | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.P | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.Q | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.R | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.S | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.T | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.U | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.V | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.W | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.X | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.Y | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        case Keys.Z | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        // The bracket, pipe and quote keys return their unshifted characters. Oem8
                        // returns "?".
                        case Keys.OemOpenBrackets:
                            #region 
                            return "[";
                        #endregion
                        case Keys.OemPipe:
                            #region 
                            return "|";
                        #endregion
                        case Keys.OemCloseBrackets:
                            #region 
                            return "]";
                        #endregion
                        case Keys.OemQuotes:
                            #region 
                            return "'";
                        #endregion
                        case Keys.Oem8:
                            #region 
                            return "?";
                        #endregion
                        // Keypad code | F17 sets bit 0x80 on 0x60 to 0x6F, which reaches the codes
                        // 0xE0 to 0xEF. Named members in that range, such as OemBackslash (0xE2),
                        // ProcessKey (0xE5) and Packet (0xE7), appear here in place of the ORed
                        // form.
                        case Keys.NumPad0 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        // NumPad1 | F17 = 0x61 | 0x80 = 0xE1. This branch returns "1", while its
                        // neighbours in this range return "".
                        case Keys.NumPad1 | Keys.F17:
                            #region 
                            return "1";
                        #endregion
                        // OemBackslash is 0xE2, which equals NumPad2 | F17. That is why it sits in
                        // the middle of the ORed keypad labels.
                        case Keys.OemBackslash:
                            #region OemBackslash
                            return "\\";
                        #endregion
                        case Keys.NumPad3 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.NumPad4 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.ProcessKey:
                            #region 
                            return "";
                        #endregion
                        case Keys.NumPad6 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.Packet:
                            #region 
                            return "";
                        #endregion
                        case Keys.NumPad8 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.NumPad9 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.Multiply | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.Add | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.Separator | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.Subtract | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.Decimal | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.Divide | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        // F1 | F17 to F6 | F17 give 0xF0 to 0xF5, the unnamed codes just before
                        // Attn (0xF6).
                        case Keys.F1 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.F2 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.F3 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.F4 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.F5 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.F6 | Keys.F17:
                            #region 
                            return "";
                        #endregion
                        case Keys.Attn:
                            #region 
                            return "";
                        #endregion
                        case Keys.Crsel:
                            #region 
                            return "";
                        #endregion
                        case Keys.Exsel:
                            #region 
                            return "";
                        #endregion
                        case Keys.EraseEof:
                            #region 
                            return "";
                        #endregion
                        case Keys.Play:
                            #region 
                            return "";
                        #endregion
                        case Keys.Zoom:
                            #region 
                            return "";
                        #endregion
                        case Keys.NoName:
                            #region 
                            return "";
                        #endregion
                        case Keys.Pa1:
                            #region 
                            return "";
                        #endregion
                        case Keys.OemClear:
                            #region 
                            return "";
                        #endregion
                        // Any value not listed, including every value with a modifier bit set,
                        // gives "".
                        default:
                            return "";
                    }
                    #endregion
            }
            // This line is reached only by the four values that break out of the outer switch.
            return "";
        }

        #endregion

        #region 获取按键状态
        /// <summary>
        /// 获取按键状态
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool KeyStatus(Keys key)
        {
            // This switch strips a modifier flag from values as they arrive combined with their
            // own key. For example, a Control key event carries Keys.Control | Keys.ControlKey
            // (0x20011), which becomes ControlKey (0x11) before the lookup.
            switch (key)
            {
                // Capital is assigned to itself, so this case leaves the value as it was.
                case Keys.Capital:
                    key = Keys.Capital;
                    break;
                case Keys.Control | Keys.ControlKey:
                    key = Keys.ControlKey;
                    break;
                case Keys.Shift | Keys.ShiftKey:
                    key = Keys.ShiftKey;
                    break;
                // Control | Alt | Menu (0x60012), as AltGr arrives, is rewritten to ControlKey
                // (0x11), so the later int cast passes a plain virtual key.
                case Keys.Control | Keys.Alt | Keys.Menu:
                    key = Keys.ControlKey;
                    break;
                // All other values, including plain ShiftKey or ControlKey without a flag, go to
                // the lookup unchanged.
                default:
                    break;
            }
            // For the three toggle keys, bit 0 of the returned state is read. In the state word
            // this low-order bit means "toggled on", for example Caps Lock lit. The bit array
            // takes its bits from the bytes in memory order, so index 0 is the lowest bit of the
            // first byte.
            if (key == Keys.Capital || key == Keys.NumLock || key == Keys.Scroll)
                return new BitArray(BitConverter.GetBytes(WinAPI.GetKeyState((int)key)))[0];
            // For every other key, bit 15 is read. This is the top bit of the 16-bit state and
            // means "currently down". With the little-endian bytes of BitConverter on Windows,
            // index 15 is the high bit of the second byte.
            return new BitArray(BitConverter.GetBytes(WinAPI.GetKeyState((int)key)))[15];
        }
        #endregion
    }


}
