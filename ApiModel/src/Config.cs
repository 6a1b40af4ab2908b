namespace ApiModel
{
    public class Config
    {
        public string project;
        public string logo;             //Лого для заголовка
        public string web;              //список настроек зависимых от сервера
        public string update_period;    //Период обновления плейлиста в часах.
        public string reserv_timeout;   //Таймаут на интернет-соединение с сервером(несколько раз в день).
        public string logs_count;       //Количество сообщений в мастер-клиенте
        public string user_agent;       //Название плеера. с которого зашли.
        public string providerName;     
        public string partnerName;
        public string userEmail;
        public string deviceName;       //У мастер клиентов ручная настройка
        public string deviceAddress;
        public string deviceSubscriptionType;
        public string autoStartApp;     //Автозапуск плеера
        public string NotSleep;         //Не спать
        public string timeoutRead;
        public string timeoutConnect;
        public string debug_log;        //отладочные сообщения
        public string dev_id;
        public string need_admin_login;
        public string version;          //версия плеера

        public static Config Default()
        {
            return new Config()
            {
                
                project = "RUSV'EX",           //Имя проекта для заголовка
                logo = "",                     //Лого для заголовка
                web = "http://cyderex.example",     //список настроек зависимых от сервера
                update_period = "1",           //Период обновления плейлиста в часах.
                reserv_timeout = "3",          //Таймаут на интернет-соединение с сервером(несколько раз в день).
                logs_count = "50",             //Количество сообщений в мастер-клиенте
                user_agent = "Cyderex Android Unconfigured",          //Название плеера. с которого зашли.
                autoStartApp = "0",            //Автозапуск плеера
                NotSleep = "0",                //Не спать
                timeoutRead = "3000",
                timeoutConnect = "3000",
                debug_log = "0",               //отладочные сообщения
                dev_id = "",
                need_admin_login = "0",
                deviceAddress = "",
                deviceName = "Cyderex",  
                deviceSubscriptionType = "",
                userEmail = "",
                partnerName = "",
                providerName = ""
            };
        }
    }
}
