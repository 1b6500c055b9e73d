using System; using System.IO; using System.Linq; using UnityEngine;
public static class P { public static void Main(string[] a) {
  int bad = 0;
  Application.logMessageReceived += (m, s, t) => { Console.WriteLine("LOG " + t + ": " + m); bad++; };
  foreach (var f in Directory.GetFiles(a[0]).OrderBy(x => x)) {
    var b = AssetBundle.LoadFromFileAsync(f).assetBundle;
    var nums = b.LoadAllAssets<CardNumberData>(); var txts = b.LoadAllAssets<CardTextData>();
    string extra = "";
    foreach (var n in nums) if (n.RightNextCard != null || n.LeftNextCard != null) extra += $" {n.name}->{n.RightNextCard?.name}/{n.LeftNextCard?.name}";
    Console.WriteLine($"{Path.GetFileName(f)}: {nums.Length} num, {txts.Length} text{extra}");
    b.Unload(true);
  }
  Console.WriteLine("errors logged: " + bad);
}}
