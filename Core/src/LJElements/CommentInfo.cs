/*
 * Serializable holder for a comment's date, link and author details, whose ToString summarizes
 * only the author fields.
 */
using System;
using System.Text;

namespace Core.LJElements
{
  [Serializable]
  public class CommentInfo
  {
    private string _link;
    /// <summary>
    /// Date starts as an empty string, while Link starts as null.
    /// </summary>
    private string _date = "";
    /// <summary>
    /// Дата комментария
    /// </summary>
    public string Date
    {
      get
      {
        return _date;
      }
      set
      {
        _date = value;
      }
    }

    /// <summary>
    /// Ссылка на комментарий
    /// </summary>
    public string Link
    {
      get
      {
        return _link;
      }
      set
      {
        _link = value;
      }
    }

    /// <summary>
    /// The UserInfo is created up front, so ToString can read its fields on a freshly built
    /// instance.
    /// </summary>
    private UserInfo _userInfo = new UserInfo();
    /// <summary>
    /// Информация о пользователе
    /// </summary>
    public UserInfo UserInformation
    {
      get
      {
        return _userInfo;
      }
      set
      {
        _userInfo = value;
      }
    }

    public override string ToString()
    {
      // Date and Link are left out, and the four author lines are joined with CRLF.
      return
        new StringBuilder().AppendFormat("Username: {0}\r\nUserpic link: {1}\r\nInfo link: {2}\r\nJournal link: {3}", _userInfo.UserName, _userInfo.UserpicLink, _userInfo.ProfileLink, _userInfo.JournalLink).ToString();
    }
  }
}
