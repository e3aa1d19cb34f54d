using System.IO;
using System.Xml.Serialization;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Keeps a configuration as XML in a file of the given folder.
    /// </summary>
    public class BaseConfigurationService<T> where T : new()
    {
        private readonly string _path;
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));
        private T _current;

        public BaseConfigurationService(string folder)
        {
            _path = Path.Combine(folder, typeof(T).Name + ".xml");
            Load();
        }

        /// <summary>
        /// The current configuration.
        /// </summary>
        public T Get() => _current;

        /// <summary>
        /// Reads the configuration from its file; without a file, the defaults.
        /// </summary>
        public T Load()
        {
            if (!File.Exists(_path))
            {
                return _current = new T();
            }

            using (var stream = File.OpenRead(_path))
            {
                return _current = (T)_serializer.Deserialize(stream);
            }
        }

        public void Save(T config)
        {
            using (var stream = File.Create(_path))
            {
                _serializer.Serialize(stream, config);
            }

            _current = config;
        }
    }
}
