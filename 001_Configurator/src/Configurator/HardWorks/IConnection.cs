using System.Collections.Generic;

namespace Configurator.HardWorks
{
  public enum EStatus
  {
    CONTROLLER_TIMEOUT,
    READ_SUCCESFUL,
    WRITE_SUCCESFUL,
    SMALL_PACKET,
    NO_PILOT,
    UNKNOWN_COMMAND,
    BAD_PACKET,
    BAD_DATA,
    WRONG_CONFIG_CRC,
    ERROR_CONFIG,
    UNKNOWN_ERROR,
    TOO_BIG_CONGIF,
    BAD_ARCHIVE,
    UNKNOWN_ARCHIVE,
    NO_ARCHIVE,

    ILLEGAL_FUNCTION,
    ILLEGAL_DATA_ADDRESS,
    ILLEGAL_DATA_VALUE,
    SLAVE_DEVICE_FAILURE,
    ACKNOWLEDGE,
    SLAVE_DEVICE_BUSY,
    NEGATIVE_ACKNOWLEDGE,
    MEMORY_PARITY_ERROR,
  }

  public delegate bool isCompletePacketDelegate(List<byte> message);

  #region public interface IConnection
  public interface IConnection
  {
    /// <summary>
    /// для того чтобы знать чей ответ пришел
    /// </summary>
    int ID
    {
      get;
      set;
    }

    /// <summary>
    /// Удалять ли после исчерпания всех посылок?
    /// </summary>
    bool NeedDestroy
    {
      get;
      set;
    }

    /// <summary>
    /// Событие ответа КПС
    /// </summary>
    event ConnectionEventHandler connectionEvent;

    /// <summary>
    /// Обработка пакета. Завершен или нет
    /// </summary>
    isCompletePacketDelegate IsCompletePacket { set; }

    /// <summary>
    /// Окончена ли передача пакета
    /// </summary>
    bool isSendFinished { get; }

    /// <summary>
    /// Запустить соединение, т.е. отправить первый пакет
    /// </summary>
    void Send();

    /// <summary>
    /// Занято? чтобы при удалении курсора (в одиночном режиме) ставилась эта переменная
    /// </summary>
    bool IsBusy
    {
      get;
      set;
    }

    /// <summary>
    /// Добавить посылку в список
    /// </summary>
    /// <param name="packet">Новая посылка</param>
    void AddPacketForSend(List<byte[]> packet);

    /// <summary>
    /// Инициализация перед посылкой 
    /// </summary>
    /// <param name="packet">очередная порция байт, которую надо отправить в контроллер</param>
    /// <param name="timeout">Таймаут ответа</param>
    void InitializeForSend(List<byte[]> packet, int timeout);

    /// <summary>
    /// Закончили передачу всех пакетов. Освобождаем ресурсы
    /// </summary>
    bool Finalize();
  }
  #endregion

  public interface ISetting
  {
    /// <summary>
    /// Упаковывает настройки в пакет 
    /// </summary>                
    /// <param name="action"> какое действие выполняется - чтение или запись конфига</param>
    /// <returns>словарь параметров</returns>
    Dictionary<string, string> toDictionary(EAction action);
  }

}
