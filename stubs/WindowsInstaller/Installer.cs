// Stand-in for the Windows Installer COM object (ProgId "WindowsInstaller.Installer"), which this
// machine has not. It answers RelatedProducts from the products file that stubs/msiexec keeps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WindowsInstaller.Stub
{
  [ProgId("WindowsInstaller.Installer")]
  public class InstallerStub : Installer
  {
    public StringList this[string UpgradeCode]
    {
      get
      {
        string productsFile = Environment.GetEnvironmentVariable("MSI_PRODUCTS") ?? Path.Combine(Path.GetTempPath(), "msi_products");
        var lines = File.Exists(productsFile) ? File.ReadAllLines(productsFile) : new string[0];
        return new StringListStub(lines.Select(l => l.Split(' ')).Where(f => f.Length == 2 && f[0] == UpgradeCode).Select(f => f[1]).ToList());
      }
    }
  }

  public class StringListStub : StringList
  {
    private readonly List<string> items;

    public StringListStub(List<string> items)
    {
      this.items = items;
    }

    public string this[int Index] => items[Index];

    public int Count => items.Count;

    public IEnumerator GetEnumerator() => items.GetEnumerator();
  }
}
