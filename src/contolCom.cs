/*
 * Drives a hex-coded request/reply protocol over one static serial port shared by every method.
 * PortFind probes each system port through QuickCom, which opens it and sends mode "00" with
 * address 0, expecting a reply of 7529. OpenCom opens a chosen port directly. GetComVal frames a
 * request, sends it, and reads one reply ended by '^'. ProcessData and AntiCheckSum then validate
 * that reply and store the result in the shared data field, which GetComVal returns. SetBaud must
 * be called before opening for its rate to apply.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO.Ports;

namespace GUI5R7529
{
    public static class contolCom
    {
        /// <summary>
        /// Opening in QuickCom or OpenCom closes this port first if it is open, so only one port is
        /// in use at a time.
        /// </summary>
        static SerialPort serial = new SerialPort();
        static int baudRate = 0;
        /// <summary>
        /// Holds the result of the latest GetComVal call: either a parsed reply or one of the hex
        /// error codes set below.
        /// </summary>
        static short data = 0;


        public static void CloseCom()
        {
            serial.Close();
        }

        /// <summary>
        /// Zero or negative values make the next open fall back to 19200 baud.
        /// </summary>
        public static void SetBaud(int n)
        {
            baudRate = n;
        }
        /// <summary>
        /// Returns the first port whose probe succeeds and leaves that port open; "COM0" means no
        /// port answered.
        /// </summary>
        public static string PortFind()
        {
            foreach (string portName in SerialPort.GetPortNames())
            {
                if (QuickCom(portName))
                {
                    return portName;
                }
            }
            return "COM0";
        }
        private static bool QuickCom(string comPort)
        {
            if (serial.IsOpen)
                CloseCom();

            if (baudRate > 0)
                serial.BaudRate = baudRate;
            else
                serial.BaudRate = 19200;
            serial.DataBits = 8;
            serial.Parity = Parity.None;
            serial.PortName = comPort;
            serial.ReceivedBytesThreshold = 8;
            serial.WriteTimeout = 500;
            serial.ReadTimeout = 500;
            serial.NewLine = "^";

            if (serial.IsOpen)
                CloseCom();

            try
            {
                serial.Open();
                // 7529 is 0x1d69, so a matching board replies *1d6904^. On a mismatch this returns
                // false with the port still open; the next probe or open closes it.
                int boardId = GetComVal("00",0);
                if(boardId != 7529)
                    return false;
            } 
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool OpenCom(string comPort)
        {
            if (serial.IsOpen)
                CloseCom();

            if (baudRate > 0)
                serial.BaudRate = baudRate;
            else
                serial.BaudRate = 19200;
            serial.DataBits = 8;
            serial.StopBits = StopBits.One;
            serial.Parity = Parity.None;
            serial.PortName = comPort;
            serial.ReceivedBytesThreshold = 8;
            serial.WriteTimeout = 500;//Attention!
            serial.ReadTimeout = 500;
            serial.NewLine = "^";//Attention! your Port must set like this phrase
            try
            {
                serial.Open();
                // Clears stale bytes so the first reply read belongs to the first request.
                serial.DiscardInBuffer();
                serial.DiscardOutBuffer();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static int GetComVal(string mod, short adr)
        {
            string txStr;
            txStr  = "*";
            txStr += mod;
            txStr += adr.ToString("X4").ToLower();
            // For GetComVal("00",0) the checksummed text is *000000: six '0' characters at 48 each
            // give 288, and 288 % 256 = 32, so the frame is *00000020 followed by a carriage
            // return.
            txStr += CheckSum(txStr); 
            txStr += "\r";
            string rxStr="";
            
            for (int k = 0; k < txStr.Length; k++)
            {
                try
                {
                    serial.Write(txStr.ToCharArray(), k, 1);
                }
                catch (Exception)
                {
                    // The codes are parsed as 16-bit hex, so f009, f000, f001 and f002 all come
                    // back as negative ints. A genuine reply with the same four digits returns the
                    // same value.
                    data = Int16.Parse("f009", System.Globalization.NumberStyles.HexNumber);
                    return data;//out put an restriction int
                }
            }

            try
            {
                // ReadLine waits up to ReadTimeout, 500 ms, for the '^' terminator and strips it,
                // so a silent or busy port ends up in the catch.
                rxStr = serial.ReadLine();
            }
            catch (Exception)//The exception was results of  Occupied by another process_or no data receded  
            {     
                data = Int16.Parse("f000", System.Globalization.NumberStyles.HexNumber);//time out
                serial.DiscardInBuffer();
                serial.DiscardOutBuffer();
                return data;
            }
            
            // Restores the terminator that AntiCheckSum expects as the last character.
            rxStr = rxStr + "^";
            if (rxStr != "")
            {
                ProcessData(rxStr);
                serial.DiscardInBuffer();
            }
            return  data;
        }

        static string CheckSum(string s)
        {
            Int16 sum = 0;
            char[] word = s.ToCharArray();

            // Starts at 1 so the leading '*' is left out of the sum.
            for (int k = 1; k < word.Length; k++)
            {
                sum += (Int16)word[k];
            }
            sum = (Int16)(sum % 256);
            return sum.ToString("X2").ToLower();
        }

        static Boolean acceptchar(string s)
        {
            int k;
            Boolean accepted = true;
            // Checks only the four data characters after '*'; uppercase hex digits are rejected.
            for (k = 1; k < 5; k++)
                switch (s[k])
                {
                    case ('0'): continue;
                    case ('1'): continue;
                    case ('2'): continue;
                    case ('3'): continue;
                    case ('4'): continue;
                    case ('5'): continue;
                    case ('6'): continue;
                    case ('7'): continue;
                    case ('8'): continue;
                    case ('9'): continue;
                    case ('a'): continue;
                    case ('b'): continue;
                    case ('c'): continue;
                    case ('d'): continue;
                    case ('e'): continue;
                    case ('f'): continue;
                    default: accepted = false; break;
                }
            return (accepted);
        }
        static bool AntiCheckSum(string s)
        {
            int comSum = 0;

            if (s.Length<8)
                return false;

            string s1;
            // Drops the two checksum digits and the terminator, leaving '*' and the data.
            s1 = s.Substring(0, s.Length - 3);

            if (s[0] != '*')  //must start *
                return false;


            //make sure choice 0-9,a-f, see spec.
            if (!acceptchar(s1))
                return false;


            int reCheckSum = Int32.Parse(CheckSum(s1), System.Globalization.NumberStyles.HexNumber);
            // From index 5 up to the terminator; for an 8-character reply these are the two
            // checksum digits.
            string s2 = s.Substring(5);
            s2.ToUpper();
            s2 = s2.Substring(0, s2.Length - 1);
            if (!Int32.TryParse(s2, System.Globalization.NumberStyles.HexNumber, null, out comSum))
                return false;
            if (reCheckSum != comSum)
            {
                return false;
            }
            return true;
        }

        static void ProcessData(string s)
        {
            if (AntiCheckSum(s))
            {
                // Only '*', four data digits, two checksum digits and '^' give a value; a reply of
                // any other length that passes the checksum yields f001.
                if(s.Length==8)
                    data = Int16.Parse(s.Substring(1, s.Length - 4), System.Globalization.NumberStyles.HexNumber);
                else
                {
                    data = Int16.Parse("f001", System.Globalization.NumberStyles.HexNumber);//Response data length error!
                }
            }
            else
            {
                data = Int16.Parse("f002", System.Globalization.NumberStyles.HexNumber);//Corresponding data error!
            }
        }
    }
}
