// Stand-in for the VALRELIO runtime's IoC services: the dictionary service reads Biz/config/dictionaries.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Ioc
{
    public interface IDictionaryDataItem
    {
        string ItemKey { get; }

        string ItemValue { get; }

        IReadOnlyList<IDictionaryDataItem> ChildDataItems { get; }
    }

    public interface IDictionary
    {
        IEnumerable<IDictionaryDataItem> RootDataItems { get; }
    }

    public interface IDictionaryService
    {
        /// <summary>
        /// 按字典标识取字典，没有时为null
        /// </summary>
        IDictionary GetDictionary(string dictionaryId);
    }

    public class IocServiceManager
    {
        public static readonly IocServiceManager Provider = new IocServiceManager();

        private readonly object _dictionaryService = new DictionaryService();

        public T GetService<T>()
        {
            return (T)_dictionaryService;
        }
    }

    /// <summary>
    /// 数据文件的格式: { "字典标识": [ { "ItemKey": "..", "ItemValue": "..", "Children": [ ... ] } ] }
    /// </summary>
    internal class DictionaryService : IDictionaryService
    {
        public const string FileName = "dictionaries.json";

        public IDictionary GetDictionary(string dictionaryId)
        {
            string path = Path.Combine(VALRELIOConfigurationManager.BizConfigDirectory, FileName);
            var all = JsonConvert.DeserializeObject<Dictionary<string, List<DataItem>>>(File.ReadAllText(path));
            List<DataItem> items;
            return all.TryGetValue(dictionaryId, out items) ? new Dictionary { Items = items } : null;
        }

        private class Dictionary : IDictionary
        {
            public List<DataItem> Items { get; set; }

            public IEnumerable<IDictionaryDataItem> RootDataItems
            {
                get { return Items; }
            }
        }

        private class DataItem : IDictionaryDataItem
        {
            public string ItemKey { get; set; }

            public string ItemValue { get; set; }

            public List<DataItem> Children { get; set; } = new List<DataItem>();

            IReadOnlyList<IDictionaryDataItem> IDictionaryDataItem.ChildDataItems
            {
                get { return Children; }
            }
        }
    }
}
