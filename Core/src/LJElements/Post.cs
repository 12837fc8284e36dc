using System;
using System.Collections.Generic;

namespace Core.LJElements
{
    [Serializable]
    public class Post : MessageBase
    {
        UserInfo _community=new UserInfo();
        public UserInfo Community { get { return _community; } set { _community=value; } }

        List<string> _keywords=new List<string>();
        public List<string> Keywords { get { return _keywords; } set { _keywords=value; } }

        // Пост больше не обновляется
        bool _disabled;
        public bool Disabled { get { return _disabled; } set { _disabled=value; } }

        DateTime _lastUpdate;
        public DateTime LastUpdate { get { return _lastUpdate; } set { _lastUpdate=value; } }
    }
}
