/*
 * Data shapes for a keyword payload: an observable list of hot words, each holding a name, and an
 * observable list of keywords, each holding one string.
 */
using System.Collections.ObjectModel;

namespace TalmeTra.Model
{
    public class KeyWords
    {
        public ObservableCollection<HotWord> hotList { get; set; }
        public ObservableCollection<KeyWord> keywordList { get; set; }
    }

    public class HotWord
    {
        public string name { get; set; }
    }

    public class KeyWord
    {
        public string keyword { get; set; }
    }
}
