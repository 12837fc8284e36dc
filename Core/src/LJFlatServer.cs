namespace Core
{
    /// <summary>
    /// Flat-интерфейс LiveJournal: запросы вида key=value&amp;..., ответ - строки ключ, значение
    /// </summary>
    public class LJFlatServer : LJServer
    {
        public override string ServerUri
        {
            get
            {
                return "http://www.livejournal.com/interface/flat";
            }
        }

        public override string ContentType
        {
            get
            {
                return "application/x-www-form-urlencoded";
            }
        }

        public override string GetChallenge()
        {
            string[] lines=SendRequest("mode=getchallenge").Split('\n');
            for(int i=0;i<lines.Length-1;i++)
                if(lines[i].Trim()=="challenge")
                    return lines[i+1].Trim();
            throw new System.FormatException();
        }
    }
}
