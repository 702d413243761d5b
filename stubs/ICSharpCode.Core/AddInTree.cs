// Stand-in for the IDE's add-in tree (ICSharpCode.Core), which is not available here: the host
// registers items under a path and BuildItems hands them back in registration order.
using System.Collections.Generic;

namespace ICSharpCode.Core
{
    public static class AddInTree
    {
        static readonly Dictionary<string, List<object>> items = new Dictionary<string, List<object>>();

        public static void Register(string path, object item)
        {
            List<object> list;
            if (!items.TryGetValue(path, out list))
                items[path] = list = new List<object>();
            list.Add(item);
        }

        public static List<T> BuildItems<T>(string path, object caller)
        {
            List<T> result = new List<T>();
            List<object> list;
            if (items.TryGetValue(path, out list))
                foreach (object item in list)
                    result.Add((T)item);
            return result;
        }
    }
}
