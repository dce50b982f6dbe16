namespace JalvaRel.Configuration
{
    /// <summary>
    /// Результат, возвращаемый из плагина конфигурирования
    /// </summary>
    public class ConfigurationResult
    {
        /// <summary>
        /// Integer returned by the native dialog; stays 0 when no dialog was shown.
        /// </summary>
        public int DialogResult { get; set; }
    }
}
