/*
 * Converts keywords to and from comma-separated text and gathers the distinct keywords used across
 * a document's posts.
 */
using System;
using System.Collections.Generic;
using Core.LJElements;

namespace Core
{
    public static class KeywordsManager
    {
        public static List<string> FromString(string str)
        {
            List<string> res=new List<string>();
            // Every comma yields an entry, so "Foo, ,Bar" gives "foo", "" and "bar", and an empty
            // string gives one empty keyword.
            string[] spl=str.Split(",".ToCharArray());
            for(int i=0;i<spl.Length;i++)
                res.Add(spl[i].Trim().ToLower());
            return res;
        }

        public static string ToString(List<string> keywords)
        {
            string res="";
            for(int i=0;i<keywords.Count;i++)
            {
                // No separator goes before the first item, and an empty list returns an empty
                // string.
                if(i!=0)
                    res+=", ";
                res+=keywords[i];
            }
            return res;
        }

        public static List<string> GetAllKeywords(Document doc)
        {
            List<string> kw=new List<string>();
            if(doc!=null)
            {
                for(int i=0;i<doc.Count;i++)
                    if(doc[i].Keywords!=null)
                    {
                        // Duplicates are skipped by exact, case-sensitive match before sorting; a
                        // null document yields an empty list.
                        for(int k=0;k<doc[i].Keywords.Count;k++)
                            if(kw.IndexOf(doc[i].Keywords[k])==-1)
                                kw.Add(doc[i].Keywords[k]);
                    }
                kw.Sort();
            }
            return kw;
        }
    }
}
