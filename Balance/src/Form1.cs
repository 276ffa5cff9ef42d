using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;

namespace Balance
{	
	public partial class Form1 : Form
	{
		// ОБЪЯВЛЕНИЕ СТРУКТУРЫ SMS-СООБЩЕНИЯ.
		public class SMS : IComparable<SMS>
		{
			string data;

			public struct Tp_sca
			{
				public int length;
				public int type;
				public string number;
			}

			public Tp_sca tp_sca;
			byte tp_mti_co;	// При чтении - tp_rp, tp_udhi, tp_srr, tp_vpf, tp_mms и tp_mti_co, при записи - tp_mti, tp_vpf, tp_rd, tp_rp, tp_udhi, tp_srr.
			public bool tp_udhi;	// Декодируется, если есть, если нет - байты загружаются в tp_ud.

			public struct Tp_qa
			{
				public int length;
				public int type;
				public string number;
			}

			public Tp_qa tp_qa;
			byte tp_pid;
			byte tp_dcs;
			public struct Tp_scts
			{
				public int year;
				public int month;
				public int day;
				public int hour;
				public int minute;
				public int second;
				public int time_zone;
			}
			public Tp_scts tp_scts;

			byte tp_udl;
			public string tp_ud;

			string tp_udh_header;
			public int tp_udh_ref;
			public byte tp_udh_count;
			public byte tp_udh_number;

			int service_center_length;
			int sender_length;

			public string decoded_message;

			/// <summary>
			/// Parses one PDU line given as hex text. Every offset below counts hex characters, two
			/// per octet. Short or malformed input throws out of the constructor.
			/// </summary>
			public SMS(string sms)
			{
				data = sms;

				// Разделение SMS на составляющие.
				tp_sca.length = Convert.ToInt32(data.Substring(0, 2), 16);
				tp_sca.type = Convert.ToInt32(data.Substring(2, 2), 16);
				tp_sca.number = "";
				// Digits are stored as swapped nibble pairs, so "9721" reads as "7912". The length
				// counts the type octet too, so length*2-2 characters hold digits.
				for (int i = 0; i < tp_sca.length * 2 - 2; i = i + 2)
					tp_sca.number += data.Substring(i + 5, 1) + data.Substring(i + 4, 1);
				// With an odd octet count the last character is dropped.
				if (tp_sca.length % 2 == 1)
					tp_sca.number = tp_sca.number.Substring(0, tp_sca.number.Length - 1);

				// Characters taken by the service-center field including its own length octet;
				// length 7 gives 16.
				service_center_length = tp_sca.length * 2 + 2;
				tp_mti_co = Convert.ToByte(data.Substring(service_center_length, 2), 16);
				// Bit 0x40 of the first octet is the user-data-header indicator; it selects the
				// multi-part branch below.
				tp_udhi = (tp_mti_co & 0x40) == 0x40;
				tp_qa.length = Convert.ToInt32(data.Substring(service_center_length + 2, 2), 16);
				tp_qa.type = Convert.ToInt32(data.Substring(service_center_length + 4, 2), 16);
				tp_qa.number = "";
				// These type bits match the alphanumeric type of number, which is packed 7-bit
				// like message text.
				if ((tp_qa.type & 0x50) == 0x50)	// В режиме 7бит.
				{
					// Here the length counts digits, not octets. The field takes length+4
					// characters (the length and type octets plus the digits), made even. Example:
					// 11 digits take 16 characters.
					sender_length = tp_qa.length + 4;
					if ((tp_qa.length % 2) == 1)
						sender_length++;
					tp_qa.number = ConvertFromHexTo7Bit(data.Substring(service_center_length + 6, sender_length - 4));
				}
				else
				{
					sender_length = tp_qa.length + 4;
					for (int i = 0; i < tp_qa.length; i = i + 2)
						tp_qa.number += data.Substring(service_center_length + i + 7, 1) + data.Substring(service_center_length + i + 6, 1);
					if (tp_qa.length % 2 == 1)
					{
						tp_qa.number = tp_qa.number.Substring(0, tp_qa.number.Length - 1);
						sender_length++;
					}
				}
				// The 2 skips the first octet; sender_length already includes the address's own
				// length and type octets.
				tp_pid = Convert.ToByte(data.Substring(service_center_length + 2 + sender_length, 2), 16);
				tp_dcs = Convert.ToByte(data.Substring(service_center_length + 2 + sender_length + 2, 2), 16);
				// The time stamp is seven swapped-nibble octets: year, month, day, hour, minute,
				// second and zone. Each pair is read as decimal, so "31" gives 13.
				tp_scts.year = Int32.Parse(data.Substring(service_center_length + 2 + sender_length + 5, 1) + data.Substring(service_center_length + 2 + sender_length + 4, 1));
				tp_scts.month = Int32.Parse(data.Substring(service_center_length + 2 + sender_length + 7, 1) + data.Substring(service_center_length + 2 + sender_length + 6, 1));
				tp_scts.day = Int32.Parse(data.Substring(service_center_length + 2 + sender_length + 9, 1) + data.Substring(service_center_length + 2 + sender_length + 8, 1));
				tp_scts.hour = Int32.Parse(data.Substring(service_center_length + 2 + sender_length + 11, 1) + data.Substring(service_center_length + 2 + sender_length + 10, 1));
				tp_scts.minute = Int32.Parse(data.Substring(service_center_length + 2 + sender_length + 13, 1) + data.Substring(service_center_length + 2 + sender_length + 12, 1));
				tp_scts.second = Int32.Parse(data.Substring(service_center_length + 2 + sender_length + 15, 1) + data.Substring(service_center_length + 2 + sender_length + 14, 1));
				tp_scts.time_zone = Int32.Parse(data.Substring(service_center_length + 2 + sender_length + 17, 1) + data.Substring(service_center_length + 2 + sender_length + 16, 1));
				tp_udl = Convert.ToByte(data.Substring(service_center_length + 2 + sender_length + 18, 2), 16);
				// Takes the rest of the line after the length octet. The count is data.Length
				// minus the start offset used here.
				tp_ud = data.Substring(service_center_length + 2 + sender_length + 20, data.Length - service_center_length - 2 - sender_length - 2 - 2 - 14 - 2);

				if (!tp_udhi)	// Если заголовок отсутствует, то декодируется все сообщение целиком.
				{
					if ((tp_dcs & 0x8) == 0x8)
						decoded_message = ConvertFromHexToUnicode(tp_ud);
					else
						decoded_message = ConvertFromHexTo7Bit(tp_ud);
				}
				else	// Если заголовок есть, то декодируется только поле переменной длины и уменьшается поле длины tp-ud.
				{
					// The header is cut starting after its length octet, but with the character
					// count of the whole header including that octet (2 + length*2). So the cut
					// below removes exactly the full header from the front. Example:
					// "050003A10201" gives 12 characters, with the element length at index 2.
					tp_udh_header = tp_ud.Substring(2, 2 + (Int32.Parse(tp_ud.Substring(0, 2)) * 2));
					int udh_length = Int32.Parse(tp_udh_header.Substring(2, 2));
					if (udh_length == 3)	// Это число, обозначающее длину всего заголовка, без учета нулевого элемента, а также элемента с длиной данных заголовка.
					{
						// For "050003A10201" this reads reference A1, count 02 and part 01.
						tp_udh_ref = Int32.Parse(tp_udh_header.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
						tp_udh_count = Convert.ToByte(tp_udh_header.Substring(6, 2), 16);
						tp_udh_number = Convert.ToByte(tp_udh_header.Substring(8, 2), 16);
					}
					else if (udh_length == 4)
					{
						// A four-character reference: "060804A1B20201" gives reference A1B2, count
						// 02 and part 01.
						tp_udh_ref = Int32.Parse(tp_udh_header.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
						tp_udh_count = Convert.ToByte(tp_udh_header.Substring(8, 2), 16);
						tp_udh_number = Convert.ToByte(tp_udh_header.Substring(10, 2), 16);
					}
					else
					{
						// The concatenation element is the last one: its three octets end the header.
						int header_chars = Int32.Parse(tp_ud.Substring(0, 2)) * 2;
						tp_udh_ref = Int32.Parse(tp_ud.Substring(header_chars - 4, 2), System.Globalization.NumberStyles.HexNumber);
						tp_udh_count = Convert.ToByte(tp_ud.Substring(header_chars - 2, 2), 16);
						tp_udh_number = Convert.ToByte(tp_ud.Substring(header_chars, 2), 16);
					}

					tp_ud = tp_ud.Substring(tp_udh_header.Length, tp_ud.Length - tp_udh_header.Length);
					// Data coding bit 0x8 selects UCS2; otherwise the text is treated as 7-bit. 7-bit
					// text starts at the first septet boundary after the header, so the septets that
					// hold the header and its fill bits are dropped; only the header's length counts.
					if ((tp_dcs & 0x8) == 0x8)
						decoded_message = ConvertFromHexToUnicode(tp_ud);
					else
						decoded_message = ConvertFromHexTo7Bit(tp_udh_header + tp_ud).Substring((tp_udh_header.Length * 4 + 6) / 7);
				}
			}

			/// <summary>
			/// Orders the parts of one long message by part number; List.Sort uses this when the
			/// parts are joined.
			/// </summary>
			public int CompareTo(SMS x)
			{
				return(this.tp_udh_number.CompareTo(x.tp_udh_number));
			}

			/// <summary>
			/// UCS2 text arrives as big-endian hex and Encoding.Unicode reads little-endian, hence
			/// the swap. Input is cut to whole 4-character units, and a pair that fails to parse
			/// stays zero. Example: "00410042" gives "AB".
			/// </summary>
			public static string ConvertFromHexToUnicode(string str)
			{
				byte[] hex_bytes;
				int alignment = str.Length % 4;

				if (alignment != 0)
					str = str.Substring(0, str.Length - alignment);

				hex_bytes = new byte[str.Length / 2];
				for (int i = 0; i < str.Length / 2; i++)
				{
					try
					{
						hex_bytes[i] = Convert.ToByte(str.Substring(2 * i, 2), 16);
					}
					catch
					{
						continue;
					}
				}

				// Выставление справильного порядка байт в 16битные символы.
				for (int i = 0; i < str.Length / 2; i = i + 2)
				{
					byte tmp_byte = hex_bytes[i];
					hex_bytes[i] = hex_bytes[i + 1];
					hex_bytes[i + 1] = tmp_byte;
				}

				return (System.Text.Encoding.Unicode.GetString(hex_bytes));
			}

			/// <summary>
			/// Unpacks 7-bit text so each result byte holds one character in its low 7 bits, then
			/// reads the bytes as ASCII.
			/// </summary>
			string ConvertFromHexTo7Bit(string str)
			{
				byte[] hex_bytes;
				byte[] bytes_7bit;
				string converted_str = "";

				hex_bytes = new byte[str.Length / 2];
				for (int i = 0; i < str.Length / 2; i++)
				{
					try
					{
						hex_bytes[i] = Convert.ToByte(str.Substring(2 * i, 2), 16);
					}
					catch
					{
						continue;
					}

				}

				// После распаковывания 7-битных байт в 8-битные, получается массив, в котором непосредственно символ содержится в
				// младших 7 битах. Затем байты преобразуются в символы.
				bytes_7bit = UnpackBytes(hex_bytes);
				converted_str = System.Text.Encoding.ASCII.GetString(bytes_7bit);

				return (converted_str);
			}


			/// <summary>
			/// Распаковывает байты из 7-битного формата (конец седьмого совпадает с началом первого байта и т.д.) в формат
			/// с длиной байта в 8 бит. После распаковки надо отсечь 8-й бит (смещением влево).
			/// </summary>
			public static byte[] UnpackBytes(byte[] packedBytes)
			{
				// Каждый из 7 байт сдвигаем влево, таким образом получаем массив из 8-битных байт, но элементы его должны быть
				// по 2 байта, т.к. первые шесть битов в каждом из них могут быть не нулями.
				byte[] temp_packedBytes = new byte[packedBytes.Length * 8 / 7];
				// The output has n*8/7 slots, so 7 packed bytes give 8 characters and 2 give 2.
				// The first loop fills the low bits and the second adds the bits carried from the
				// previous packed byte.
				byte movesCount = 0;
				int temp_packedBytes_index = 0;
				foreach (byte packedByte in packedBytes)
				{
					// Из семичисленного сразу переходим в следующую восьмерку.
					if (movesCount == 7)
					{
						// Seven octets carry eight septets, so after every seventh byte one slot
						// is left for a septet made only of carried bits.
						temp_packedBytes[temp_packedBytes_index] = 0;
						movesCount = 0;
						temp_packedBytes_index++;
					}

					// Keeps the bits a byte gives to its own septet: the k-th byte of a group of
					// seven is shifted left by k and masked to 7 bits. Example: packed E8 34 gives
					// slots 68 68.
					temp_packedBytes[temp_packedBytes_index] = (byte)((packedByte << movesCount) & 127);
					movesCount++;
					temp_packedBytes_index++;
				}

				int er = 0;	// Сдвиг элементов.
				int bp = 0;	// Для обхода 7-битных байт.
				int temp_packedBytes_index1 = 1;	// Для обхода temp_packedBytes[].
				byte[] foundBytes = new byte[temp_packedBytes.Length];	// Массив с распакованными байтами.

				// Slot 0 has no carried bits, so it is copied as is; every later slot is completed
				// in the loop below.
				if (temp_packedBytes.Length != 0)
					foundBytes[temp_packedBytes_index1 - 1] = temp_packedBytes[temp_packedBytes_index1 - 1];
				foreach (byte packedByte in packedBytes)
				{
					if (temp_packedBytes_index1 != temp_packedBytes.Length)
					{
						if (er == 7)
						{
							er = 0; // Признак того, что надо перейти вперед по массиву foundBytes[].
							temp_packedBytes_index1++;
							foundBytes[temp_packedBytes_index1 - 1] = temp_packedBytes[temp_packedBytes_index1 - 1];
						}

						if (temp_packedBytes_index1 != temp_packedBytes.Length)
						{
							// Masks take the top er+1 bits of the previous packed byte; shifting
							// right by 7-er makes them the low bits of the next septet. Example:
							// (E8 & 128) >> 7 = 1, and 1 | 68 = 69, so packed E8 34 unpacks to 68
							// 69.
							byte[] bits = new byte[] { 128, 192, 224, 240, 248, 252, 254 };

							//Значащие биты из packedBytes[].
							int byte1 = (packedBytes[bp] & bits[er]) >> 7 - er;

							//Соединяем с остатком.
							int byte2 = byte1 | temp_packedBytes[temp_packedBytes_index1];

							foundBytes[temp_packedBytes_index1] = (byte)byte2;


							er++;
							temp_packedBytes_index1++;
							bp++;
						}
					}
				}


				// Убираем лишний нол из массива foundBytes[].
				if (foundBytes[foundBytes.Length - 1] == 0)
				{
					// Only one trailing zero byte is dropped. It is the empty eighth slot when the
					// septets fill whole groups of seven bytes, but a zero character at the end is
					// dropped the same way.
					byte[] new_foundBytes = new byte[foundBytes.Length - 1];
					// Копирование в new_foundBytes первых new_foundBytes.Length элементов из foundBytes[].
					System.Array.Copy(foundBytes, 0, new_foundBytes, 0, new_foundBytes.Length);
					return new_foundBytes;
				}
				else
				{
					return foundBytes;
				}
			}
		}

		/// <summary>
		/// Orders the same way as SMS.CompareTo.
		/// </summary>
		public class SmsComparer : IComparer<SMS>
		{
			public int Compare(SMS sms1, SMS sms2)
			{
				if (sms1.tp_udh_number > sms2.tp_udh_number) 
					return 1;
				if (sms1.tp_udh_number < sms2.tp_udh_number) 
					return -1;
				return 0;
			}
		}
		
		string program_version = "v1.1";
		
		GsmModule gsmModule;
		Thread request_thread;
		
		int balance_answer_wait_time = 10;
		int sms_answer_wait_time = 10;
		
		public Form1()
		{
			InitializeComponent();
			
			// Устанавливает версию программы.
			this.Text = "Balance " + program_version;
			
			gsmModule = new GsmModule(); // Создание объекта класса GsmModule.			
		}

		void selectOperatorRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Вписывание нужного запроса в строку запроса при нажатии на соответствующий переключатель.
			if (selectOperatorRadioButton1.Checked)
			{
				selectOperatorTextBox.Text = "*100#";
			}
			if (selectOperatorRadioButton2.Checked)
			{
				selectOperatorTextBox.Text = "*102#";
			}
			if (selectOperatorRadioButton3.Checked)
			{
				selectOperatorTextBox.Text = "*100#";
			}
			if (selectOperatorRadioButton4.Checked)
			{
				selectOperatorTextBox.Text = "*105#";
			}
		}
		
		void requestBalanceButton_Click(object sender, EventArgs e)
		{
			try
			{
				// All three buttons share request_thread and gsmModule, so a click while a worker
				// runs is ignored rather than queued.
				if (request_thread != null && request_thread.IsAlive == true)
				{
					return;
				}
				if (selectOperatorTextBox.Text == "")
				{
					throw new Exception("Задан пустой запрос.");
				}
				modemAnswerRichTextBox.Text = "";
				
				request_thread = new Thread(RequestBalanceThread);
				// Background, so closing the form does not wait on a pending modem reply.
				request_thread.IsBackground = true;
				request_thread.Name = "work_thread";
				// The trailing 15 is the data coding argument of AT+CUSD; this command ends with a
				// carriage return.
				request_thread.Start(new object[] {ipTextBox.Text, "AT+CUSD=1" + "," + "\"" + selectOperatorTextBox.Text + "\"" + "," + "15" + "\x0D"});
			}
			catch (Exception ex)
			{
				MessageBox.Show("Ошибка при запросе баланса.\n" + ex.Message);
			}
		}
		
		void readSmsButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (request_thread != null && request_thread.IsAlive == true)
				{
					return;
				}
				modemAnswerRichTextBox.Text = "";
				
				request_thread = new Thread(ReadSmsThread);
				request_thread.IsBackground = true;
				request_thread.Name = "work_thread";
				request_thread.Start(ipTextBox.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Ошибка при отправке запроса на чтение SMS.\n" + ex.Message);
			}
		}
		
		void deleteSmsButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (request_thread != null && request_thread.IsAlive == true)
				{
					return;
				}
				modemAnswerRichTextBox.Text = "";
				
				request_thread = new Thread(DeleteSmsThread);
				request_thread.IsBackground = true;
				request_thread.Name = "work_thread";
				request_thread.Start(ipTextBox.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Ошибка при отправке запроса на удаление SMS.\n" + ex.Message);
			}
		}
		
		// Поток работы с соединением и отправкой запроса на баланс.
		public void RequestBalanceThread(object parameter)
		{
			// Worker thread: connects, sends the USSD command and shows the decoded reply. The
			// finally block always posts the result or error and closes the connection.
			object[] param = (object[])parameter;
			string ip_address = (string)param[0];
			string command = (string)param[1];
			string str = "";
			try
			{
				// Запуск соединения.
				SetToForm("Установка соединения с модемом...");
				// The address is taken from the text box only when not connected.
				if (!gsmModule.Connected)
				{
					gsmModule.IpAddress = ip_address;
				}
				gsmModule.ReceiveTimeout = balance_answer_wait_time;
				gsmModule.Connect();
			
				// Отправка запроса баланса.
				byte[] cmd = Encoding.UTF8.GetBytes(command);
				gsmModule.SendCommand(cmd);
			
				// Получение ответа на запрос баланса.
				byte[] buffer = gsmModule.Receive();
				if (buffer == null)
				{
					throw new Exception("Получен неверный ответ на запрос.");
				}
				else if (!Encoding.ASCII.GetString(buffer).Contains("+CUSD:"))
				{
					buffer = gsmModule.Receive();
					if (buffer == null || !Encoding.ASCII.GetString(buffer).Contains("+CUSD:"))	// На MEGAFON и BEELINE кроме запроса чтения ответа на USSD-запрос
					{											// приходит сначала сообщение OK, затем информация о том, что USSD-запрос
						buffer = gsmModule.Receive();			// обработан, поэтому вводим два этих чтения.
						if (buffer == null || !Encoding.ASCII.GetString(buffer).Contains("+CUSD:"))
						{
							throw new Exception("Нет ответа на запрос баланса.");
						}
					}
				}
				// The buffer here is the first of up to three replies that contains "+CUSD:".
				str = ConvertBalanceMessage(Encoding.ASCII.GetString(buffer));
			}
			catch (Exception ex)
			{
				str = "Ошибка при обработке запроса.\n" + ex.Message;
			}
			finally
			{
				SetToForm(str);
				gsmModule.CloseConnection();
			}
		}
		
		// Поток работы с соединением и отправкой запроса на чтение SMS.
		public void ReadSmsThread(object param)
		{
			string ip_address = (string)param;
			string command;
			string str = "";
			try
			{
				// Запуск соединения.
				SetToForm("Установка соединения с модемом...");
				if (!gsmModule.Connected)
				{
					gsmModule.IpAddress = ip_address;
				}
				gsmModule.ReceiveTimeout = sms_answer_wait_time;
				gsmModule.Connect();
				
				byte[] buffer;
				byte[] cmd;
				// 1.
				command = "AT+CPMS=\"MT\", \"MT\", \"MT\"\x0A"; // Установка памяти для чтения SMS - общая память МЕ и SIM-карты.
				cmd = Encoding.UTF8.GetBytes(command);
				gsmModule.SendCommand(cmd);
				
				// 2.
				// Получение ответа на запрос чтения SMS.
				buffer = gsmModule.Receive();
				if (buffer == null)
				{
					throw new Exception("Нет ответа на запрос на чтение SMS из разных областей памяти SIM-карты.");
				}
				else if (!Encoding.ASCII.GetString(buffer).Contains("OK"))
				{
					throw new Exception("Не получилось отправить запрос на чтение SMS из разных областей памяти SIM-карты.");
				}
				
				// 3.
				command = "AT+CMGF=0" + "\x0A"; // Перевод модема в PDU mode.
				cmd = Encoding.UTF8.GetBytes(command);
				gsmModule.SendCommand(cmd);
				
				// 4.
				// Получение ответа на запрос чтения SMS.
				buffer = gsmModule.Receive();
				if (buffer == null)
				{
					throw new Exception("Нет ответа на запрос перевести модем в PDU mode.");
				}
				else if (!Encoding.ASCII.GetString(buffer).Contains("OK"))
				{
					throw new Exception("Не получилось перевести модем в PDU Mode.");
				}
				
				// 5.
				command = "AT+CMGL=4" + "\x0A"; // // Запрос на чтение SMS (4я команда чтения - чтение всего, что есть).
				cmd = Encoding.UTF8.GetBytes(command);
				gsmModule.SendCommand(cmd);
				
				// 6.
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1.0));
				// Получение ответа на запрос чтения SMS.
				buffer = gsmModule.Receive();
				// The reply must contain the command text itself. If it does, a reply without
				// "+CMGL:" means the storage holds no messages.
				if (buffer == null || !Encoding.ASCII.GetString(buffer).Contains("+CMGL=4"))
				{
					throw new Exception("Нет ответа на чтение SMS.");
				}
				else if (buffer == null || !Encoding.ASCII.GetString(buffer).Contains("+CMGL:"))
				{
					str = "На SIM-карте нет SMS.";
				}
				else
				{
					str = ConvertSmsMessage(Encoding.ASCII.GetString(buffer));
				}
			}
			catch (Exception ex)
			{
				str = "Ошибка при чтении SMS.\n" + ex.Message;
			}
			finally
			{
				SetToForm(str);
				gsmModule.CloseConnection();
			}
		}
		
		// Поток работы с соединением и отправкой запроса на удаления SMS.
		public void DeleteSmsThread(object param)
		{
			string ip_address = (string)param;
			string command;
			string str = "";
			try
			{
				// Запуск соединения.
				SetToForm("Установка соединения с модемом...");
				if (!gsmModule.Connected)
				{
					gsmModule.IpAddress = ip_address;
				}
				gsmModule.ReceiveTimeout = sms_answer_wait_time;
				gsmModule.Connect();
				
				command = "AT+CMGD=0,3" + "\x0A"; // // Команда удаления всех SMS сообщений.
				byte[] cmd = Encoding.UTF8.GetBytes(command);
				gsmModule.SendCommand(cmd);
				
				// Only one Receive follows this pause.
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1.0));
				// Получение ответа на запрос чтения SMS.
				byte[] buffer = gsmModule.Receive();
				if (buffer == null)
				{
					throw new Exception("Нет ответа на запрос удаления SMS.");
				}
				if (!Encoding.ASCII.GetString(buffer).Contains("OK"))
				{
					throw new Exception("Не получилось удалить SMS.");
				}
				str = "SMS удалены.";
			}
			catch (Exception ex)
			{
				str = "Ошибка при удалении SMS.\n" + ex.Message;
			}
			finally
			{
				SetToForm(str);
				gsmModule.CloseConnection();
			}
		}
		
		// Вывод сообщения на форму.
		private void SetToForm(string str)
		{
			// BeginInvoke does not wait, so the worker may close the connection while the text is
			// still queued. Posted calls run in the order they were posted.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new Action( () =>
				                                      	{
				                                      		modemAnswerRichTextBox.Text = str;
				                                      	}));
			}
			else
			{
				modemAnswerRichTextBox.Text = str;
			}
		}
		
		// Конвертирует статус запроса.
		private string ConvertBalanceMessage(string str)
		{
			// Keeps the text between the first two quotes of a reply such as +CUSD: 0,"...",15. It
			// decodes the text as UCS2 hex when it starts with '0' and cuts at the first line
			// feed. Failures inside are returned as text; only null or input shorter than 4
			// throws.
			if (str == null || str.Length < 4)
			{
				throw new ArgumentException();
			}
			try
			{
				int start_message_index = str.IndexOf("\"");
				if (start_message_index != -1)
				{
					str = str.Remove(0, start_message_index + 1); // Удалить все, что идет до кавычек.
				}

				start_message_index = str.IndexOf("\"");
				if (start_message_index != -1)
				{
					str = str.Remove(start_message_index, str.Length - start_message_index); // Удалить все, что идет после кавычек.
				}

				// Empty text between the quotes makes this index throw, and the catch turns that
				// into the error text.
				if (str[0] == '0')
				{
					str = Form1.SMS.ConvertFromHexToUnicode(str); // Если текст начинается с 0, то он закодирован в хекс и декодируется в юникод.
				}

				int index_of_eol = str.IndexOf("\x0A");
				// Greater than zero, so text that starts with a line feed is kept whole.
				if (index_of_eol > 0)
				{
					str = str.Substring(0, index_of_eol);
				}
			}
			catch (Exception)
			{
				str = "Ошибка при конвертировании сообщения " + str;
			}
			return(str);
		}
			
		// Конвертирует принятое SMS-сообщение.
		private string ConvertSmsMessage(string str)
		{
            // Splits a +CMGL listing into PDUs, then lists single messages first and joined long
            // messages after, numbered in that order. Returns null if grouping fails.
            if (str == null || str == string.Empty)
				throw new ArgumentNullException();

			// Разделение принятых смс и составление строки.
            string sms_info = null;
			try
			{
				int index = 0, index2 = 0;	// Используется для того, чтобы определить конец одного частичного сообщения и начало другого.
				List<SMS> inbox = new List<SMS>();
				while (true)
				{
					try
					{
						index = str.IndexOf("CMGL:", index);
						if (index == -1)
							break;

						// The PDU is the line after the "+CMGL:" header. It starts two characters
						// after that header's CR, skipping CR LF, and ends at the next CR.
						index = str.IndexOf("\r", index + 1);
						// A listing cut off inside a header line has no message after it, so it ends here.
						if (index == -1)
							throw new Exception();
						index2 = str.IndexOf("\r", index + 1);
						string sms = str.Substring(index + 2, index2 - index - 2);
						// Only digits and uppercase A-F pass. A rejected or undecodable line adds
						// one error line to the output, and parsing goes on.
						if (sms.Any(ch => char.IsDigit(ch) == false
						            && ch != 'A' && ch != 'B' && ch != 'C' && ch != 'D' && ch != 'E' && ch != 'F'))
						{
							throw new Exception(sms);
						}
						
						inbox.Add(new SMS(sms));
					}
					catch (Exception)
					{
						sms_info += "Ошибка при декодировании сообщения.\n";
						if (index == -1)
							break;
					}
				}
				
				// В этом цикле определяются сообщения, которые не являются длинными (не состоят из нескольких).
				int sms_number = 1;	// Счетчик сообщений.
				List<int> allready_decoded_long_sms = new List<int>();	// Список уже раскодированных длинных сообщений.
				foreach (SMS sms in inbox)
				{
					if (!sms.tp_udhi)
					{
						sms_info += "Запись " + sms_number.ToString() + "\n";
						sms_info += "Отправитель: " + sms.tp_qa.number + "\n";
						// The year is printed as 20 followed by its two digits.
						sms_info += "Время: " + String.Format("{0:d2}.{1:d2}.20{2:d2} {3:d2}:{4:d2}:{5:d2}\n", sms.tp_scts.day, sms.tp_scts.month, sms.tp_scts.year, sms.tp_scts.hour, sms.tp_scts.minute, sms.tp_scts.second);
						sms_info += "Сообщение: " + sms.decoded_message + "\n";
						sms_info += "\n";
						sms_number++;
					}
					else
					{
						// Collects each multi-part reference once, in order of first appearance;
						// these references drive the second loop.
						SMS tmp = inbox.Find(sms_ => sms_.tp_udh_ref == sms.tp_udh_ref);	// Находим в массиве первый попавшийся указатель на sms.
						if (tmp != null && !allready_decoded_long_sms.Contains(sms.tp_udh_ref))
						{
							allready_decoded_long_sms.Add(tmp.tp_udh_ref);
						}
					}
				}
				
				// В этом цикле определяются сообщения, которые являются длинными.
				foreach (int sms_ref in allready_decoded_long_sms)
				{
					List<SMS> list = inbox.Where(sms => sms.tp_udhi == true && sms.tp_udh_ref == sms_ref).ToList(); // Выбрать все сообщения, для которых номер сообщения - sms_reference.
					list.Sort(); // Сортируем по номеру сообщения.
					sms_info += "Запись " + sms_number.ToString() + "\n";
					// The header lines use list[0], which after sorting is the lowest part number
					// present.
					sms_info += String.Format("Сообщение №{0}, частей {1}\n", list[0].tp_udh_ref, list[0].tp_udh_count);
					sms_info += "Отправитель: " + list[0].tp_qa.number + "\n";
					sms_info += "Время: " + String.Format("{0:d2}.{1:d2}.20{2:d2} {3:d2}:{4:d2}:{5:d2}\n", list[0].tp_scts.day, list[0].tp_scts.month, list[0].tp_scts.year, list[0].tp_scts.hour, list[0].tp_scts.minute, list[0].tp_scts.second);
					sms_info += "Сообщение: ";
					foreach (SMS item in list)
					{
						sms_info += item.decoded_message + "\n";
					}
					sms_info += "\n";
					sms_number++;
				}
			}
			catch (Exception)
			{
				return(null);
			}

			return(sms_info);
		}
	}
}
