/*
 * LINQ helpers for filtering the server's tool listing. DistinctBy keeps the first element of each
 * key, in source order. WhereToolIsTsep keeps only .tsep paths whose folder is the shared tools
 * folder or the given environment folder.
 */
namespace ZendaTix.OnlineClient
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  public static class Extensions
  {
    public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
    {
      var seenKeys = new HashSet<TKey>();
      foreach (var element in source)
        if (seenKeys.Add(keySelector(element)))
          yield return element;
    }


    public static IEnumerable<string> WhereToolIsTsep(this IEnumerable<string> tools, string environmentPath)
    {
      return tools.Where(tool =>
      {
        if (Path.GetExtension(tool).ToLower() == ".tsep")
        {
          // Only the direct parent folder counts: "tools/a.tsep" gives "tools" and is kept, while
          // "tools/sub/a.tsep" is dropped.
          var rootPath = Path.GetDirectoryName(tool).ToLower();
          if (rootPath == "tools" || rootPath == environmentPath)
            return true;
        }
        return false;
      });
    }
  }
}
