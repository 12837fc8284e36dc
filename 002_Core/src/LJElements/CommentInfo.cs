using System;
using System.Xml.Serialization;
using System.Text;

namespace Core.LJElements
{
	[Serializable]
	public class CommentInfo
	{
		string _date = "";
		public string Date { get { return _date; } set { _date = value; } }
		string _link;
		public string Link { get { return _link; } set { _link = value; } }

		UserInfo _userInfo = new UserInfo();
		public UserInfo UserInformation { get { return _userInfo; } set { _userInfo = value; } }

		public override string ToString()
		{
			return new StringBuilder().AppendFormat("Username: {0}\r\nUserpic link: {1}\r\nInfo link: {2}\r\nJournal link: {3}", 
				_userInfo.UserName, 
				_userInfo.UserpicLink, 
				_userInfo.ProfileLink, 
				_userInfo.JournalLink).ToString();
		}

	}
}
