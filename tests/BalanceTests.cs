using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Balance;
using Xunit;

namespace Tests
{
    public class BalanceTests
    {
        /// <summary>
        /// Semi-octet service-centre timestamp of seven octets, the last being the time zone, used
        /// in every hand-built PDU.
        /// </summary>
        const string time = "62214101032500";

        static string Run(Modem modem, string button, string ip = "127.0.0.1")
        {
            using (var form = new Form1())
            {
                ((GsmModule)Private.Field(form, "gsmModule")).Port = modem.Port;
                ((TextBox)Private.Field(form, "ipTextBox")).Text = ip;
                // Port and IP must be in place before the handler runs, because it starts the
                // request; the Join waits at most 30 s, after which the box is read as it stands.
                Private.Call(form, button, form, EventArgs.Empty);
                ((Thread)Private.Field(form, "request_thread")).Join(30000);
                return ((RichTextBox)Private.Field(form, "modemAnswerRichTextBox")).Text;
            }
        }

        [Fact]
        public void BalanceRequestShowsTheDecodedReply()
        {
            using (var modem = new Modem())
                Assert.Equal("Баланс: 150,25 р.", Run(modem, "requestBalanceButton_Click"));
        }

        [Fact]
        public void ReadSmsListsSingleMessagesAndJoinsTheLongOneInOrder()
        {
            using (var modem = new Modem())
            {
                string text = Run(modem, "readSmsButton_Click");
                Assert.Contains("Запись 1\nОтправитель: 79161234567\nВремя: 14.12.2026 10:30:52\nСообщение: Баланс пополнен на 100 руб.\n", text);
                Assert.Contains("Запись 2\nОтправитель: 79161234567\nВремя: 14.12.2026 10:30:52\nСообщение: Hello from GSM\n", text);
                // №161 is the concatenation reference 0xA1 in decimal; the next assert checks that
                // both parts were joined in order.
                Assert.Contains("Запись 3\nСообщение №161, частей 2\n", text);
                Assert.Contains("Сообщение: Это длинное сообщение, \nиз двух частей.\n", text);
            }
        }

        [Fact]
        public void AListingCutOffInAHeaderLineEndsWithAnErrorLine()
        {
            using (var form = new Form1())
            {
                // The 24 of record 1 counts the PDU's octets after the 8-octet SMSC part: first
                // octet 04, address 1+1+6, PID and DCS 2, time 7, UDL 1 and 5 octets of text. The
                // listing then stops right after a second header line, with no PDU.
                string listing = "AT+CMGL=4\r\r\n+CMGL: 1,1,,24\r\n07919761989901F0040B919761214365F70000" + time + "05C8329BFD06\r\n+CMGL: 2,1,,24";
                // Running the conversion on a task lets a conversion that never returns fail the
                // test after 5 s instead of hanging the run.
                var convert = Task.Run(() => (string)Private.Call(form, "ConvertSmsMessage", listing));
                Assert.True(convert.Wait(5000));
                Assert.StartsWith("Ошибка при декодировании сообщения.\nЗапись 1\n", convert.Result);
                Assert.Contains("Сообщение: Hello\n", convert.Result);
            }
        }

        [Fact]
        public void AReceiveErrorLeavesNoTimerToCloseTheNextConnection()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var modem = new Modem())
            {
                var gsm = new GsmModule { IpAddress = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, ReceiveTimeout = 1 };
                gsm.Connect();
                // The bare listener's socket is closed with linger 0, which resets the connection,
                // so the module's Receive fails and must give null.
                using (var peer = listener.AcceptSocket())
                    peer.LingerState = new LingerOption(true, 0);
                Assert.Null(gsm.Receive());
                gsm.Port = modem.Port;
                gsm.Connect();
                gsm.SendCommand(Encoding.ASCII.GetBytes("AT\r"));
                Thread.Sleep(1500);
                Assert.Contains("OK", Encoding.ASCII.GetString(gsm.Receive()));
                gsm.CloseConnection();
            }
            listener.Stop();
        }

        [Fact]
        public void DeleteSmsEmptiesTheStore()
        {
            using (var modem = new Modem())
            {
                Assert.Equal("SMS удалены.", Run(modem, "deleteSmsButton_Click"));
                Assert.Equal("На SIM-карте нет SMS.", Run(modem, "readSmsButton_Click"));
            }
        }

        [Fact]
        public void WrongIpTextAndMissingModemShowTheFormsErrors()
        {
            using (var modem = new Modem())
            {
                Assert.Equal("Ошибка при обработке запроса.\nПроверьте корректность IP-адреса", Run(modem, "requestBalanceButton_Click", "127.0.0.x"));
                modem.Dispose();
                Thread.Sleep(500);
                Assert.Equal("Ошибка при чтении SMS.\nСоединение с модемом не установлено.", Run(modem, "readSmsButton_Click"));
            }
        }

        [Fact]
        public void AnEmptyRequestShowsTheFormsMessage()
        {
            using (var form = new Form1())
            {
                ((TextBox)Private.Field(form, "selectOperatorTextBox")).Text = "";
                Assert.Equal("Ошибка при запросе баланса.\nЗадан пустой запрос.", Private.Answer(() => Private.Call(form, "requestBalanceButton_Click", form, EventArgs.Empty), DialogResult.OK));
            }
        }

        [Fact]
        public void OperatorChoicePutsItsUssdCode()
        {
            using (var form = new Form1())
            {
                var box = (TextBox)Private.Field(form, "selectOperatorTextBox");
                string[] codes = { "*100#", "*102#", "*100#", "*105#" };
                // Buttons 1 and 3 share *100#; going from 4 down to 1 makes each assignment a
                // change of selection even if button 1 starts checked.
                for (int i = 4; i >= 1; i--)
                {
                    ((RadioButton)Private.Field(form, "selectOperatorRadioButton" + i)).Checked = true;
                    Assert.Equal(codes[i - 1], box.Text);
                }
            }
        }

        [Theory]
        [InlineData("0B919761214365F7", "79161234567")]
        [InlineData("0ED0C272999D769701", "Beeline")]
        [InlineData("06D04DEA14", "MTS")]
        public void SmsDecodesTheSenderAsDigitsOrAlphanumeric(string address, string sender)
        {
            // The address is a digit count, a type and the digits: 0B with 91 gives 11 swapped
            // semi-octets with the F filler dropped, while D0 marks a 7-bit alphanumeric sender
            // whose count is in semi-octets, 0E being 7 octets for seven letters and 06 being 3
            // octets for three.
            var sms = new Form1.SMS("07919761989901F0" + "04" + address + "0000" + time + "05C8329BFD06");
            Assert.Equal(sender, sms.tp_qa.number);
            Assert.Equal("Hello", sms.decoded_message);
        }

        [Fact]
        public void SmsDecodesSevenBitTextFromTheSeptetAfterTheHeader()
        {
            // First octet 44 sets UDHI; UDL 0C counts 12 septets, as the 6-octet header takes 48
            // bits, padded to 7 septets, and Hello adds 5, so the text starts at septet 7 after
            // one fill bit.
            var sms = new Form1.SMS("07919761989901F0" + "440B919761214365F7" + "0000" + time + "0C" + "050003A10201" + "906536FB0D");
            Assert.Equal("Hello", sms.decoded_message);
        }

        [Theory]
        [InlineData("050003A10201", 0xA1)]
        [InlineData("060804A1B20201", 0xA1B2)]
        [InlineData("08240101" + "0003A10201", 0xA1)]
        public void SmsReadsEachConcatenationHeaderForm(string header, int reference)
        {
            string ud = header + "0041";
            // Element 00 holds an 8-bit reference and 08 a 16-bit one; in the third header the
            // element 24 of length 01 has to be skipped to reach 00. With DCS 08 the UDL counts
            // octets, ud.Length / 2, and 0041 is A in UCS2.
            var sms = new Form1.SMS("07919761989901F0" + "440B919761214365F7" + "0008" + time + (ud.Length / 2).ToString("X2") + ud);
            Assert.True(sms.tp_udhi);
            Assert.Equal(reference, sms.tp_udh_ref);
            Assert.Equal(2, sms.tp_udh_count);
            Assert.Equal(1, sms.tp_udh_number);
            Assert.Equal("A", sms.decoded_message);
        }
    }
}
