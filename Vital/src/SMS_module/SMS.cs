/*
 * Drives a GSM modem over a TCP socket with AT commands: it configures the modem, reads the signal
 * level and sends single SMS messages in PDU form. Connect opens the socket and checks that the
 * modem answers a bare AT. ResetToDefault should then run, because it switches replies to numeric
 * codes and the modem to PDU mode, and the parsers in RequestSygnalLevel and SendSMS expect both.
 * Every command goes through RequestToModule, which sends text and reads one reply block. Each
 * operation sets State while it is busy and reports its outcome by posting OnSMSEvent to the
 * owning control's thread.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace SMS_module
{
    class SMS : IDisposable
    {
        /// <summary>
        /// Guards only the State property; the socket and the other fields are used without
        /// locking.
        /// </summary>
        private object state_locker = new object();
        private SMS_State state = SMS_State.NotReady;
        /// <summary>
        /// 70 characters at 2 bytes each fill the 140-octet user data of one SMS.
        /// </summary>
        const int max_sms_chars = 70;
        /// <summary>
        /// A Receive that waits longer than this throws, and RequestToModule turns that into an
        /// empty reply.
        /// </summary>
        const int socket_receive_timeout = 5000; //ms

        //Тип события "Выполнена операция с SMS"
        public delegate void DSMSEvent(SMS_Request_Result result, SMS_State State, object arg);
        /// <summary>
        /// Always raised through control.BeginInvoke, so handlers run later on the control's
        /// thread, not on the thread doing the modem I/O.
        /// </summary>
        public event DSMSEvent OnSMSEvent;

        //Имя модема
        public enum GSM_Modem_Name
        {
            Siemens_MC52i,
            Neoway_N10
        }

        //Оператор
        public enum Operator_Name
        {
            MTS,
            Beeline,
            Megafon,
            Tele2
        }

        //Результаты выполнения операции по SMS
        public enum SMS_Request_Result
        {
            OK,
            Error
        }
         
        //Состояние SMS
        public enum SMS_State
        {
            Ready, //Модем готов к приему команд
            ResetToDefault, //Установка заводских параметров
            RequestSygnalLevel,
            SendSMS, //Происходит отправка SMS
            NotReady
        }

        private Socket socket;
        private IPEndPoint RemoteEP;
        public string IpAddress { get; set; }
        public int Port { get; set; }

        public GSM_Modem_Name ModemName { get; set; }
        public SMS_State State
        {
            get
            {
                lock (state_locker)
                {
                    return state;
                }
            }
            private set
            {
                lock (state_locker)
                {
                    state = value;
                }
            }
        }

        /// <summary>
        /// Marshals OnSMSEvent calls onto this control's thread, so the SMS object needs it before
        /// it can raise any event.
        /// </summary>
        private Control control;

        public SMS(Control _control)
        {
            control = _control;
            State = SMS_State.NotReady;
        }
        //Освобождение ресурсов
        public void Dispose()
        {
            // A socket that lost its link or never connected is closed too.
            if (socket != null)
            {
                socket.Close();
            }
        }

        //установить соединениие с GSM-модемом
        public bool Connect()
        {
            //соедениться с GSM-модемом
            try
            {
                // Only the first resolved address is used, and the socket below is IPv4-only.
                IPAddress newIP = Dns.GetHostByName(IpAddress).AddressList[0];
                RemoteEP = new IPEndPoint(newIP, Port);

                // Reconnecting drops the previous socket first, so there is only one open
                // connection at a time.
                if (socket != null)
                {
                    socket.Close();
                }
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.ReceiveTimeout = socket_receive_timeout;

                socket.Connect(RemoteEP);

                // Any non-empty reply counts as success; the content is not checked.
                string command = "AT\r";
                string res = RequestToModule(command);

                if ((res != null) && (res != ""))
                {
                    State = SMS_State.Ready;
                    return true;
                }
                else
                {
                    socket.Close();
                    return false;
                }

            }
            catch (SocketException)
            {
                if (socket != null)
                {
                    socket.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// Sends the whole command as UTF-8, looping because Send may accept fewer bytes than
        /// given. It then does one Receive of up to 1024 bytes, so a longer reply is cut off. A
        /// null command skips sending and only reads. Any exception, including a receive timeout,
        /// yields "".
        /// </summary>
        private string RequestToModule(string command)
        {
            Byte[] bytes = new Byte[1024];
            try
            {
                if (command != null)
                {
                    byte[] msg = Encoding.UTF8.GetBytes(command);
                    int bytesSent;
                    int start_byte = 0;

                    while (start_byte < msg.Length)
                    {
                        bytesSent = socket.Send(msg, start_byte, msg.Length - start_byte, SocketFlags.None);
                        start_byte += bytesSent;
                    }
                }

                // Gives the modem a brief pause before the blocking Receive.
                Thread.Sleep(TimeSpan.FromMilliseconds(1));
                int bytesRec = socket.Receive(bytes);
                string result = Encoding.UTF8.GetString(bytes, 0, bytesRec);

                return result;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Each step throws on a bad reply, leaving State at ResetToDefault instead of Ready.
        /// </summary>
        public void ResetToDefault()
        {
            State = SMS_State.ResetToDefault;
            //сбрасываем модем в установки по умолчанию
            string command = "AT&F\r";
            string res = RequestToModule(command);
           
            // The modem is still in verbose mode here, so either a text "OK" or a leading numeric
            // '0' is accepted.
            if ((res == null) || ((!res.Contains("OK")) && (res[0] != '0')))
            {
                throw new Exception("Не удалось сбросить модем в заводские настройки");
                
            }

            //Отключаем Эхо
            command = "ATE0\r";
            res = RequestToModule(command);

            if ((res == null) || ((!res.Contains("OK")) && (res[0] != '0')))
            {
                throw new Exception("Не удалось отключить эхо при вводе команд");
                
            }

            //Переключаемся на цифровой формат ответов
            command = "ATV0\r";
            res = RequestToModule(command);
            // After ATV0 the modem answers with numeric codes, where a first character of '0'
            // means OK.
            if ((res == null) || (res[0] != '0'))
            {
                throw new Exception("Не удалось переключиться в цифровой режим ответа");
                
            }

            //Проверяем наличие сим-карты в модеме
            if (ModemName == GSM_Modem_Name.Siemens_MC52i)
            {
                command = "AT^SCKS?\r";
                res = RequestToModule(command);
                // With a reply of "^SCKS: 0,1", index 9 is the digit after the comma, and '1' is
                // required.
                if ((res == null) || (res[9] != '1'))
                {
                    throw new Exception("Не вставлена сим-карта в модем");
                    
                }
            }
            
            //Проверяем регистрацию в сети
            command = "AT+CREG?\r";
            res = RequestToModule(command);

            // In "+CREG: 0,1" the registration status sits 9 characters after the tag, and '1' is
            // required.
            if ((res == null) || (res[res.IndexOf("+CREG:") + 9] != '1'))
            {
                throw new Exception("Модем не зарегистрировался в сети");
            }

            //ставим режим PDU (16-битные UCS)
            command = "AT+CMGF=0\r";
            res = RequestToModule(command);

            if ((res == null) || (res[0] != '0'))
            {
                throw new Exception("Не удалось перевести модем в PDU mode");
            }
            
            // The event carries State as it is now, ResetToDefault; Ready is set only afterwards.
            if (OnSMSEvent != null)
            {
                control.BeginInvoke(OnSMSEvent, SMS_Request_Result.OK, State, null);
            }

            State = SMS_State.Ready;
        }

        
        public void RequestSygnalLevel()
        {
            int level = 99;

            try
            {
                State = SMS_State.RequestSygnalLevel;
                string command = "AT+CSQ\r";

                string str = RequestToModule(command);

                // After the trailing "\n" is removed, a reply ending "0\r" has the numeric OK code
                // second from the end.
                if (str.EndsWith("\n")) str = str.Substring(0, str.Length - 1);

                if ((str == null) || (str[str.Length - 2] != '0')) throw new Exception();

                int start_index = str.IndexOf("+CSQ: ");
                // The level runs up to the comma: "+CSQ: 17,99" gives 17 and "+CSQ: 5,99" gives 5.
                // A value of 99 is left if parsing fails.
                level = Convert.ToInt32(str.Substring(start_index + 6, str.IndexOf(',', start_index) - start_index - 6));

                if (OnSMSEvent != null)
                {
                    control.BeginInvoke(OnSMSEvent, SMS_Request_Result.OK, State, level);
                }

            }
            catch
            {
                if (OnSMSEvent != null)
                {
                    control.BeginInvoke(OnSMSEvent, SMS_Request_Result.Error, State, level);
                }
            }
            State = SMS_State.Ready;
        }

        ManualResetEvent data_received_event = new ManualResetEvent(false);

        /// <summary>
        /// Builds an SMS-SUBMIT PDU as a hex string, announces its length with AT+CMGS, then sends
        /// the PDU ended by Ctrl+Z.
        /// </summary>
        public void SendSMS(string text_SMS, string number)
        {
            if(text_SMS == null || text_SMS.Length == 0)
                 throw new ArgumentNullException("Задано пустое сообщение");

            if (number == null || number.Length == 0)
                throw new ArgumentNullException("Задан пустой номер");

            if (text_SMS.Length > max_sms_chars)
                throw new ArgumentException("Превышена длина SMS-сообщения");

            // Only the length and the first digit are checked; other characters pass through.
            if (number.Length != 11 || number[0] != '7')
                throw new ArgumentException("Телефонный номер имеет неверный формат");

            string context = "";


            // An 11-digit number always gets a filler 'F' here, making 12 characters so the digits
            // pair up.
            if (number.Length % 2 == 1) number += "F";

            // Swaps each pair of characters: "71234567890F" becomes "1732547698F0".
            for (int i = 1; i < number.Length; i += 2)
            {
                context += number[i];
                context += number[i - 1];
            }     

            // The leading "00" is the SMSC length octet; 0 leaves the service centre to the
            // modem's own setting.
            string str = "00";
            str += "11";
            str += "00";
            // The address length counts digits without the filler: 12 - 1 = 11, written "0B".
            str += string.Format("{0:X2}", number.Length-1);         
            str += "91";
            str += context;
            str += "00";
            str += "08";
            str += "C1";

            // "Hi" becomes "00480069"; the length octet is 8 / 2 = 4, written "04".
            string text = AnsiToUCS(text_SMS);
            str += string.Format("{0:X2}", text.Length/2);            
            str += text;

            // AT+CMGS expects the octet count without the SMSC field. With the numbers above the
            // string has 38 hex characters, giving (38 - 2) / 2 = 18.
            int SMS_length = (str.Length - 2) / 2;

            State = SMS_State.SendSMS;
            try
            {
                string command = "AT+CMGS=" + Convert.ToString(SMS_length) + "\r";

                string res = RequestToModule(command);

                if ((res == null) || (!res.Contains(">"))) throw new Exception();

                // Ctrl+Z tells the modem that the PDU is complete and should be sent.
                command = str + ((char)0x1A); //ctrl+Z

                res = RequestToModule(command);

                if (res.EndsWith("\n")) res = res.Substring(0, res.Length - 1);

                if ((res == null) || (res[res.Length - 2] != '0')) throw new Exception();

                if (OnSMSEvent != null)
                {
                    // Trimming the last character removes the 'F' filler and reports the original
                    // 11-digit number.
                    control.BeginInvoke(OnSMSEvent, SMS_Request_Result.OK, State, number.Substring(0, number.Length - 1));
                }

            }
            catch
            {
                if (OnSMSEvent != null)
                {
                    control.BeginInvoke(OnSMSEvent, SMS_Request_Result.Error, State, number.Substring(0, number.Length - 1));
                }

            }
            State = SMS_State.Ready;
        }

        /// <summary>
        /// Writes each UTF-16 code unit as 4 uppercase hex digits, which is the 16-bit coding that
        /// the "08" byte in SendSMS selects.
        /// </summary>
        public string AnsiToUCS(string text)
        {
            string result = "";

            for (int i = 0; i < text.Length; i++)
            {
                int symb = Convert.ToInt32(text[i]);
                result += string.Format("{0:X4}", symb);
            }
            return result;
        }

        /// <summary>
        /// Reads back 4 hex digits per character. A short tail is padded on the right with '0', so
        /// "41" becomes "4100" and yields U+4100, not 'A'.
        /// </summary>
        public string UCSToAnsi(string text)
        {
            string result = "";

            while ((text.Length % 4) != 0)
                text += "0";

            for (int i = 0; i < text.Length; i += 4)
            {
                int symb = Convert.ToInt32(text.Substring(i, 4), 16);

                result += (Convert.ToChar(symb)).ToString();

            }
            return result;

        }


    }

}
