namespace Balance {
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Timers;
    
    
    /// <summary>
    /// Класс, содержащий методы для работы с GSM-модулем.
    /// </summary>
    public class GsmModule {
        
        /// <summary>
        /// Объект поддержки TCP/IP соединений.
        /// </summary>
        private Socket socket;
        
        /// <summary>
        /// Адрес GSM-модуля по умолчанию.
        /// </summary>
        private string ip_address = "192.168.0.1";
        
        /// <summary>
        /// Порт GSM-модуля по умолчанию.
        /// </summary>
        private const int default_port = 3000;
        
        /// <summary>
        /// Таймер задержки при попытке подключения к модему.
        /// </summary>
        private System.Timers.Timer connect_timer;
        
        /// <summary>
        /// Таймаут для соединения с модемом по умолчанию.
        /// </summary>
        private const int default_connect_timeout = 2;
        
        /// <summary>
        /// Таймер задержки при ожидании отправки данных по сети.
        /// </summary>
        private System.Timers.Timer send_timer;
        
        /// <summary>
        /// Таймаут для отправки данных по сети по умолчанию.
        /// </summary>
        private const int default_send_timeout = 1;
        
        /// <summary>
        /// Таймер задержки при ожидании приёма данных из сети.
        /// </summary>
        private System.Timers.Timer receive_timer;
        
        /// <summary>
        /// Таймаут для приёма данных по сети по умолчанию.
        /// </summary>
        private const int default_receive_timeout = 3;
        
        /// <summary>
        /// Получение и изменение IP-адреса модуля.
        /// </summary>
        public string IpAddress {
            get {
                return this.ip_address;
            }
            set {
                // The address can only change while disconnected; otherwise the open socket would
                // point at a different modem than IpAddress reports.
                if ((((this.socket != null) 
                            && this.socket.Connected) == true)) {
                    throw new System.InvalidOperationException("Перед изменением IP-адреса отключите сокет");
                }
                try {
                    // Parsing normalises the text; any parse failure, including null, becomes a
                    // FormatException.
                    this.ip_address = System.Net.IPAddress.Parse(value).ToString();
                }
                catch {
                    throw new System.FormatException("Проверьте корректность IP-адреса");
                }
            }
        }
        
        /// <summary>
        /// Получение и изменение порта модуля.
        /// </summary>
        public int Port {
            get;
            set;
        }
        
        /// <summary>
        /// Таймаут задержки подключения к модему, с.
        /// </summary>
        public int ConnectTimeout {
            get {
                // Integer conversion truncates, so an interval of 2500 ms reads as 2.
                return ((int)((this.connect_timer.Interval / 1000)));
            }
            set {
                // Timers take milliseconds, so seconds are multiplied by 1000; for example, 2
                // becomes 2000 ms. Zero or a negative value is rejected by the timer with an
                // ArgumentException.
                this.connect_timer.Interval = (value * 1000);
            }
        }
        
        /// <summary>
        /// Таймаут задержки при ожидании отправки данных по сети, с.
        /// </summary>
        public int SendTimeout {
            get {
                return ((int)((this.send_timer.Interval / 1000)));
            }
            set {
                this.send_timer.Interval = (value * 1000);
            }
        }
        
        /// <summary>
        /// Таймаут задержки при ожидании приёма данных из сети, с.
        /// </summary>
        public int ReceiveTimeout {
            get {
                return ((int)((this.receive_timer.Interval / 1000)));
            }
            set {
                this.receive_timer.Interval = (value * 1000);
            }
        }
        
        /// <summary>
        /// Возвращает состояние соединения с модемом, true - соединение установлено, false - не установлено.
        /// </summary>
        public bool Connected {
            get {
                // This reflects the socket state as of its last operation, so a modem that has
                // silently dropped the link may still show as connected.
                if (((this.socket != null) 
                            && (this.socket.Connected == true))) {
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Конструктор.
        /// </summary>
        public GsmModule() {
            this.Port = default_port;
            
            // Инициализация объектов с таймаутами
            this.connect_timer = new System.Timers.Timer();
            // Elapsed runs on a thread-pool thread, so CloseConnection can run while Connect, Send
            // or Receive is blocked on the calling thread.
            this.connect_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.ConnectTimer_Tick);
            // Timeouts are set after the handler is attached, and timers are created stopped, so
            // nothing fires until an operation starts one.
            this.ConnectTimeout = default_connect_timeout;
            this.send_timer = new System.Timers.Timer();
            this.send_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.SendTimer_Tick);
            this.SendTimeout = default_send_timeout;
            this.receive_timer = new System.Timers.Timer();
            this.receive_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.ReceiveTimer_Tick);
            this.ReceiveTimeout = default_receive_timeout;
        }
        
        /// <summary>
        /// Метод закрытия TCP/IP-соединения с модемом.
        /// </summary>
        public void CloseConnection() {
            try {
                // Отключение сработки таймеров
                this.connect_timer.Stop();
                this.receive_timer.Stop();
                this.send_timer.Stop();
                if ((this.socket != null)) {
                    this.socket.Close();
                }
            }
            catch {
                throw new System.Exception("Ошибка при завершении соединения.");
            }
        }
        
        /// <summary>
        /// Таймер задержки при ожидании соединения с модемом.
        /// </summary>
        /// <param name="sender">Объект отправителя события.</param>
        /// <param name="e">Аргументы события Elapsed.</param>
        private void ConnectTimer_Tick(object sender, System.EventArgs e) {
            this.CloseConnection();
        }
        
        /// <summary>
        /// Таймер задержки при ожидании отправки данных по сети.
        /// </summary>
        /// <param name="sender">Объект отправителя события.</param>
        /// <param name="e">Аргументы события Elapsed.</param>
        private void SendTimer_Tick(object sender, System.EventArgs e) {
            this.CloseConnection();
        }
        
        /// <summary>
        /// Таймер задержки при ожидании приёма данных из сети.
        /// </summary>
        /// <param name="sender">Объект отправителя события.</param>
        /// <param name="e">Аргументы события Elapsed.</param>
        private void ReceiveTimer_Tick(object sender, System.EventArgs e) {
            this.CloseConnection();
        }
        
        /// <summary>
        /// Метод установки соединения с GSM-модемом.
        /// </summary>
        public void Connect() {
            try {
                // Сведения о модеме
                System.Net.IPAddress modem_ip = System.Net.Dns.GetHostByName(this.ip_address).AddressList[0];
                System.Net.IPEndPoint remote_ep = new System.Net.IPEndPoint(modem_ip, this.Port);

                // Подготовка сокета для попытки подключения к модему
                this.socket = new Socket(AddressFamily.InterNetwork, 
                                   SocketType.Stream, ProtocolType.Tcp);

                // Запуск таймера задержки
                this.connect_timer.Start();

                // Установка TCP/IP соединения с модемом
                this.socket.Connect(remote_ep);

                // Остановка таймера задержки
                this.connect_timer.Stop();

                // Проверка соединения
                if ((this.socket.Connected != true)) {
                    throw new System.Exception("Нет ответа от модема.");
                }
            }
            catch (System.Exception ) {
                // A timer left running would close the next connection.
                this.connect_timer.Stop();
                throw new System.Exception("Соединение с модемом не установлено.");
            }
        }
        
        /// <summary>
        /// Метод отправки блока байтов.
        /// </summary>
        /// <param name="command">Буфер байтов.</param>
        public void SendCommand(byte[] command) {
            try {
                if (((this.socket == null) 
                            || (this.socket.Connected != true))) {
                    // Sending connects on demand, so a caller may skip Connect; a connection
                    // failure then surfaces as a send error.
                    this.Connect();
                }
                // Запуск таймера задержки
                this.send_timer.Start();

                // Отправка команды
                this.socket.Send(command);

                // Остановка таймера
                this.send_timer.Stop();
            } catch (System.Exception ) {
                this.send_timer.Stop();
                throw new System.Exception("Ошибка при отправке данных.");
            }
        }
        
        /// <summary>
        /// Метод приёма массива байтов.
        /// </summary>
        public byte[] Receive() {
            // A reply is read with one Receive call into this 4000-byte buffer, so a longer reply,
            // or one the modem sends in several pieces, comes back only partly, and the rest stays
            // for the next call.
            byte[] blank_answer = new byte[4000];
            int answer_length = 0;
            try {
                // Попытка приёма сообщения, таймаут соединения
                try {
                    this.receive_timer.Start();
                    answer_length = this.socket.Receive(blank_answer);
                    this.receive_timer.Stop();
                } catch (SocketException) {
                    this.receive_timer.Stop();
                }
                // Zero means a timeout, a socket error or that the modem closed the connection; the
                // caller gets null in each case.
                if ((answer_length > 0)) {
                    // Формирование массива ответа
                    byte[] answer = new byte[answer_length];
                    // Only the received bytes are copied out, so the returned array length equals
                    // the reply length.
                    System.Array.Copy(blank_answer, 0, answer, 0, answer_length);

                    return answer;
                }
                else {
                    return null;
                }
            } catch (System.Exception ) {
                throw new System.Exception("Ошибка при приёме данных.");
            }
        }
    }
}
