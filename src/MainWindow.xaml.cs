/*
 * The window keeps a history of clipboard text, shows it in a list view and a tray menu, and
 * shares clipboard text and copied files with the hosts in GLOVAL_ACCESS_IP over UDP. When the
 * clipboard hook is on, WM_DRAWCLIPBOARD reaches WinProc, which calls ClipboardChanged. With
 * sending on, ClipboardChanged sends text to port 9000 of every listed address, or sends each
 * copied file with SendFileInfo and then SendFile. The receiver toggle starts RecvMessage, which
 * reads port 9000, takes a fixed marker string as the start of a file (GetFileDetails, then
 * ReceiveFile) and any other datagram as text, and IdentityReceive, which answers "secret" on 9001
 * with the host name on 9002. Both paths update VirtualClipBoard_History and rebuild the tray
 * menu, and the static UDP receivers and fileDet are shared by the UI thread and the worker
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BluetoothSample.Services;
using BluetoothSample.Shared.Model;
using BluetoothSample.ViewModel;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace CP
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Win32 message codes that WinProc handles: WM_DRAWCLIPBOARD arrives when the clipboard
        /// content changes, and WM_CHANGECBCHAIN arrives when a window leaves the clipboard viewer
        /// chain.
        /// </summary>
        public const int WM_DRAWCLIPBOARD = 0x0308;
        public const int WM_CHANGECBCHAIN = 0x30D;

        /// <summary>
        /// Adds the window to the clipboard viewer chain and returns the handle of the next viewer,
        /// which must be kept so chain messages can be passed on.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);
        /// <summary>
        /// Takes the window out of the viewer chain and links the given next viewer in its place.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);
        /// <summary>
        /// Used by WinProc to forward both chain messages to the next viewer.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Set only when the clipboard hook is switched on, and used again to remove the hook and
        /// leave the chain when it is switched off.
        /// </summary>
        HwndSource hWndSource;
        /// <summary>
        /// Next window in the viewer chain; set to zero when the hook is switched off.
        /// </summary>
        IntPtr nextClipboardViewer;

        /// <summary>
        /// Built in the constructor from the end value that TrayPos.getXY returns; it runs toward
        /// that value over one second.
        /// </summary>
        DoubleAnimation anim;
        /// <summary>
        /// Window position returned by TrayPos.getXY; the constructor places the window so its
        /// bottom edge sits at top.
        /// </summary>
        int left, top;
        DependencyProperty prop;
        int end;
        /// <summary>
        /// Last text seen or received, or the name of the last received file; ClipboardChanged
        /// compares against it to skip text it already has and files it has just received.
        /// </summary>
        public String VirtualClipBoard_TARGET = "";
        /// <summary>
        /// Keys start at 1 and each new entry takes the last key plus one; reload_tray lists them
        /// by descending key, so the newest entry comes first.
        /// </summary>
        Dictionary<int, String> VirtualClipBoard_History = new Dictionary<int, String>();
        NotifyIcon _notifyIcon = new NotifyIcon();
        ISenderBluetoothService _senderBluetoothService;
        private String _data;       
        private Device _selectDevice;
        private ViewModelLocator bluetoothModel = new ViewModelLocator();
        private String _resultValue;
       

        /*Сетевая часть*/
        public static UDP udpReceiverForGetBufferMessages = null;
        /// <summary>
        /// Receiver bound to 9001 in the constructor; IdentityReceive reads requests from it.
        /// </summary>
        public static UDP udpReceiverForGetRequest = null;
        /// <summary>
        /// Receiver bound to 9002 in the constructor; IdentityReceive sends its replies to this
        /// port on the requesting host.
        /// </summary>
        public static UDP udpReceiverForGetResponse = null;
        Thread UDPReceiverThread = null;
        UDP UDPReceiver = null;


        /*Основная часть*/
        ClipboardHistory history = new ClipboardHistory();
        /// <summary>
        /// Peers that text and files are sent to; created empty in the constructor and passed to
        /// every Receive call on port 9000.
        /// </summary>
        public static List<IPAddress> GLOVAL_ACCESS_IP;
        /// <summary>
        /// When true, RecvMessage puts received text straight onto the system clipboard.
        /// </summary>
        bool isAutoCopyToClipboard = false;
        /// <summary>
        /// True while WinProc is hooked in and the window is in the clipboard viewer chain.
        /// </summary>
        bool isClipboardHook = false;
        bool isBluetooth = false;
        /// <summary>
        /// True while the RecvMessage and IdentityReceive threads are running.
        /// </summary>
        bool isArrowReciever = false;
        /// <summary>
        /// When true, ClipboardChanged sends new clipboard text and copied files to the peers.
        /// </summary>
        bool isArrowSender = false;
        /// <summary>
        /// Worker threads started by the receiver toggle; both loop forever and are aborted when
        /// the toggle is switched off.
        /// </summary>
        Thread threadReceiver;
        Thread threadIdentityReceiver;



        /*Коллекторы Получения и отправки(передача файлов)*/
        //Дополнительные классы
        public class FileDetails
        {
            /// <summary>
            /// XmlSerializer writes only public members, so these public fields make up the file
            /// header that goes over the network.
            /// </summary>
            public String FILETYPE = "";
            public long FILESIZE = 0;
            public String FILENAME = "";
        }
        /// <summary>
        /// Header of the file being received; GetFileDetails fills it on the receiver thread, and
        /// ReceiveFile and RecvMessage read it after that.
        /// </summary>
        static FileDetails fileDet = new FileDetails();// Клас для хренения в себе информации о файле( размер название тип)   

        public MainWindow()
        {
            InitializeComponent();
            TrayPos pos = new TrayPos();
            // getXY fills top, left, prop and end from the window size; top minus the height
            // places the window just above that point.
            pos.getXY((int)this.Width, (int)this.Height, out top, out left, out prop, out end);
            this.Top = top - this.Height;
            this.Left = left;
            anim = new System.Windows.Media.Animation.DoubleAnimation(end, TimeSpan.FromSeconds(1));

            // Settings.xml with the saved devices; until the first save there is none and the defaults stay.
            try { Settings.Instance.Update(); }
            catch (Exception) { }
            // Must run before reload_tray, because the tray menu is built from the history this
            // seeds.
            load_configs();
            reload_tray();

            _notifyIcon.Text = "C&P";
            _notifyIcon.Visible = true;
            // Loaded from favicon.ico relative to the working directory, so starting from another
            // directory makes this constructor throw.
            _notifyIcon.Icon = new System.Drawing.Icon("favicon.ico");
            _notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(_notifyIcon_MouseClick);

            // All three sockets are opened at startup, before receiving is switched on; the
            // receiver toggle closes and reopens the ones on 9000 and 9001.
            udpReceiverForGetBufferMessages = new UDP(true, 9000);
            udpReceiverForGetRequest = new UDP(true, 9001);
            udpReceiverForGetResponse = new UDP(true, 9002);
            GLOVAL_ACCESS_IP = new List<IPAddress>();
        }

        #region Load Configs
        private void load_configs()
        {
            // At construction the history is always empty, so it is seeded with the current
            // clipboard text under key 1; Clipboard.GetText gives an empty string when the
            // clipboard holds no text.
            Console.WriteLine(VirtualClipBoard_History.Count());
            if (VirtualClipBoard_History.Count() == 0)
            {
                VirtualClipBoard_TARGET = System.Windows.Clipboard.GetText();
                VirtualClipBoard_History.Add(1, VirtualClipBoard_TARGET);
            }

            // Leaves the target equal to the newest history entry, so ClipboardChanged does not
            // treat that text as new.
            VirtualClipBoard_TARGET = VirtualClipBoard_History.Last().Value;
        }
        #endregion

        #region reload tray
        /// <summary>
        /// Builds a new context menu on every call and assigns it to the tray icon, replacing the
        /// old one; the callers are load-time setup, ClipboardChanged, clear_Click and RecvMessage
        /// through the dispatcher.
        /// </summary>
        private void reload_tray()
        {
            // create context menu
            var cms = new ContextMenuStrip();
            var mi1 = new ToolStripMenuItem();
            var History = VirtualClipBoard_History.OrderByDescending(x => x.Key);

            foreach (var item in History)
            {
                mi1 = new ToolStripMenuItem();
                // The history key is kept in Tag so menu_item_click can copy the full text and not
                // the shortened label.
                mi1.Tag = item.Key;
                // Labels are cut to 60 characters after line breaks become tabs; a 100-character
                // entry shows its first 60 characters, and each "\r\n" turns into two tabs.
                if (item.Value.Length > 60)
                {
                    mi1.Text = item.Value.Replace("\n", "\t").Replace("\r", "\t").Substring(0, 60);
                }
                else
                {
                    mi1.Text = item.Value.Replace("\n", "\t").Replace("\r", "\t");
                }

                mi1.Click += new EventHandler(menu_item_click);
                cms.Items.Add(mi1);
            }

            cms.Items.Add(new ToolStripSeparator());

            mi1 = new ToolStripMenuItem();
            mi1.Text = "Очистить";
            mi1.Click += new EventHandler(clear_Click);
            cms.Items.Add(mi1);

            mi1 = new ToolStripMenuItem();
            mi1.Text = "Настройки";
            mi1.Click += new EventHandler(menu_item_config);
            cms.Items.Add(mi1);

            mi1 = new ToolStripMenuItem();
            mi1.Text = "Выход";
            mi1.Click += new EventHandler(exit_Click);
            cms.Items.Add(mi1);


            _notifyIcon.ContextMenuStrip = cms;
        }

        private void menu_item_config(Object sender, EventArgs e)
        {
            Show();
            this.WindowState = System.Windows.WindowState.Normal;
        }
        #endregion

        #region Tray Menu_item_Click
        private void menu_item_click(Object sender, EventArgs e)
        {
            // Copies the full stored text for the clicked key; setting it fires WM_DRAWCLIPBOARD,
            // but ClipboardChanged skips the text only if it equals the current target.
            System.Windows.Clipboard.SetText(VirtualClipBoard_History[(int)(sender as ToolStripMenuItem).Tag]);
        }
        #endregion

        #region Tray Click
        private void _notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Clicking the tray icon hides a visible window and shows a minimized or hidden one.
            if (this.WindowState == System.Windows.WindowState.Normal || this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.Hide();
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            else
            {
                this.Show();
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }
        #endregion

        #region exit
        /// <summary>
        /// The receivers are closed before Environment.Exit ends the process, which also stops the
        /// receiver threads.
        /// </summary>
        private void exit_Click(Object sender, EventArgs e)
        {
            _notifyIcon.Dispose();
            if (udpReceiverForGetBufferMessages != null) udpReceiverForGetBufferMessages.Close();
            if (udpReceiverForGetRequest != null) udpReceiverForGetRequest.Close();
            if (udpReceiverForGetResponse != null) udpReceiverForGetResponse.Close();
            Environment.Exit(0);
        }
        #endregion


        /*Блок отправок и получений файлов*/

        void sendDataClipboard()
        {
        }

        //Передача информации о файле
        public static void SendFileInfo(FileStream fs)
        {
            // Builds the header that goes before a file: the last three characters of the path as
            // type, the length, and the bare file name; "C:\docs\notes.md" gives type ".md".
            FileDetails details = new FileDetails();
            details.FILETYPE = fs.Name.Substring(fs.Name.Length - 3, 3);
            details.FILESIZE = fs.Length;
            details.FILENAME = System.IO.Path.GetFileName(fs.Name);
            XmlSerializer serializer = new XmlSerializer(typeof(FileDetails));
            MemoryStream ms = new MemoryStream();


            serializer.Serialize(ms, details); // оболочка информации(Размер название тип в формате XML в байтовое представление)

            // The stream is rewound so the serialized XML can be copied into a byte array from the
            // start.
            ms.Position = 0;
            byte[] mess = new byte[ms.Length];
            ms.Read(mess, 0, Convert.ToInt32(ms.Length));

            UdpClient udpSend = new UdpClient();

            // For each peer, the marker datagram and then the header datagram go to port 9000;
            // RecvMessage on the peer sees the marker and reads the next datagram as the header.
            for (int i = 0; i < GLOVAL_ACCESS_IP.Count; i++)
            {
                IPEndPoint remoteIp = new IPEndPoint(GLOVAL_ACCESS_IP[i], 9000);//создание интернет EndPoint

                // Fixed marker text; RecvMessage decodes incoming bytes with the same
                // Encoding.Default and compares them to the same string, so both must stay
                // identical.
                byte[] temp = Encoding.Default.GetBytes("zMEm8?@DhO27RXmwwIGXYIO8|KMbVTDWS~#H|mZ8x$gxG$kUNBJpRd#3GOT29R2l");//любое сообщение для создания потока
                udpSend.Send(temp, temp.Length, remoteIp);

                udpSend.Send(mess, mess.Length, remoteIp); //отправка информации о файле
            }

            udpSend.Close();
            ms.Close();
        }

        /// <summary>
        /// Reads the whole file into memory once and sends it to each peer on port 9000; sendFiles
        /// caps the size at 134217728 bytes, so the length fits in an int.
        /// </summary>
        static void SendFile(FileStream fs)
        {
            byte[] mess = new byte[fs.Length];
            fs.Read(mess, 0, mess.Length);

            for (int i = 0; i < MainWindow.GLOVAL_ACCESS_IP.Count; i++)
            {
                IPEndPoint remoteIp = new IPEndPoint(MainWindow.GLOVAL_ACCESS_IP[i], 9000);//создание интернет EndPoint
                UdpClient udpSend = new UdpClient();//класс для отправки сообщения
                ProgressWindow progressWnd = null;
                try
                {
                    // Data over 60000 bytes goes as full 60000-byte datagrams plus one final
                    // datagram with the rest: 150000 bytes makes i1 = 2 and i2 = 30000, and 120000
                    // bytes makes two full datagrams and a final one with zero bytes. ReceiveFile
                    // reads the same count plus one.
                    if (mess.Length > 60000)
                    {
                        int i1 = mess.Length / 60000;
                        int i2 = mess.Length - i1 * 60000;
                        progressWnd = new ProgressWindow();
                        progressWnd.progress.Minimum = 0;
                        // The bar runs from 0 to the number of full chunks and is set to the index
                        // of each chunk sent.
                        progressWnd.progress.Maximum = i1;
                        progressWnd.progressLabel.Content = "Отправка файла...";
                        progressWnd.Show();

                        byte[] mess1 = new byte[60000];
                        int pos = 0;
                        for (int j = 0; j < i1; j++)
                        {
                            pos = j * 60000;
                            for (int k = pos, p = 0; k < (pos + 60000) && p < 60000; k++, p++) mess1[p] = mess[k];

                            udpSend.Send(mess1, mess1.Length, remoteIp);
                            progressWnd.progress.Dispatcher.Invoke(new Action(() => { progressWnd.progress.Value = j; }));
                        }
                        progressWnd.Hide();
                        byte[] mess2 = new byte[i2];
                        pos = 60000 * i1;
                        // Copies only the i2 bytes left after the full chunks; the pos + 60000
                        // bound is never reached before p reaches i2.
                        for (int k = pos, p = 0; k < (pos + 60000) && p < i2; k++, p++) mess2[p] = mess[k];

                        udpSend.Send(mess2, mess2.Length, remoteIp);
                    }
                    else udpSend.Send(mess, mess.Length, remoteIp);

                }
                catch (Exception e) { System.Windows.MessageBox.Show("Ошибка при отправке файла: " + e.Message); }
                finally
                {
                    // The file bytes were read into mess before the loop, so closing the stream
                    // here does not stop the sends to later peers.
                    fs.Close();
                    udpSend.Close();
                    if (progressWnd != null) progressWnd.Close();
                }
            }
        }

        /// <summary>
        /// Sends each copied entry that is not a folder; each file over 134217728 bytes (128 MiB)
        /// is refused with a message and closed unsent.
        /// </summary>
        private void sendFiles(System.Collections.Specialized.StringCollection files)
        {
            for (int i = 0; i < files.Count; i++)
            {
                if (Directory.Exists(files[i])) continue; // a copied folder can't be opened as a file
                FileStream fs = new FileStream(files[i], FileMode.Open, FileAccess.Read);
                if (fs.Length > 134217728)
                {
                    System.Windows.MessageBox.Show("Внимание! Размер файла должен быть меньше 134 Мб.");
                    fs.Close();
                }
                else
                {
                    // The header must go first, because the receiver takes FILESIZE from it to
                    // know how many datagrams make up the file.
                    MainWindow.SendFileInfo(fs);//отправка информации о файле
                    MainWindow.SendFile(fs);//отправка самого файла
                }
            }
        }

        /// <summary>
        /// Blocks for the next datagram on port 9000 and deserializes it into fileDet; any failure,
        /// such as a datagram that is not a FileDetails document, returns false and leaves fileDet
        /// as it was.
        /// </summary>
        static private bool GetFileDetails()//получение информации о файле
        {               
            try
            {
                udpReceiverForGetBufferMessages.Receive(GLOVAL_ACCESS_IP);//поллучаем сообщение                    
                byte[] mess = udpReceiverForGetBufferMessages.message;//берем байтовый массив полученного сообщения
                
                XmlSerializer serializer = new XmlSerializer(typeof(FileDetails));
                MemoryStream ms = new MemoryStream();
                ms.Write(mess, 0, mess.Length);
                ms.Position = 0;
                // The reader refuses DTDs and resolves no external resources while the header is
                // parsed.
                XmlReader reader = XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                fileDet = (FileDetails)serializer.Deserialize(reader);//по полученному байтсловый массиву едем в класс FileDetails и заполняем его поля полученными данными            
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Writes the file into ReceivedFiles from the datagrams that follow the header: FILESIZE /
        /// 60000 full chunks plus one final datagram when over 60000 bytes, otherwise one datagram.
        /// Any exception returns false, and the stream is closed either way.
        /// </summary>
        static public bool ReceiveFile()//прием файла
        {
            FileStream fs = null;
            try
            {
                long filesize = fileDet.FILESIZE;//узнаем размер файла
                if (filesize > 60000)
                {
                    // The int cast holds because the sender refuses files over 134217728 bytes;
                    // 150000 gives count = 2, so three datagrams are read in all.
                    int count = (int)filesize / 60000;//разбиваем файл на части по 60000
                    int i2 = (int)filesize - count * 60000;

                    DirectoryInfo dir = new DirectoryInfo("ReceivedFiles");
                    if (!dir.Exists) dir.Create();
                    // FileMode.Create overwrites a received file that has the same name.
                    fs = new FileStream(GetReceivedFilePath(fileDet.FILENAME), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    //мы в цикле получаем части файла
                    for (int i = 0; i < count; i++)
                    {
                        udpReceiverForGetBufferMessages.Receive(GLOVAL_ACCESS_IP);
                        byte[] temp = udpReceiverForGetBufferMessages.message;
                        // Each datagram is written whole, in the order it arrives, so the file is
                        // the concatenation of the datagrams as received.
                        fs.Write(temp, 0, temp.Length);
                    }

                    udpReceiverForGetBufferMessages.Receive(GLOVAL_ACCESS_IP);
                    byte[] temp_final = udpReceiverForGetBufferMessages.message;
                    fs.Write(temp_final, 0, temp_final.Length);
                }
                else
                {
                    udpReceiverForGetBufferMessages.Receive(GLOVAL_ACCESS_IP);
                    byte[] temp = udpReceiverForGetBufferMessages.message;
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory("ReceivedFiles");
                    fs = new FileStream(GetReceivedFilePath(fileDet.FILENAME), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    fs.Write(temp, 0, temp.Length);                    
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Keeps only the name part of the sent file name and checks that the result lies directly
        /// under ReceivedFiles, or throws IOException: "..\x.txt" becomes ReceivedFiles\x.txt,
        /// while null or empty gives the folder itself, which fails the separator check.
        /// </summary>
        private static string GetReceivedFilePath(string fileName)
        {
            string baseDir = System.IO.Path.GetFullPath("ReceivedFiles");
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, System.IO.Path.GetFileName(fileName ?? "")));
            if (!fullPath.StartsWith(baseDir + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Invalid file name.");
            return fullPath;
        }
       
        #region Clipboard Changed
        /// <summary>
        /// Runs on the UI thread from WinProc each time the clipboard changes while the hook is on.
        /// </summary>
        private void ClipboardChanged()
        {
            StringCollection files = System.Windows.Clipboard.GetFileDropList();
            // a file that RecvMessage has just put here (its name is VirtualClipBoard_TARGET) is not sent back
            if (isArrowSender && files.Count > 0 && System.IO.Path.GetFileName(files[0]) != VirtualClipBoard_TARGET)
            {
                this.sendFiles(files);
            }
            // Empty text, and text equal to the target, are skipped; RecvMessage sets the target
            // before putting received text on the clipboard, so that text is not sent back.
            if (System.Windows.Clipboard.ContainsText() && System.Windows.Clipboard.GetText().Length > 0 && VirtualClipBoard_TARGET != System.Windows.Clipboard.GetText())
            {
                VirtualClipBoard_TARGET = System.Windows.Clipboard.GetText();
                history.Add(VirtualClipBoard_TARGET);

                // send data
                if (isArrowSender)
                    for (int i = 0; i < GLOVAL_ACCESS_IP.Count; i++) UDP.Send(VirtualClipBoard_TARGET, GLOVAL_ACCESS_IP[i], 9000);

                history.PutToListView(BufferHistoryListView);
                // Key is one above the newest key, so the tray menu shows this entry first.
                VirtualClipBoard_History.Add(VirtualClipBoard_History.Last().Key + 1, VirtualClipBoard_TARGET);
                reload_tray();
                if (isArrowSender)
                    notifyWindow.Show("Данные скопированы в буфер обмена");
            }
        }
        #endregion

        #region Clear ClipBoard
        /// <summary>
        /// Resets the tray history to one entry holding the current clipboard text; the list view
        /// history is separate and is cleared by clearClipboardImage_MouseDown.
        /// </summary>
        private void clear_Click(Object sender, EventArgs e)
        {
            VirtualClipBoard_History = new Dictionary<int, String>();
            VirtualClipBoard_TARGET = System.Windows.Clipboard.GetText();
            VirtualClipBoard_History.Add(1, VirtualClipBoard_TARGET);
            reload_tray();
        }
        #endregion

        #region Overriding OnClosing
        /// <summary>
        /// Closing only hides and minimizes the window; the process ends only through exit_Click.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        #endregion

        #region Windows Proc
        /// <summary>
        /// Hook on the window's HwndSource, added and removed by clipboardHook_image_MouseDown; it
        /// never marks a message handled, so normal processing goes on.
        /// </summary>
        IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_CHANGECBCHAIN:
                    // When the window leaving the chain is the next viewer, the window after it
                    // becomes the next viewer; otherwise the message is passed along the chain.
                    if (wParam == nextClipboardViewer)
                    {
                        nextClipboardViewer = lParam;
                    }
                    else if (nextClipboardViewer != IntPtr.Zero)
                    {
                        SendMessage(nextClipboardViewer, msg, wParam, lParam);
                    }
                    break;
                case WM_DRAWCLIPBOARD:
                    ClipboardChanged();
                    // Passes the change on so that later viewers in the chain are told too.
                    SendMessage(nextClipboardViewer, msg, wParam, lParam);
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion

        #region resize Activate and Deactivate
        private void Grid_Initialized(object sender, EventArgs e)
        {
        }

        #region settings
        private void settings_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            settings.Source = new BitmapImage(new Uri("Resources/settings_focus.png", UriKind.Relative));
        }

        private void settings_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            settings.Source = new BitmapImage(new Uri("Resources/settings.png", UriKind.Relative));
        }
        #endregion

        #region copyToClipboard
        private void copyToClipboardImage_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            copyToClipboardImage.Source = new BitmapImage(new Uri("Resources/copy_to_clipboard_focus.png", UriKind.Relative));
        }

        private void copyToClipboardImage_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(isAutoCopyToClipboard)
                copyToClipboardImage.Source = new BitmapImage(new Uri("Resources/copy_to_clipboard.png", UriKind.Relative));
            else copyToClipboardImage.Source = new BitmapImage(new Uri("Resources/newdata.png", UriKind.Relative));
            
        }

        private void copyToClipboardImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Toggles whether RecvMessage copies received data to the system clipboard; the icon
            // shows the new state.
            if (isAutoCopyToClipboard){
                isAutoCopyToClipboard = false;
                copyToClipboardImage.Source = new BitmapImage(new Uri("Resources/newdata.png", UriKind.Relative));
            }
            else {
                isAutoCopyToClipboard = true;
                copyToClipboardImage.Source = new BitmapImage(new Uri("Resources/copy_to_clipboard.png", UriKind.Relative));            
            }
        }
        #endregion

        #region clearClipboard
        private void clearClipBoard_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            clearClipboardImage.Source = new BitmapImage(new Uri("Resources/clear_focus.png", UriKind.Relative));
        }

        private void clearClipboardImage_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            clearClipboardImage.Source = new BitmapImage(new Uri("Resources/clear2.png", UriKind.Relative));          
        }
        #endregion
        private void resize_Deactivated(object sender, EventArgs e)
        {
        }

        private void resize_Activated(object sender, EventArgs e)
        {
            Show();
        }
        #endregion

        #region clipboard image
        private void Image_MouseEnter_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseClipboard.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 137, 137, 137));
            clipboardHook_image.Source = new BitmapImage(new Uri("Resources/clipboard_focused.png", UriKind.Relative));
        }

        private void clipboardHook_image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseClipboard.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 247, 247, 247));

            if (!isClipboardHook)
                clipboardHook_image.Source = new BitmapImage(new Uri("Resources/clipboard_icon.png", UriKind.Relative));
            else clipboardHook_image.Source = new BitmapImage(new Uri("Resources/clipboard_clicked.png", UriKind.Relative));
        }

        private void clipboardHook_image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Switching on adds WinProc to the window's message hook and joins the viewer chain,
            // keeping the returned next viewer for forwarding.
            if (isClipboardHook != true)
            {
                isClipboardHook = true;
                ellipseClipboard.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 27, 129, 50));
                clipboardHook_image.Source = new BitmapImage(new Uri("Resources/clipboard_clicked.png", UriKind.Relative));

                WindowInteropHelper wih = new WindowInteropHelper(this);
                hWndSource = HwndSource.FromHwnd(wih.Handle);
                hWndSource.AddHook(WinProc);
                nextClipboardViewer = SetClipboardViewer(hWndSource.Handle);
            }
            else
            {
                isClipboardHook = false;
                ellipseClipboard.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 146, 149, 147));
                clipboardHook_image.Source = new BitmapImage(new Uri("Resources/clipboard_icon.png", UriKind.Relative));       
                // Leaves the chain before removing the hook, so chain messages that arrive before
                // that are still forwarded.
                ChangeClipboardChain(hWndSource.Handle, nextClipboardViewer);
                nextClipboardViewer = IntPtr.Zero;
                hWndSource.RemoveHook(WinProc);
            }
        }
        #endregion

        //при нажатии по кнопке показать устройства
        #region wlan_AP
        private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the device window, then swaps the icon to the clicked image and back with a
            // 100 ms sleep on the UI thread between the two swaps.
            LocalDevices ld = new LocalDevices();
            ld.Show();

            this.Dispatcher.Invoke(new Action(() =>
            {
                wlanAP_image.Source = new BitmapImage(new Uri("Resources/wlan_ap_clicked.png", UriKind.Relative));
            }));
            Thread.Sleep(100);
            this.Dispatcher.Invoke(new Action(() =>
            {
                wlanAP_image.Source = new BitmapImage(new Uri("Resources/wlan_ap.png", UriKind.Relative));
            }));
        }

        private void Image_MouseEnter_2(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseWlanAP.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 137, 137, 137));
            wlanAP_image.Source = new BitmapImage(new Uri("Resources/wlan_ap_focused.png", UriKind.Relative));
        }

        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseWlanAP.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 247, 247, 247));
        }
        #endregion

        #region CloseText
        private void close_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Hide();
        }

        private void close_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            close.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 66, 66, 66));
        }

        private void close_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            close.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 1, 0, 0));
        }
        #endregion


        #region bluetooth
        private void image_MouseEnter_3(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseBluetooth.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 137, 137, 137));
            bluetooth_image.Source = new BitmapImage(new Uri("Resources/bluetooth_focused.png", UriKind.Relative));            
        }

        private void bluetooth_image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseBluetooth.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 247, 247, 247));
            
            // The icon left after hovering shows whether the bluetooth flag is on.
            if (!isBluetooth)
                bluetooth_image.Source = new BitmapImage(new Uri("Resources/bluetooth.png", UriKind.Relative));
            else bluetooth_image.Source = new BitmapImage(new Uri("Resources/bluetooth_clicked.png", UriKind.Relative));
        }

        private void bluetooth_image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only toggles the flag and its icon; no bluetooth service is called here.
            if (!isBluetooth)
            {
                isBluetooth = true;
                System.Windows.MessageBox.Show("Внимание! Функция в разработке.");
                ellipseBluetooth.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 27, 129, 50));
                bluetooth_image.Source = new BitmapImage(new Uri("Resources/bluetooth_clicked.png", UriKind.Relative));     
            }
            else {
                isBluetooth = false;
                ellipseBluetooth.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 146, 149, 147));
                bluetooth_image.Source = new BitmapImage(new Uri("Resources/bluetooth.png", UriKind.Relative));     
            }
        }
        #endregion

        #region arrowReciever_image
        private void arrowReciever_image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseReciever.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 137, 137, 137));
            arrowReciever_image.Source = new BitmapImage(new Uri("Resources/arrow_down_focused.png", UriKind.Relative));
        }

        private void arrowReciever_image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseReciever.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 247, 247, 247));            
            // After hovering, the icon goes back to showing whether receiving is on.
            if (!isArrowReciever)
                arrowReciever_image.Source = new BitmapImage(new Uri("Resources/arrow_down.png", UriKind.Relative));
            else arrowReciever_image.Source = new BitmapImage(new Uri("Resources/arrow_down_clicked.png", UriKind.Relative));
        }

        /// <summary>
        /// Worker loop that waits for datagrams on port 9000 until the thread is aborted;
        /// clipboard, history and tray changes go through Dispatcher.Invoke because this is not the
        /// UI thread.
        /// </summary>
        private void RecvMessage()
        {
            while (true)
            {
                udpReceiverForGetBufferMessages.Receive(GLOVAL_ACCESS_IP);
                // When IsRecive is false the datagram is ignored and the loop waits again.
                if (udpReceiverForGetBufferMessages.IsRecive)
                {
                    byte[] mess = udpReceiverForGetBufferMessages.message;

                    String cmp_string = "zMEm8?@DhO27RXmwwIGXYIO8|KMbVTDWS~#H|mZ8x$gxG$kUNBJpRd#3GOT29R2l";
                    //Проверяем не файл ли это пришел
                    if (Encoding.Default.GetString(mess) == cmp_string)
                    {
                        //если файл то получаем информацию о нем                    
                        if (!MainWindow.GetFileDetails()) continue;
                        //Получаем сам файл 
                        if (!MainWindow.ReceiveFile()) continue;

                        //записываем в историю; ClipboardChanged не отправляет обратно файл с этим именем
                        VirtualClipBoard_TARGET = fileDet.FILENAME;

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            //кладем его в буфер обмена
                            System.Windows.Clipboard.SetFileDropList(new StringCollection() { GetReceivedFilePath(fileDet.FILENAME) });
                        }));
                    }
                    else
                    {
                        // Any datagram that is not the marker is decoded as clipboard text.
                        VirtualClipBoard_TARGET = Encoding.Default.GetString(udpReceiverForGetBufferMessages.message);
                    }
                    // For a file, the target holds the file name at this point, so with auto-copy
                    // on the name is placed as text and replaces the file drop list just set.
                    if (isAutoCopyToClipboard)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            System.Windows.Clipboard.SetText(VirtualClipBoard_TARGET);
                        }));
                    }
                    // The shared history and list view are updated on the UI thread.
                    BufferHistoryListView.Dispatcher.Invoke(new Action(() =>
                    {
                        history.Add(VirtualClipBoard_TARGET);
                        history.PutToListView(BufferHistoryListView);                        
                    }));
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Done on the UI thread because the dictionary and tray menu are also
                        // changed by UI handlers such as ClipboardChanged and clear_Click.
                        VirtualClipBoard_History.Add(VirtualClipBoard_History.Last().Key + 1, VirtualClipBoard_TARGET);
                        reload_tray();
                        notifyWindow.Show("Получены новые данные.");
                    }));
                }
            }
        }

        /// <summary>
        /// Answers each datagram on port 9001 whose text is "secret" by sending this machine's host
        /// name to the sender's address on port 9002. Any exception, including the socket being
        /// closed by the receiver toggle, ends the loop and the thread with no message.
        /// </summary>
        private void IdentityReceive()
        {
            try
            {
                string myhost = System.Net.Dns.GetHostName();
                while (true)
                {
                    udpReceiverForGetRequest.Receive();
                    // The sender address is read before IsRecive is checked and is used only when
                    // a message was received.
                    System.Net.IPAddress recievedIP = udpReceiverForGetRequest.ipSender.Address;

                    if (udpReceiverForGetRequest.IsRecive)
                    {
                        String recievedMess = Encoding.Default.GetString(udpReceiverForGetRequest.message);
                        if (recievedMess == "secret")
                        {
                            UDP.Send(myhost, recievedIP, 9002);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Switching on starts new RecvMessage and IdentityReceive threads each time. Switching off
        /// aborts them and then closes and reopens the 9000 and 9001 sockets, so the next start has
        /// fresh receivers.
        /// </summary>
        private void arrowReciever_image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!isArrowReciever)
            {
                threadReceiver = new Thread(RecvMessage);
                threadReceiver.Start();
                threadIdentityReceiver = new Thread(IdentityReceive);
                threadIdentityReceiver.Start();
                isArrowReciever = true;
                ellipseReciever.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 27, 129, 50));
                arrowReciever_image.Source = new BitmapImage(new Uri("Resources/arrow_down_clicked.png", UriKind.Relative));
            }
            else
            {
                if (threadReceiver != null)
                    threadReceiver.Abort();
                if (threadIdentityReceiver != null)
                    threadIdentityReceiver.Abort();
                // A thread blocked in Receive takes the abort only when the call returns: closing its socket ends the call.
                udpReceiverForGetBufferMessages.Close();
                udpReceiverForGetBufferMessages = new UDP(true, 9000);
                udpReceiverForGetRequest.Close();
                udpReceiverForGetRequest = new UDP(true, 9001);
                isArrowReciever = false;
                ellipseReciever.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 146, 149, 147));
                arrowReciever_image.Source = new BitmapImage(new Uri("Resources/arrow_down.png", UriKind.Relative));
            }
        }
        #endregion

        #region arrowSender_image
        /// <summary>
        /// Toggles the flag that ClipboardChanged reads before sending text or files to the peers.
        /// </summary>
        private void arrowSender_image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {            
            if (!isArrowSender)
            {
                isArrowSender = true;
                ellipseSender.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 27, 129, 50));
                arrowSender_image.Source = new BitmapImage(new Uri("Resources/arrow_up_clicked.png", UriKind.Relative));
            }
            else
                {
                    isArrowSender = false;
                    ellipseSender.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 146, 149, 147));
                    arrowSender_image.Source = new BitmapImage(new Uri("Resources/arrow_up.png", UriKind.Relative));
                }                                                   
        }

        private void arrowSender_image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseSender.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 137, 137, 137));
            arrowSender_image.Source = new BitmapImage(new Uri("Resources/arrow_up_focused.png", UriKind.Relative));
        }

        private void arrowSender_image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ellipseSender.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 247, 247, 247));            
            // The icon left after hovering shows whether sending is on.
            if(!isArrowSender)
                arrowSender_image.Source = new BitmapImage(new Uri("Resources/arrow_up.png", UriKind.Relative));
            else arrowSender_image.Source = new BitmapImage(new Uri("Resources/arrow_up_clicked.png", UriKind.Relative));
        }
        #endregion

        /// <summary>
        /// Clears the list view and ClipboardHistory only; the tray history in
        /// VirtualClipBoard_History stays as it is.
        /// </summary>
        private void clearClipboardImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BufferHistoryListView.Items.Clear();
            history.Clear();
        }

        /// <summary>
        /// Copies the selected entry's ToString text; a double click with nothing selected does
        /// nothing.
        /// </summary>
        private void BufferHistoryListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (BufferHistoryListView.SelectedItem != null)
                System.Windows.Clipboard.SetText(BufferHistoryListView.SelectedItem.ToString());
        }

        private void BufferHistoryListView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Only Control has to be held, so Ctrl+Shift+C also copies the selected entry.
            if (e.Key == System.Windows.Input.Key.C && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
                if (BufferHistoryListView.SelectedItem != null)
                System.Windows.Clipboard.SetText(BufferHistoryListView.SelectedItem.ToString());
        }

        private void settings_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Each click opens a new settings window, so several can be open at once.
            SettingsWindow settings = new SettingsWindow();
            settings.Show();
        }
    }
}
