/*
 * Drives a GSM modem over a serial port with AT commands and sends SMS in PDU mode. The
 * constructor starts a PNPSerialPortWatcher and builds a closed port. Open must succeed before any
 * command, because Send throws while the port is closed. SendMessage has SharpSMS split and encode
 * the text into PDUs and submits each with AT+CMGS. Every command waits until the reply holds OK,
 * ERROR or '>', or until 30 seconds pass. Watcher events for this port's name rebuild or dispose
 * the port and raise Connected or Disconnected.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace Vital
{
    public class SMSModem : IDisposable
    {
        private const bool debug = false;
        private const string OK = "OK";
        /// <summary>
        /// Serves both as the serial read and write timeout and as the limit of Send's polling
        /// loop.
        /// </summary>
        private const int TIMEOUT = 30000; // 30 sec
        private const int BUFFER_SIZE = 16384;

        private readonly PNPSerialPortWatcher _serialPortWatcher;
        private SerialPort _serialPort;

        /// <summary>
        /// The watcher starts before the port is built, and its events arrive on WMI threads, apart
        /// from the caller's thread.
        /// </summary>
        public SMSModem(string portName, int baudRate = 115200, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One)
        {
            _serialPortWatcher = new PNPSerialPortWatcher(portName);
            _serialPortWatcher.Attached += SerialPortWatcherAttached;
            _serialPortWatcher.Detached += SerialPortWatcherDetached;
            _serialPortWatcher.Start();


            // The port is created closed; Open opens it.
            _serialPort = CreateSerialPort(portName, baudRate, parity, dataBits, stopBits);
        }


        public bool IsOpen
        {
            get { return _serialPort.IsOpen; }
        }


        /// <summary>
        /// Rebuilds the port with the previous settings when the modem's own port is attached;
        /// other ports are ignored. The new SerialPort starts closed, so Open must be called again.
        /// </summary>
        private void SerialPortWatcherAttached(object sender, SerialPortModifiedEventArgs e)
        {
            if (e.Port != _serialPort.PortName)
            {
                return;
            }

            try
            {
                _serialPort = CreateSerialPort(
                    _serialPort.PortName,
                    _serialPort.BaudRate,
                    _serialPort.Parity,
                    _serialPort.DataBits,
                    _serialPort.StopBits);
            }
            catch (Exception)
            {
            }

            // Connected is raised even when rebuilding the port threw.
            OnConnected(new ConnectionChangedEventArgs(e.Time));
        }

        /// <summary>
        /// Disposes the port only if it is open and its own device was removed. The instance is
        /// kept so its settings can be reused when the port is attached again.
        /// </summary>
        private void SerialPortWatcherDetached(object sender, SerialPortModifiedEventArgs e)
        {
            if (e.Port != _serialPort.PortName)
            {
                return;
            }

            try
            {
                if (IsOpen)
                {
                    _serialPort.Dispose();
                }
            }
            catch (Exception )
            {
            }

            // Disconnected is raised whether or not the port was open.
            OnDisconnected(new ConnectionChangedEventArgs(e.Time));
        }

        private static SerialPort CreateSerialPort(
            string portName,
            int baudRate = 115200,
            Parity parity = Parity.None,
            int dataBits = 8,
            StopBits stopBits = StopBits.One)
        {
            // ISO-8859-1 maps each byte from 0 to 255 to one character, so text is read and
            // written byte for byte. DTR is raised and RTS/CTS flow control is used.
            return new SerialPort(portName, baudRate, parity, dataBits, stopBits)
            {
                Encoding = Encoding.GetEncoding("iso-8859-1"),
                DtrEnable = true,
                ReadBufferSize = BUFFER_SIZE,
                WriteBufferSize = BUFFER_SIZE,
                ReadTimeout = TIMEOUT,
                WriteTimeout = TIMEOUT,
                Handshake = Handshake.RequestToSend,
            };
        }

        /// <summary>
        /// Only Content and To are read from the message. AT+CMGF=0 switches the modem to PDU mode
        /// before any part is sent.
        /// </summary>
        public string SendMessage(ISMSMessage message)
        {
            SendCommand("AT+CMGF=0");

            string result = "";

            var textMessage = new SharpSMS.TextMessage();
            textMessage.Text = message.Content;

            var smsSubmit = new SharpSMS.SMSSubmit();
            smsSubmit.PhoneNumber = message.To;
            smsSubmit.MessageToSend = textMessage;


            var pdus = smsSubmit.GetPDUList();

            for (int i = 0; i < pdus.Length; i++)
            {
                byte[] sms = pdus[i];

                // The first octet is left out of the count. For example, a 25-byte PDU gives
                // AT+CMGS=24.
                int length = sms.Length - 1;

                string CMGSText = BytesToHexString(sms);

                // This reply ends at the '>' prompt, since EndOfStream accepts '>'; the PDU is
                // written only after that.
                result += SendCommand($"AT+CMGS={length}");
                // Character 26 (Ctrl-Z) ends the PDU entry. The reply then ends at OK or ERROR.
                result += SendCommand(CMGSText + "\r" + Char.ConvertFromUtf32(26) + "\r");
                // Waits half a second between parts of a multi-part message.
                Thread.Sleep(500);

            }

            return result;
        }

        public string SendCommand(string command)
        {
            return Send(command + "\r");
        }

        /// <summary>
        /// Precondition: the port must be open, or InvalidOperationException is thrown.
        /// </summary>
        private string Send(string command)
        {
            if (!_serialPort.IsOpen)
            {
                throw new InvalidOperationException(string.Format("{0} is not opened.", _serialPort.PortName));
            }

            // Clean SerialPort buffer
            _serialPort.DiscardInBuffer();
            // Clearing both buffers keeps leftover bytes from an earlier command out of this
            // reply.
            _serialPort.DiscardOutBuffer();

            // Write command text to SerialPort
            _serialPort.Write(command);

            string result = null;
            var output = new StringBuilder();
            var sw = new Stopwatch();

            sw.Start();

            // Polls every 20 ms and appends each chunk. It returns as soon as the gathered text
            // holds an end marker. On timeout it returns whatever arrived, or null if nothing did.
            while (sw.ElapsedMilliseconds < TIMEOUT)
            {
                if (_serialPort.BytesToRead > 0)
                {
                    string newData = _serialPort.ReadExisting();
                    output.Append(newData);
                    result = output.ToString();

                    if (EndOfStream(result))
                    {
                        return result;
                    }
                }

                Thread.Sleep(20);
            }
            EndOfStream(result);
            return result;
        }

        private bool EndOfStream(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

            // A marker counts anywhere in the text, so "+CMGS: 5\r\nOK" and a bare "> " both end
            // the read.
            return data.Contains(OK) || data.Contains("ERROR") || data.Contains(">");
        }

        private void Initialize()
        {

            try
            {
                // Echo off
                string cmdResult = SendCommand("ATE0");
                bool isOk = cmdResult.Contains(OK);

                // "Hayes" standard.
                cmdResult = SendCommand("ATZ");
                isOk = cmdResult.Contains(OK);

                // Returns received signal strength indicator.
                cmdResult = SendCommand("AT+CSQ");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns without error when the port is already open or its name is not among the present
        /// ports, so callers should check IsOpen afterwards.
        /// </summary>
        public void Open()
        {
            if (_serialPort.IsOpen)
            {
                return;
            }

            // Check that there is an operational SerialPort available.
            if (!SerialPort.GetPortNames().Contains(_serialPort.PortName))
            {
                return;
            }

            _serialPort.Open();
        }

        public void Close()
        {
            if (!_serialPort.IsOpen)
            {
                return;
            }

            _serialPort.Close();
        }

        public void Dispose()
        {
            // Unsubscribing first keeps late watcher events from touching the port after it is
            // disposed.
            _serialPortWatcher.Attached -= SerialPortWatcherAttached;
            _serialPortWatcher.Detached -= SerialPortWatcherDetached;
            _serialPortWatcher.Stop();
            _serialPortWatcher.Dispose();
            _serialPort.Dispose();
        }

        #region Events

        public event EventHandler<ConnectionChangedEventArgs> Connected;

        private void OnConnected(ConnectionChangedEventArgs e)
        {
            // The same local copy guards against a concurrent unsubscribe.
            EventHandler<ConnectionChangedEventArgs> connected = Connected;
            if (connected != null)
            {
                connected(this, e);
            }
        }

        public event EventHandler<ConnectionChangedEventArgs> Disconnected;

        private void OnDisconnected(ConnectionChangedEventArgs e)
        {
            EventHandler<ConnectionChangedEventArgs> disconnected = Disconnected;
            if (disconnected != null)
            {
                disconnected(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Two uppercase hex digits per byte, so { 0x01, 0x2C } gives "012C".
        /// </summary>
        private static string BytesToHexString(byte[] srcArray)
        {
            string returnString = string.Empty;

            foreach (byte b in srcArray)
            {
                returnString += b.ToString("X2");
            }

            return returnString;
        }
    }

}
