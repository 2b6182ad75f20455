namespace CP
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// Класс содержит свойства и методы для хранения и обработки настроек программы
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Установка настроек программы по-умолчанию при первом запуске.
        /// </summary>
        private Settings()
        {
            // Defaults apply only until Update() reads Settings.xml; every flag starts on so a
            // first run has all features enabled.
            this.NotifyMessage = true;
            this.AutoLoadToClipBoard = true;
            this.AutoRunProgram = true;
            this.AutoSending = true;
            this.AutoReceiving = true;
            this.AutoCaptureClipboard = true;
            this.AutoSearchingDevices = true;
            this.SavingClipboardHistoryToFile = true;
            // Fifteen entries of clipboard history; the count is stored as uint, so it can never
            // be negative.
            this.SizeClipboardHistory = 15;
            this.NotifyShowingTime = 15;

            // An empty string means no folder has been chosen yet; it is still written to the XML
            // as an empty attribute, so saving does not fail on it.
            this.PathFolderForReceivedFiles = "";
            this.UserName = "UserName";
            this.Localization = "";

            // Starts as an empty list rather than null, so SetSettings can enumerate it before any
            // device is saved.
            list = new List<DeviceSetting>();
        }

        /// <summary>
        /// Автоматически инстанциированная переменная для хранения экземпляра класса
        /// </summary>
        private static Settings _instance = new Settings();

        /// <summary>
        /// Свойство получения экземпляра класса
        /// </summary>
        public static Settings Instance
        {
            get
            {
                // _instance is already built by the static initializer, so this branch runs only
                // if something sets it back to null.
                if (_instance == null)
                {
                    // Locking on the type object means any other code that locks typeof(Settings)
                    // contends for the same lock.
                    lock (typeof(Settings))
                        if (_instance == null)
                        {
                            _instance = new Settings();
                        }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Использовать всплывающие оповещения
        /// </summary>
        public bool NotifyMessage { get; set; }

        /// <summary>
        /// Автоматически копировать полученные файлы в буфер обмена
        /// </summary>
        public bool AutoLoadToClipBoard { get; set; }

        /// <summary>
        /// Автоматически запускать программу
        /// </summary>
        public bool AutoRunProgram { get; set; }

        /// <summary>
        /// Автоматическая передача сохранённых файлов в случае обнаружения/появления сопряжённого устройства
        /// </summary>
        public bool AutoSending { get; set; }

        /// <summary>
        /// Автоматический приём файлов от сопряжённых устройств
        /// </summary>
        public bool AutoReceiving { get; set; }

        /// <summary>
        /// Фиксировать действия пользователя с буфером обмена
        /// </summary>
        public bool AutoCaptureClipboard { get; set; }

        /// <summary>
        /// Автоматический поиск ранее сопряжённых устройств
        /// </summary>
        public bool AutoSearchingDevices { get; set; }

        /// <summary>
        /// Сохранять историю буфера обмена в файл
        /// </summary>
        public bool SavingClipboardHistoryToFile { get; set; }

        /// <summary>
        /// Размер истории буфера обмена
        /// </summary>
        public uint SizeClipboardHistory { get; set; }

        /// <summary>
        /// Папка для сохранения принятых файлов
        /// </summary>
        public string PathFolderForReceivedFiles { get; set; }

        /// <summary>
        /// Имя/псевдоним пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Язык программы
        /// </summary>
        public string Localization { get; set; }

        /// <summary>
        /// Время показа оповещения
        /// </summary>
        public ushort NotifyShowingTime { get; set; }

        /// <summary>
        /// Backing field for SavedDevices; assigning it directly bypasses the automatic save in the
        /// setter.
        /// </summary>
        private List<DeviceSetting> list;
        /// <summary>
        /// Свойства со списком настроек сохранённых сопряжённых устройств. В set-методе вызываем метод сохранения настроек — проще, чем при каждом обновлении элементов списка
        /// вызывать метод сохранения.
        /// </summary>
        public List<DeviceSetting> SavedDevices
        {
            get
            {
                return list;
            }
            set
            {
                // The save runs only when the whole list is replaced; adding or removing items on
                // the existing list writes nothing to disk.
                list = value;
                SetSettings(); //" Сохранение настроек
            }
        }

        /// <summary>
        /// Установка настроек в файл Settings.xml
        /// </summary>
        public static void SetSettings()
        {
            //" Создание нового документа.
            System.Xml.Linq.XDocument xDoc = new System.Xml.Linq.XDocument();
            // The root element must be added before xDoc.Root is used below; Root stays null until
            // then.
            System.Xml.Linq.XNode settings = new System.Xml.Linq.XElement("Settings");
            //" Раздел настроек.
            xDoc.Add(settings);
            System.Xml.Linq.XNode commonSettigns = new System.Xml.Linq.XElement("CommonSettings",
                new System.Xml.Linq.XElement("cs",
                    "NotifyMessage",            //" element value.
                    new System.Xml.Linq.XAttribute("On", Instance.NotifyMessage.ToString())),   //" attribute and value.

                new System.Xml.Linq.XElement("cs",
                    "AutoLoadToClipBoard",
                    new System.Xml.Linq.XAttribute("On", Instance.AutoLoadToClipBoard.ToString())),

                new System.Xml.Linq.XElement("cs",
                    "AutoRunProgram",
                    new System.Xml.Linq.XAttribute("On", Instance.AutoRunProgram.ToString())),

                new System.Xml.Linq.XElement("cs",
                    "AutoSending",
                    new System.Xml.Linq.XAttribute("On", Instance.AutoSending.ToString())),

                new System.Xml.Linq.XElement("cs",
                    "AutoReceiving",
                    new System.Xml.Linq.XAttribute("On", Instance.AutoReceiving.ToString())),

                new System.Xml.Linq.XElement("cs",
                    "AutoCaptureClipboard",
                    new System.Xml.Linq.XAttribute("On", Instance.AutoCaptureClipboard.ToString())),

                new System.Xml.Linq.XElement("cs",
                    "AutoSearchingDevices",
                    new System.Xml.Linq.XAttribute("On", Instance.AutoSearchingDevices.ToString())),

                new System.Xml.Linq.XElement("cs",
                    "SavingClipboardHistoryToFile",
                    new System.Xml.Linq.XAttribute("On", Instance.SavingClipboardHistoryToFile.ToString())),

                new System.Xml.Linq.XElement("cs",
                    "PathFolderForReceivedFiles",
                    new System.Xml.Linq.XAttribute("String", Instance.PathFolderForReceivedFiles),
                    new System.Xml.Linq.XAttribute("Path", true)),

                new System.Xml.Linq.XElement("cs",
                    "UserName",
                    new System.Xml.Linq.XAttribute("String", Instance.UserName),
                    new System.Xml.Linq.XAttribute("Path", false)),

                new System.Xml.Linq.XElement("cs",
                    "Localization",
                    new System.Xml.Linq.XAttribute("String", Instance.Localization),
                    new System.Xml.Linq.XAttribute("Path", false)),

                new System.Xml.Linq.XElement("cs",
                    "SizeClipboardHistory",
                    new System.Xml.Linq.XAttribute("Int", Instance.SizeClipboardHistory)),

                new System.Xml.Linq.XElement("cs",
                     "NotifyShowingTime",
                     new System.Xml.Linq.XAttribute("Int", Instance.NotifyShowingTime))
            );

            //" Добавление настроек в раздел.
            xDoc.Root.Add(commonSettigns);
            //" Раздел со списком настроек сопряжённых устройств.
            System.Xml.Linq.XNode devices = new System.Xml.Linq.XElement("list");

            //" Добавление настроек сопряжённых устройств в раздел.
            xDoc.Root.Add(devices);

            //" Элемент для добавления записей сопряжённых устройств.
            System.Xml.Linq.XNode nodeList = xDoc.Root.FirstNode.NextNode;

            // This reads the singleton's list, not the object whose setter triggered the save, so
            // the two must be the same instance.
            foreach (DeviceSetting d in Settings.Instance.SavedDevices)
            {
                // Each device is stored as child elements; a null DeviceName produces an empty
                // element.
                System.Xml.Linq.XNode device =
                    new System.Xml.Linq.XElement("device",
                        new System.Xml.Linq.XElement("Sending", d.Sending.ToString()),
                        new System.Xml.Linq.XElement("Receiving", d.Receiving.ToString()),
                        new System.Xml.Linq.XElement("DeviceName", d.DeviceName));
                (nodeList as System.Xml.Linq.XElement).Add(device);
            }

            //" Сохраняем файл.
            xDoc.Save("Settings.xml");
        }

        /// <summary>
        /// Метод обновления настроек из файла Settings.xml.
        /// </summary>
        public void Update()
        {
            //" Создаём документ в оперативной памяти.
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            //" Загружаем документ из файла.
            xDoc.Load("Settings.xml");
            //" Получаем весь раздел со списком общих настроек.
            System.Xml.XmlNodeList nodes = xDoc.SelectNodes("//CommonSettings/cs");

            //" Перебираем все настройки. Т.к. "NotifyMessage" у нас 0-элемент, получается [0].
            Instance.NotifyMessage = Convert.ToBoolean(nodes[0].Attributes["On"].Value);
            // Settings are read by position, so the order of "cs" elements written in SetSettings
            // must stay exactly the same. Example: inserting a new flag before AutoSending would
            // shift AutoSending to nodes[4] and make it read AutoReceiving.
            Instance.AutoLoadToClipBoard = Convert.ToBoolean(nodes[1].Attributes["On"].Value);
            Instance.AutoRunProgram = Convert.ToBoolean(nodes[2].Attributes["On"].Value);
            Instance.AutoSending = Convert.ToBoolean(nodes[3].Attributes["On"].Value);
            Instance.AutoReceiving = Convert.ToBoolean(nodes[4].Attributes["On"].Value);
            Instance.AutoCaptureClipboard = Convert.ToBoolean(nodes[5].Attributes["On"].Value);
            Instance.AutoSearchingDevices = Convert.ToBoolean(nodes[6].Attributes["On"].Value);
            Instance.SavingClipboardHistoryToFile = Convert.ToBoolean(nodes[7].Attributes["On"].Value);
            // String values are read from the "String" attribute, while index 8 is the only entry
            // written with Path set to true.
            Instance.PathFolderForReceivedFiles = nodes[8].Attributes["String"].Value;
            Instance.UserName = nodes[9].Attributes["String"].Value;
            Instance.Localization = nodes[10].Attributes["String"].Value;
            // An out-of-range or negative "Int" value makes Convert throw, leaving the earlier
            // fields already overwritten.
            Instance.SizeClipboardHistory = Convert.ToUInt32(nodes[11].Attributes["Int"].Value);
            Instance.NotifyShowingTime = Convert.ToUInt16(nodes[12].Attributes["Int"].Value);            

            //" Сопряжённые устройства: список заполняется без set-метода, чтобы не сохранять файл заново.
            Instance.list.Clear();
            foreach (System.Xml.XmlNode xn in xDoc.SelectNodes("//list/device"))
            {
                Instance.list.Add(new DeviceSetting
                {
                    Sending = Convert.ToBoolean(xn["Sending"].InnerText),
                    Receiving = Convert.ToBoolean(xn["Receiving"].InnerText),
                    DeviceName = xn["DeviceName"].InnerText
                });
            }
        }
    }
}
