using System.Collections.Generic;

namespace M_Model
{
    public delegate void InstallVSPDHandle(object sender, bool result);
    /// <summary>
    /// Raised once for each CreatePair request. succeed is false when one of the ports is already
    /// in use, and port1 and port2 repeat the requested names.
    /// </summary>
    public delegate void CreatePairHnadle(object sender, bool succeed, string port1, string port2);

    /// <summary>
    /// 虚拟串口信息
    /// Virtual serial port information.
    /// </summary>
    public class vspdInfo
    {
        public string name;
        /// <summary>
        /// Stays null while no program has the port open.
        /// </summary>
        public string applicationName;
        public uint RxCount;
        public uint TxCount;
        public uint ConnectedInstance;
        public uint baudrate;
        public LineControl lineControl;
        public Wiring wiring;
        public HandFlow handFlow;
        public State state;
        /// <summary>
        /// Empty, not null, for a port that has no access entries.
        /// </summary>
        public List<ProgramAccess> accessList;
    }

    public class LineControl
    {
        public byte stopBits;
        public byte parity;
        public byte wordLength;
    }

    public class Wiring
    {
        public byte DTR;
        public byte RTS;
        public byte OUT1;
        public byte OUT2;
    }

    public class HandFlow
    {
        public int controlHandShake;
        public int flowReplace;
        public uint XoffLimit;
        public uint XonLimit;
    }

    public class State
    {
        public bool Opened;
        public bool StrictBaudrate;
        public bool Break;
    }

    public class ProgramAccess
    {
        public int AccessState;
        public string Mask;
    }
}
