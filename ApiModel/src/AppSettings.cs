using System;

namespace ApiModel
{
    /* Класс начальных настроек приложения, которые загружаются из БД или из файлов */
    public abstract class AppSettings
    {
        /* Время работы в минутах доступное пользователю в сутки */
        public int WorkTimeAvailable { get; set; }
        /* Сколько минут потрачено на прослушку */
        public int WorkTime { get; set; }

        public string Guid { get; set; }
        public int? SoundDeviceId { get; set; }
        public string LastChannelId { get; set; }

        /* Громкость в интервале 0-100 */
        public int Volume { get; set; }
        public int BassLevel { get; set; }

        /* Последняя версия запускаемая на телефоне, для отправки события по смене версии программы */
        public string LastRunVersion { get; set; }

        public bool WorkBlocked => (WorkTime > WorkTimeAvailable) || (WorkTimeAvailable == 0);

        public abstract void Save();
        public abstract void Load();
    }
}
