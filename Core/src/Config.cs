using System;
using System.IO;
using System.Xml.Serialization;

namespace Core
{
    /// <summary>
    /// Настройки программы, хранятся в config.xml рядом с программой
    /// </summary>
    public class Config
    {
        static Config _instance;

        public static string FileName
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"config.xml");
            }
        }

        // Настройки по умолчанию, если файла нет
        public static Config Instance
        {
            get
            {
                if(_instance==null)
                {
                    if(File.Exists(FileName))
                        using(Stream stream=File.OpenRead(FileName))
                            _instance=(Config)new XmlSerializer(typeof(Config)).Deserialize(stream);
                    else
                        _instance=new Config();
                }
                return _instance;
            }
        }

        public void Save()
        {
            using(Stream stream=File.Create(FileName))
                new XmlSerializer(typeof(Config)).Serialize(stream,this);
        }

        public bool UseProxy;
        public string ProxyAddress="";
        public int ProxyPort=8080;
        public PostType ShowPostType=PostType.All;
        // Показывать только новые комментарии и их родителей
        public bool NewOnlyComments;
        public string Login="";
        public string Password="";
    }
}
