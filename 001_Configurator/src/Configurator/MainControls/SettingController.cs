namespace Configurator.MainControls
{
    /// <summary>
    /// Параметры связи с контроллером: адрес, порт, скорость, таймаут
    /// </summary>
    public class SettingController
    {
        private readonly string _address;
        private readonly string _portName;
        private readonly string _baudRate;
        private readonly string _timeout;

        public SettingController(string address, string portName, string baudRate, string timeout)
        {
            _address = address;
            _portName = portName;
            _baudRate = baudRate;
            _timeout = timeout;
        }

        /// <summary>
        /// Все поля заполнены: адрес, скорость и таймаут - числа, порт указан
        /// </summary>
        public bool IsFullField()
        {
            uint value;
            return uint.TryParse(_address, out value) && uint.TryParse(_baudRate, out value) && uint.TryParse(_timeout, out value)
                && !string.IsNullOrWhiteSpace(_portName);
        }
    }
}
