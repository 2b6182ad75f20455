namespace CP
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Works out which screen edge the taskbar is on, so a notification can slide in from that
    /// edge.
    /// </summary>
    internal class TrayPos
    {
        public tpos pos;

        /// <summary>
        /// Расчёт начальной позиции окна, анимируемого свойства и его конечного значения
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="_top"></param>
        /// <param name="_left"></param>
        /// <param name="_prop"></param>
        /// <param name="_end"></param>
        //" Подбор "позиции".
        public void getXY(int width, int height, out int _top, out int _left,
            out DependencyProperty _prop, out int _end)
        {
            switch (this.pos)
            {
                case tpos.top:
                    // The popup is right-aligned with the screen and starts above the work area.
                    // Example: a 300-px-wide popup on a 1920-px screen starts at left 1620.
                    this.left = this.pw - width;
                    this.top = (int)SystemParameters.WorkArea.Top - height;
                    this.prop = Window.TopProperty;
                    this.end = (int)SystemParameters.WorkArea.Top;
                    break;
                case tpos.left:
                    this.left = (int)SystemParameters.WorkArea.Left - width;
                    this.top = this.ph - height;
                    this.prop = Window.LeftProperty;
                    this.end = (int)SystemParameters.WorkArea.Left;
                    break;
                case tpos.right:
                    // The popup starts just past the right edge of the work area and slides left
                    // until its right side meets that edge.
                    this.left = this.waw;
                    this.top = this.ph - height;
                    this.prop = Window.LeftProperty;
                    this.end = this.waw - width;
                    break;
                default:    //" Для bottom
                    this.left = this.pw - width;
                    // With a bottom taskbar the popup starts at the work area height and rises by
                    // its own height. Example: 1040 becomes 1040 - 200 = 840.
                    this.top = this.wah;
                    this.prop = Window.TopProperty;
                    this.end = this.wah - height;
                    break;
            }
            _left = this.left;
            _top = this.top;
            _prop = this.prop;
            _end = this.end;
        }

        private int top;
        private int left;
        private DependencyProperty prop;
        /// <summary>
        /// Конечное значение анимируемого свойства
        /// </summary>
        private int end = 0;

        /// <summary>
        /// Экран
        /// </summary>
        private int pw = (int)SystemParameters.PrimaryScreenWidth;
        /// <summary>
        /// Screen and work-area sizes are captured once, when the object is created; later
        /// resolution or taskbar changes are not seen.
        /// </summary>
        private int ph = (int)SystemParameters.PrimaryScreenHeight;
        private int waw = (int)SystemParameters.WorkArea.Width;
        private int wah = (int)SystemParameters.WorkArea.Height;


        /// <summary>
        /// Определение расположения панели задач
        /// </summary>
        public TrayPos()
        {
            // Detection order matters: a top or left taskbar pushes the work-area origin past 0,
            // while a right taskbar only narrows the width.
            if (SystemParameters.WorkArea.Top > 0)
            {
                this.pos = tpos.top;
            }
            else if (SystemParameters.WorkArea.Left > 0)
            {
                this.pos = tpos.left;
            }
            else if (this.pw > this.waw)
            {
                this.pos = tpos.right;
            }
            // Any case not matched above, including no visible taskbar, falls back to bottom.
            else this.pos = tpos.bottom;
        }
    }

    /// <summary>
    /// Screen edge that the taskbar is on.
    /// </summary>
    internal enum tpos
    {
        top,
        left,
        right,
        bottom
    }

    /// <summary>
    /// UDP-класс
    /// </summary>
    public class UDP
    {
        #region UDP-переменные и методы
        /// <summary>
        /// UdpReceiver — Переменная класса UdpClient
        /// </summary>
        UdpClient udpReceiver;
        /// <summary>
        /// isReceiver — bool-переменная для присвоения или не присвоения задачи UdpReceiver
        /// </summary>
        bool isUdpReceiver = false;
        /// <summary>
        /// ip и port — IP и Port для серверва, который будет слушать
        /// </summary>
        IPAddress udpIP = null;
        public byte[] message;
        int Port;
        /// <summary>
        /// isReceive — bool-переменная для проверки выполнилась ли задача 
        /// </summary>
        bool isReceive = false;
        /// <summary>
        /// ipSender — IPEndPoint  прослушивающего
        /// </summary>
        public IPEndPoint ipSender = null;

        /// <summary>
        /// Конструктор класса UDP без параметров
        /// </summary>
        public UDP()
        {
            // A receiver created this way is not bound to a port, so Receive is usable only after
            // the client has sent something.
            udpReceiver = new UdpClient();
        }

        /// <summary>
        /// Запрос состояния выполняется или нет задача
        /// </summary>
        public bool IsRecive
        {
            get
            {

                return isReceive;
            }
        }

        /// <summary>
        /// Непустой метод класса UDP с координатами
        /// </summary>
        /// <param name="isReceiver">bool-переменная задачи UdpReceiver</param>
        /// <param name="ip">IP прослушивателя</param>
        /// <param name="port">Port прослушивателя</param>
        public UDP(bool isReceiver, IPAddress ip, int port)
        {
            this.isUdpReceiver = isReceiver;
            this.udpIP = ip;
            this.Port = port;
            // Binding to the port throws SocketException if it is already in use.
            udpReceiver = new UdpClient(new IPEndPoint(ip, port));
        }

        public UDP(bool isReceiver, int port)
        {
            this.isUdpReceiver = isReceiver;
            this.Port = port;
            udpReceiver = new UdpClient(port);
        }

        /// <summary>
        /// Приём сообщения
        /// </summary>
        public void Receive()
        {
            // This blocks until a datagram arrives or the receive timeout expires; on timeout it
            // throws and isReceive stays false.
            message = udpReceiver.Receive(ref ipSender);
            // isReceive is never reset, so after the first message it stays true for later calls.
            isReceive = true;
        }

        /// <summary>
        /// Приём сообщения с одного из адресов senders; сообщения с других адресов отбрасываются
        /// </summary>
        /// <param name="senders">Адреса, от которых принимаются сообщения</param>
        public void Receive(List<IPAddress> senders)
        {
            do
            {
                Receive();
            }
            while (!senders.Contains(ipSender.Address));
        }

        /// <summary>
        /// Статический метод - Отправка сообщения по координатам
        /// </summary>
        /// <param name="message">Отправляемое сообщение</param>
        /// <param name="ip">IP получателя</param>
        /// <param name="port">Port получателя</param>
        public static void Send(byte[] message, IPAddress ip, int port)
        {
            UdpClient udpClient = new UdpClient();
            IPEndPoint endPoint = new IPEndPoint(ip, port);
            // UDP gives no delivery confirmation; the returned byte count only reflects what was
            // handed to the socket.
            udpClient.Send(message, message.Length, endPoint);
            //" Закрываем соединение с помощью метода Close.
            udpClient.Close();
        }

        /// <summary>
        /// Статический метод - Отправка сообщения по координатам
        /// </summary>
        /// <param name="message">Отправляемое сообщение</param>
        /// <param name="ip">IP получателя</param>
        /// <param name="port">Port получателя</param>
        public static void Send(string message, IPAddress ip, int port)
        {
            UdpClient udpClient = new UdpClient();
            IPEndPoint endPoint = new IPEndPoint(ip, port);
            // Encoding.Default is the system ANSI code page, so the receiving side must decode
            // with the same code page to get matching text.
            byte[] bytes = Encoding.Default.GetBytes(message);
            udpClient.Send(bytes, bytes.Length, endPoint);
            //" Закрываем соединение с помощью метода Close.
            udpClient.Close();
        }

        public void SetRecieveTimeout(int timeout)
        {
            // The value is in milliseconds; 0 or -1 means wait indefinitely.
            udpReceiver.Client.ReceiveTimeout = timeout;
        }

        /// <summary>
        /// Закрытие прослущивателя сообщений
        /// </summary>
        public void Close()
        {
            udpReceiver.Close();
        }
        #endregion
    }
}
