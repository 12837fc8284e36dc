using System;

namespace Core.LJElements
{
    [Serializable]
    public class UserInfo
    {
        string _userName="";
        public string UserName { get { return _userName; } set { _userName=value; } }

        string _userpicLink="";
        public string UserpicLink { get { return _userpicLink; } set { _userpicLink=value; } }

        public string JournalLink { get { return string.Format("http://{0}.livejournal.com/",_userName); } }
        public string ProfileLink { get { return JournalLink+"profile"; } }
        public string CalendarLink { get { return JournalLink+"calendar"; } }
        public string FriendsLink { get { return JournalLink+"friends"; } }
        public string UserPicsLink { get { return "http://www.livejournal.com/allpics.bml?user="+_userName; } }
        public string MemoriesLink { get { return "http://www.livejournal.com/tools/memories.bml?user="+_userName; } }
    }
}
